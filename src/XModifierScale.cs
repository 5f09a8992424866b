/*
 * Scale modifier that eases the target's uniform scale toward a goal value and marks itself DONE
 * once close enough. It carries its own local UID for cancelling.
 */
using UnityEngine;

public class XModifierScale : XModifier
{
    private float   m_target;
    private float   m_speed;

    private string  m_uid;

    public XModifierScale(ModifierController ctrl, float target, float speed)
        : base(ctrl, "scale")
    {
        m_speed = speed;
        m_target = target;

        m_uid = LocalUIDGenerator.NextUID();
    }

    public string uid
    {
        get { return m_uid; }

    }

    public override bool Merge(XModifier mod)
    {
        return false;
    }


    public override void Update()
    {
        GlobalManager.Assert(m_state == STATE.WORKING);

        // Lerps from the current x scale with t = deltaTime * speed, which Mathf.Lerp clamps to 1.
        // For example, scale 1, target 2, deltaTime 0.02 and speed 5 give 1.1, and all three axes
        // take the x result.
        float value = Mathf.Lerp(m_targetObject.transform.localScale.x, m_target, Time.deltaTime * m_speed);
        m_targetObject.transform.localScale = new Vector3(value, value, value);
        // Stops within 0.001 of the target, because the easing only approaches it.
        if (Mathf.Abs(value - m_target) < 0.001f)
        {
            m_state = STATE.DONE;
        }

    }


}
