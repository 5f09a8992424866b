//状态异常冰冻
public class XFrozenState : XCompatibleState
{
    /// <summary>
    /// Absolute deadline, checked against GetTime in each Update.
    /// </summary>
    private float m_overTime;
    private string m_fx_uid = string.Empty;

    public string fx_id
    {
        get { return state_ps.GetString("fx_id"); }
    }

    public XFrozenState(string name, BehaviorController ctrl)
        : base(name, ctrl)
    {
    }

    public override void Start(JsonTree cfg)
    {
        base.Start(cfg);
        // The FX is added with the sender object as its first argument. An empty uid means there
        // is nothing to change or remove later.
        m_fx_uid = m_avatarCtrl.AddFX(cfg.GetObject("sender") as UnityEngine.GameObject , fx_id);
        if(!string.IsNullOrEmpty(m_fx_uid))
        {
            FxEffect effect = m_avatarCtrl.GetFx(m_fx_uid);
            effect.keep_time = 0.0f;
        }
        // Freezes the unit in its current pose. End resumes the same animation.
        m_animCtrl.PauseCurrentAnimation();

        // Reads keep_time straight from cfg, defaulting to 3 seconds.
        float time = cfg.GetFloat("keep_time", 3.0f);

        m_overTime = GetTime() + time;
    }

    public override void End()
    {
        if( !string.IsNullOrEmpty( m_fx_uid))
        {
            m_avatarCtrl.RemoveFX(m_fx_uid);
        }

        m_animCtrl.ResumeCurrentAnimation();
       
        base.End();
    }

    public override void Update()
    {
        base.Update();
        if (GetTime() > m_overTime)
        {
            // Leaves through the parent, which resumes the last state if no sub-state remains.
            m_parentState.RemoveCompatibleState(name);
        }
    }

    public override bool CanTransferTo(string next_state, JsonTree ps)
    {
        if ("Happy" == next_state || "CombatOver" == next_state || next_state == "Death")
        {
            return true;
        }
        return false;
    }

    public override bool IsCanUseActivateSkill()
    {
        return false;
    }

    /// <summary>
    /// Returning false also makes the enclosing composite report false.
    /// </summary>
    public override bool IsCanPauseAnimation()
    {
        return false;
    }
}
