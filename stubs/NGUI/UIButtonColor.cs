// Replacement for NGUI's UIButtonColor: button state (Normal/Pressed/Disabled) and the widget colour for each state.
using UnityEngine;

public class UIButtonColor : UIWidgetContainer
{
    public enum State { Normal, Pressed, Disabled }

    // Object whose widget shows the state (this object when unset).
    public GameObject tweenTarget;
    public Color pressed = new Color(0.75f, 0.75f, 0.75f, 1f);
    public Color disabledColor = Color.grey;

    [SerializeField] protected State mState = State.Normal;
    bool m_hasDefault;
    Color m_defaultColor = Color.white;

    public State state { get { return mState; } }

    // Colour of the Normal state; taken from the target widget on first use.
    public Color defaultColor
    {
        get { InitDefault(); return m_defaultColor; }
        set { m_hasDefault = true; m_defaultColor = value; if (mState == State.Normal) ApplyColor(); }
    }

    protected UIWidget targetWidget
    {
        get { return (tweenTarget != null ? tweenTarget : gameObject).GetComponent<UIWidget>(); }
    }

    void InitDefault()
    {
        if (m_hasDefault) return;
        m_hasDefault = true;
        UIWidget w = targetWidget;
        if (w != null) m_defaultColor = w.color;
    }

    // Shows the state at once (nothing animates here, so instant makes no difference).
    public virtual void SetState(State state, bool instant, bool force)
    {
        if (mState == state && !force) return;
        InitDefault();
        mState = state;
        ApplyColor();
    }

    void ApplyColor()
    {
        UIWidget w = targetWidget;
        if (w == null) return;
        w.color = mState == State.Pressed ? pressed : mState == State.Disabled ? disabledColor : m_defaultColor;
    }
}
