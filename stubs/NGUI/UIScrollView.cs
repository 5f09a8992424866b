// Replacement for NGUI's UIScrollView: a clipped panel whose content is scrolled by moving the panel (SpringPanel) against its clip offset.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
    public enum Movement { Horizontal, Vertical, Unrestricted }

    public Movement movement = Movement.Horizontal;

    bool m_saved;
    Vector3 m_startPos;
    Vector2 m_startOffset;

    public UIPanel panel { get { return GetComponent<UIPanel>(); } }
    public bool canMoveHorizontally { get { return movement != Movement.Vertical; } }
    public bool canMoveVertically { get { return movement != Movement.Horizontal; } }

    // Bounds of the widgets below, in this object's space.
    public Bounds bounds
    {
        get
        {
            bool any = false;
            Vector3 min = Vector3.zero, max = Vector3.zero;
            foreach (UIWidget w in GetComponentsInChildren<UIWidget>())
            {
                foreach (Vector3 wc in w.worldCorners)
                {
                    Vector3 p = transform.InverseTransformPoint(wc);
                    min = any ? Vector3.Min(min, p) : p;
                    max = any ? Vector3.Max(max, p) : p;
                    any = true;
                }
            }
            return new Bounds((min + max) * 0.5f, max - min);
        }
    }

    void Awake() { SaveStart(); }

    void SaveStart()
    {
        if (m_saved) return;
        m_saved = true;
        m_startPos = transform.localPosition;
        UIPanel p = panel;
        m_startOffset = p != null ? p.clipOffset : Vector2.zero;
    }

    public void DisableSpring()
    {
        SpringPanel sp = GetComponent<SpringPanel>();
        if (sp != null) sp.enabled = false;
    }

    // Scrolls back to where the content started.
    public void ResetPosition()
    {
        SaveStart();
        DisableSpring();
        transform.localPosition = m_startPos;
        UIPanel p = panel;
        if (p != null) p.clipOffset = m_startOffset;
    }
}
