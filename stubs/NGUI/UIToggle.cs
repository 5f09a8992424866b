// Replacement for NGUI's UIToggle: an on/off value flipped by OnClick; toggles sharing a non-zero group are exclusive. onChange runs on each change.
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : UIWidgetContainer
{
    static readonly List<UIToggle> s_list = new List<UIToggle>();

    public int group = 0;
    public List<EventDelegate> onChange = new List<EventDelegate>();

    [SerializeField] bool mValue;

    public bool value
    {
        get { return mValue; }
        set
        {
            if (mValue == value) return;
            mValue = value;
            if (value && group != 0)
                foreach (UIToggle t in s_list.ToArray())
                    if (t != this && t.group == group) t.value = false;
            EventDelegate.Execute(onChange);
        }
    }

    void OnEnable() { s_list.Add(this); }
    void OnDisable() { s_list.Remove(this); }

    // In a group a click only switches on.
    void OnClick()
    {
        if (enabled) value = group != 0 ? true : !mValue;
    }
}
