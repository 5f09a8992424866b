// Replacement for NGUI's UIPanel: groups the widgets below it (depth, alpha) and may clip them to a region.
using UnityEngine;

public class UIPanel : UIRect
{
    public UIDrawCall.Clipping clipping = UIDrawCall.Clipping.None;
    // Clip region in the panel's space: centre x, y and size z, w; clipOffset moves it.
    public Vector4 baseClipRegion = Vector4.zero;
    public Vector2 clipOffset = Vector2.zero;
    public Vector2 clipSoftness = new Vector2(4f, 4f);
    public int startingRenderQueue = 3000;

    [SerializeField] float mAlpha = 1f;
    [SerializeField] int mDepth = 0;

    public override float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }
    public int depth { get { return mDepth; } set { mDepth = value; } }

    public UIPanel parentPanel
    {
        get { return transform.parent != null ? NGUITools.FindInParents<UIPanel>(transform.parent) : null; }
    }

    public override float finalAlpha
    {
        get
        {
            UIPanel p = parentPanel;
            return p != null ? mAlpha * p.finalAlpha : mAlpha;
        }
    }

    // Without clipping the region is the whole screen in UIRoot units, centred on the panel.
    public Vector4 finalClipRegion
    {
        get
        {
            if (clipping != UIDrawCall.Clipping.None)
                return new Vector4(baseClipRegion.x + clipOffset.x, baseClipRegion.y + clipOffset.y, baseClipRegion.z, baseClipRegion.w);
            UIRoot root = NGUITools.FindInParents<UIRoot>(gameObject);
            float h = root != null ? root.activeHeight : Screen.height;
            float w = Screen.height > 0 ? h * Screen.width / Screen.height : h;
            return new Vector4(0f, 0f, w, h);
        }
    }

    public override Vector3[] localCorners
    {
        get
        {
            Vector4 r = finalClipRegion;
            float x0 = r.x - r.z * 0.5f, y0 = r.y - r.w * 0.5f, x1 = x0 + r.z, y1 = y0 + r.w;
            return new Vector3[] { new Vector3(x0, y0, 0f), new Vector3(x0, y1, 0f), new Vector3(x1, y1, 0f), new Vector3(x1, y0, 0f) };
        }
    }

    // Whether a world point lies inside the clip region (always true without clipping).
    public bool IsVisible(Vector3 worldPos)
    {
        if (clipping == UIDrawCall.Clipping.None) return true;
        Vector3 p = transform.InverseTransformPoint(worldPos);
        Vector4 r = finalClipRegion;
        return Mathf.Abs(p.x - r.x) <= r.z * 0.5f && Mathf.Abs(p.y - r.y) <= r.w * 0.5f;
    }
}
