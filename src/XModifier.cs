/*
 * Base class for modifiers run by ModifierController. It holds a type tag, the controller's game
 * object as target, and a three-state flag. New modifiers start WORKING; the controller moves them
 * to IDLE and back, and subclasses set DONE from Update.
 */
using UnityEngine;

public class XModifier
{
    public enum STATE
    {
        WORKING,
        DONE,
        IDLE,
    }

    protected string       m_type;
    protected GameObject   m_targetObject;
    protected ModifierController m_ctrl;
    protected STATE m_state;

    public XModifier(ModifierController ctrl, string type)
    {
        m_ctrl = ctrl;
        m_type = type;
        m_targetObject = m_ctrl.gameObject;
        m_state = STATE.WORKING;
    }

    public string type
    {
        get { return m_type; }
    }



    public GameObject targetObject
    {
        get { return m_targetObject; }
    }

    public STATE state
    {
        get { return m_state; }
    }

    public virtual void Update()
    {

    }

    public virtual void ScheduleToIdle()
    {
        m_state = STATE.IDLE;
    }

    public virtual void ScheduleToWork()
    {
        m_state = STATE.WORKING;
    }

    /// <summary>
    /// By default merging is refused, so the controller pushes the new modifier instead.
    /// </summary>
    public virtual bool Merge(XModifier mod)
    {
        return false;
    }
}
