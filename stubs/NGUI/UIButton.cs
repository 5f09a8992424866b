// Replacement for NGUI's UIButton: runs its onClick delegates when the object receives OnClick while enabled; shows state by sprite and colour.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// While isEnabled, OnPress sets the Pressed or Normal state and OnClick runs onClick with current
/// set to this button. Each state change sets the widget colour and then the matching sprite.
/// </summary>
public class UIButton : UIButtonColor
{
    public static UIButton current;

    public List<EventDelegate> onClick = new List<EventDelegate>();
    // When false a released press keeps the Pressed look (tabs).
    public bool autoRevertState = true;
    public GameObject toggleTarget;
    public string pressedSprite;
    public string disabledSprite;

    [SerializeField] string mNormalSprite;
    [SerializeField] bool mIsEnabled = true;

    public bool isEnabled
    {
        // The enabled flag is kept in a field rather than read from the collider as NGUI does, so
        // a button with no collider still counts as enabled.
        get { return enabled && mIsEnabled; }
        set
        {
            if (mIsEnabled == value) return;
            mIsEnabled = value;
            Collider c = GetComponent<Collider>();
            if (c != null) c.enabled = value;
            SetState(value ? State.Normal : State.Disabled, false, false);
        }
    }

    public string normalSprite
    {
        get { return mNormalSprite; }
        set { mNormalSprite = value; if (mState == State.Normal) ApplySprite(); }
    }

    public override void SetState(State state, bool instant, bool force)
    {
        base.SetState(state, instant, force);
        ApplySprite();
    }

    void ApplySprite()
    {
        UISprite sprite = (tweenTarget != null ? tweenTarget : gameObject).GetComponent<UISprite>();
        if (sprite == null) return;
        string name = mState == State.Pressed ? pressedSprite : mState == State.Disabled ? disabledSprite : null;
        if (string.IsNullOrEmpty(name)) name = mNormalSprite;
        if (!string.IsNullOrEmpty(name)) sprite.spriteName = name;
    }

    protected virtual void OnPress(bool isPressed)
    {
        if (!isEnabled) return;
        if (isPressed) SetState(State.Pressed, false, false);
        else if (autoRevertState) SetState(State.Normal, false, false);
    }

    protected virtual void OnClick()
    {
        if (!isEnabled) return;
        UIButton prev = current;
        current = this;
        EventDelegate.Execute(onClick);
        current = prev;
    }
}
