/*
 * Switches the master's behavior controller into the state named by effect_type, passing this
 * effect's config to it, and refuses to start when the controller has no state with that key. Stop
 * forwards to the base class only while the effect is started, and AddFx is overridden to attach
 * nothing.
 */
using UnityEngine;

using System.Linq;

/// [BEHAVOIR_EFFECT]
///@file  BehavoirEffect.cs
///@brief 设置行为状态, 可以设置特殊状态，设置NormalState,IdleState
///

public class BehavoirEffect : XObjectEffect
{
    public float keep_time { get { return m_prop.GetFloat("keep_time"); } }
    public string behavior_name { get { return m_prop.GetString("effect_type"); } }
    
    string m_fx_uid;
    bool m_haveState = false;//标记是否要主动退出，复位状态

    public BehavoirEffect(JsonTree prop) : base(prop)
    {
    }

    public override bool Start()
    {
        BehaviorController behaviorCtrl = m_master.GetBehaviorController();
        if (behaviorCtrl.Any(o => o.Key == behavior_name))
        {
            m_haveState = true;
            behaviorCtrl.GotoState(behavior_name, m_prop);
        }
        else
        {
            Stop();
            return false;
        }

        base.Start();

        return true; //为了能够自动结束，必须返回true
    }

    public override void Stop()
    {
        //默认的这几个行为状态不主动退出，可以复写XBehaviorState.Enter()函数更改
        if (state != STATE.STARTED)
        {
            return;
        }

        base.Stop();
    }
    protected override void AddFx()
    {
        //不能添加特效
        return;
    }
}
