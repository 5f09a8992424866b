/*
 * Stun status: Start adds the FX and plays Idle2Stun. Once that clip's length has passed, Update
 * switches to the Stun animation. After keep_time, counted from Start, it resumes the controller's
 * last state. End removes the FX added on Start. XNightmareState builds on this.
 */
using UnityEngine;

//状态异常　眩晕
public class XDizzyState : XCompatibleState
{
    /// <summary>
    /// Protected so XNightmareState can set STUN_FINISH to stop its own ticks.
    /// </summary>
    protected enum STATE
    {
        IDLE2STUN,
        STUN,
        STUN_FINISH,
    }

    private float m_overTime;
    private string m_fx_uid;
    protected STATE m_state;
    private float m_idle2StunOverTime;

    public XDizzyState(string name, BehaviorController ctrl)
        : base(name, ctrl)
    {

    }
    
    public float keep_time
    {
        // Defaults to 3 seconds when the config gives no keep_time.
        get { return state_ps.GetFloat("keep_time", 3.0f); }
    }

    public string fx_id
    {
        get { return state_ps.GetString("fx_id");  }
    }

    public override void Start(JsonTree cfg)
    {
        base.Start(cfg);
        m_fx_uid =  m_avatarCtrl.AddFX(gameObject, fx_id);
        // The deadline counts from Start, so the Idle2Stun clip is part of keep_time.
        m_overTime = GetTime() + keep_time;
        Idle2Stun();
    }

    public override void End()
    {
        m_avatarCtrl.RemoveFX(m_fx_uid);
        base.End();
    }

    private void Idle2Stun()
    {
        m_animCtrl.Play("Idle2Stun");
        // Clip length plus now, so Stun starts only after the transition clip has finished.
        m_idle2StunOverTime = m_animCtrl.GetAnimationLength("Idle2Stun") + GetTime();
        m_state = STATE.IDLE2STUN;
    }

    private void Stun()
    {
        m_animCtrl.Play("Stun");
        m_state = STATE.STUN;
    }

    public override bool CanTransferTo(string next_state, JsonTree ps)
    {
        if ("Happy" == next_state || "CombatOver" == next_state || next_state == "Death")
        {
            return true;
        }
        return false;
    }

    public override void Update()
    {
        switch (m_state)
        {
            case STATE.IDLE2STUN:
                {
                    if (GetTime() > m_idle2StunOverTime)
                    {
                        Stun();
                    }
                    break;
                }
            case STATE.STUN:
                {
                    // A keep_time of 0 or less makes the stun last until something else ends it.
                    if (keep_time > 0 && GetTime() > m_overTime)
                    {
                        m_state = STATE.STUN_FINISH;
                        // Marking STUN_FINISH before resuming stops later Updates from resuming
                        // twice.
                        m_behaviorCtrl.ResumeLastState();
                    }
                    break;
                }
        }
    }

    public override bool IsCanUseActivateSkill()
    {
        return false;
    }
}
