/*
 * Wraps an NGUI toggle so that a BoolDelegate receives the new value on each change. Start
 * replaces the onChange handlers of the first UIToggle under this object with one that forwards
 * toggle.value to the listener, if one is set. SetCheck writes to the UIToggle on this object
 * itself. isCheck returns the last value given to SetCheck, so user clicks do not change it.
 */
using UnityEngine;

public class XCheckBox: XUIBehaviour
{
    private BoolDelegate m_cb = null;
    private bool m_check = false; 
    void Start()
    {
        UIToggle toggle = gameObject.GetComponentInChildren<UIToggle>();
        EventDelegate.Set(toggle.onChange, delegate{
            if (m_cb != null)
            {
                m_cb(toggle.value);
            }
        });
 
    }

    public void SetListener(BoolDelegate cb)
    {
        m_cb = cb;
    }

    public void SetCheck(bool isCheck)
    {
        m_check = isCheck;
        gameObject.GetComponent<UIToggle>().value = m_check;
    }

    public bool isCheck
    {
        get
        {
            return m_check;
        }   
    }
}
