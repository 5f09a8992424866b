/*
 * Keeps a stack of scale modifiers on one object; only the last entry is current and gets updated
 * each frame. Adding a modifier idles the current top and makes the new one work. When the top
 * finishes, it is popped and the one below resumes in the same frame. Callers identify modifiers
 * by the UID that AddScaleModifier returns.
 */
using System.Collections.Generic;

using UnityEngine;

public class ModifierController : XObjectBehaviour
{
    public List<XModifierScale> m_modList = new List<XModifierScale>();

    public string AddScaleModifier(float value, float speed)
    {
        XModifierScale mod = new XModifierScale(this, value, speed);

        XModifier cur = current;
        if (cur != null)
        {
            // XModifierScale.Merge always returns false, so a new modifier is always pushed.
            if (cur.Merge(mod))
                return mod.uid;


            cur.ScheduleToIdle();
            m_modList.Add(mod);
            mod.ScheduleToWork();
        }
        else
        {


            mod.ScheduleToWork();
            m_modList.Add(mod);
        }

        return mod.uid;
    }

    public void CancelScaleModifier(string uid)
    {
        if(m_modList!=null && m_modList.Count>0)
        {
            int length = m_modList.Count;
            // Walks backwards so that RemoveAt does not shift entries still to be visited.
            for (int i = length - 1; i >= 0;i--)
            {
                XModifierScale mod = m_modList[i];
                if(mod.uid == uid)
                {
                    // If the top is removed, the one exposed below is scheduled to work again.
                    bool wasTop = i == m_modList.Count - 1;
                    m_modList.RemoveAt(i);
                    if (wasTop && current != null)
                        current.ScheduleToWork();
                }
            }
           
        }
    }

    /// <summary>
    /// An idle top is left untouched. A done top is popped, and the one it exposed is restarted and
    /// updated immediately, so that frame is not skipped.
    /// </summary>
    protected override void OnFrameUpdate()
    {
        XModifier cur = current;
        if (cur != null)
        {
            if (cur.state == XModifier.STATE.WORKING)
            {
                cur.Update();
            }
            else if (cur.state == XModifier.STATE.DONE)
            {
                m_modList.RemoveAt(m_modList.Count - 1);
                cur = current;
                if (cur != null)
                {
                    cur.ScheduleToWork();
                    cur.Update();
                }
            }
        }
    }



    public XModifier current
    {
        get
        {
            var cur = m_modList.Count == 0 ? null : m_modList[m_modList.Count - 1];
            return cur;
        }
    }
}
