/*
 * Turns the children of this object into a tab group. RefreshTab wires Click to the first UIButton
 * found under each child and stops buttons from reverting after a press. A click, or SetTab by
 * GameObject name, shows the chosen button as pressed and activates its toggleTarget, while every
 * other active tab goes back to normal and has its target hidden. The onToggle listeners run after
 * each click, and after SetTab if asked.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("NGUI/Interaction/ToggleEx")]
public class UIToggleEx : UIWidgetContainer
{
    public UIButton currentTab;
    /// <summary>
    /// The child count at the last wiring. Only the count is compared, so swapping children while
    /// keeping the same count does not rewire them.
    /// </summary>
    int m_tabCount = 0;
    public List<EventDelegate> onToggle = new List<EventDelegate>();

    void Start()
    {
        RefreshTab();
    }

    void OnEnable()
    {
    }

    public void RefreshTab()
    {
        if (m_tabCount == transform.childCount)
        {
            return;
        }
        foreach (Transform c in transform)
        {
            bool isActive = c.gameObject.activeSelf;
            // GetComponentInChildren without arguments skips inactive objects, so an inactive
            // child is switched on briefly to find its button and then switched back off.
            if (!isActive)
            {
                c.gameObject.SetActive(true);
            }
            UIButton button = c.GetComponentInChildren<UIButton>();
            if (button != null)
            {
                NGUIEx.SetListener(button, Click);
                // Turning off auto revert keeps the pressed look after release, which marks the
                // selected tab.
                button.autoRevertState = false;
            }
            else
            {
                Debug.LogError("UIToggleEx has a child without UIButton Cp");
            }
            if (!isActive)
            {
                c.gameObject.SetActive(isActive);
            }
        }
        m_tabCount = transform.childCount;
    }

    void Click()
    {
        foreach (Transform c in transform)
        {
            // UIButton.current is the button whose click is being handled. Inactive tabs are
            // skipped and keep their state.
            if (!c.gameObject.activeSelf)
            {
                continue;
            }
            UIButton button = c.GetComponentInChildren<UIButton>();
            if (button == UIButton.current)
            {
                Toggle(button, true);
            }
            else
            {
                Toggle(button, false);
            }
        }
        EventDelegate.Execute(onToggle);
    }

    void Toggle(UIButton btn, bool state)
    {
        if (state)
        {
            if (btn.toggleTarget != null)
            {
                NGUITools.SetActive(btn.toggleTarget, true);
            }
            btn.SetState(UIButtonColor.State.Pressed, true, true);
            currentTab = btn;
        }
        else
        {
            if (btn.toggleTarget != null)
            {
                NGUITools.SetActive(btn.toggleTarget, false);
            }

            // A disabled button keeps its disabled look when it is deselected.
            if (btn.state != UIButtonColor.State.Disabled)
            {
                btn.SetState(UIButtonColor.State.Normal, true, true);
            }
        }
    }

    public bool SetTab(string tabName)
    {
        return SetTab(tabName, true);
    }

    /// <summary>
    /// Wires any new children first. Every active child with a matching name is selected. If none
    /// matches, the call logs an error, leaves all active tabs deselected and returns false.
    /// </summary>
    public bool SetTab(string tabName, bool isFireEvent)
    {
        RefreshTab();

        bool is_exist = false;
        foreach (Transform child in transform)
        {
            if (!child.gameObject.activeSelf)
            {
                continue;
            }
            if (child.name == tabName)
            {
                Toggle(child.GetComponentInChildren<UIButton>(), true);
                is_exist = true;
            }
            else
            {
                Toggle(child.GetComponentInChildren<UIButton>(), false);
            }
        }
        if (!is_exist)
        {
            Debug.LogError("can not find the tab, tab name:" + tabName);
        }
        if (isFireEvent)
        {
            EventDelegate.Execute(onToggle);
        }
        return is_exist;
    }

    public UIToggleEx SetListener(EventDelegate.Callback cb)  
    {
        EventDelegate.Set(onToggle, cb);
        return this;
    }

    /// <summary>
    /// Acts on the first child with a matching name, active or not. Re-enabling a tab moves it from
    /// Disabled to Normal.
    /// </summary>
    public bool SetTabEnable(string tabName, bool b)  
    {
        bool is_exist = false;
        foreach (Transform child in transform)
        {
            if (child.name == tabName)
            {
                UIButton button = child.GetComponentInChildren<UIButton>();
                if (b)
                {
                    if (button.state == UIButtonColor.State.Disabled)
                    {
                        button.SetState(UIButtonColor.State.Normal, true, true);
                    }
                }
                else
                {
                    button.SetState(UIButtonColor.State.Disabled, true, true);
                }
                button.isEnabled = b;
                is_exist = true;
                break;
            }
        }
        if (!is_exist)
        {
            Debug.LogError("can not find the tab, tab name:" + tabName);
        }
        return is_exist;
    }

    /// <summary>
    /// Only presses the tab, and only if it is not disabled. With isPress false it just reports
    /// whether the tab exists. Other tabs and onToggle are not touched.
    /// </summary>
    public bool SetTabState(string tabName, bool isPress)
    {
        bool is_exist = false;
        foreach (Transform child in transform)
        {
            if (child.name == tabName)
            {
                UIButton button = child.GetComponentInChildren<UIButton>();
                if (isPress && button.state != UIButtonColor.State.Disabled)
                {
                    button.SetState(UIButtonColor.State.Pressed, true, true);
                }
                is_exist = true;
                break;
            }
        }
        if (!is_exist)
        {
            Debug.LogError("can not find the tab, tab name:" + tabName);
        }
        return is_exist;
    }
}
