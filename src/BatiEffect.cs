/*
 * Turns the master's bati flag on in its behavior controller for the effect's lifetime and turns
 * it off again on stop.
 */
using UnityEngine;

/// [NOT_SEE_EFFECT]
///@file  BatiEffect.cs
///@brief 设置实体霸体
///
public class BatiEffect : XObjectEffect
{
    public BatiEffect(JsonTree prop) : base(prop)
    {
    }

    public override bool Start()
    {
        base.Start();

        m_master.GetBehaviorController().SetBati(true);

        return true;
    }

    public override void Stop()
    {
        m_master.GetBehaviorController().SetBati(false);

        base.Stop();
    }
}
