/// <summary>
/// Hides the avatar and optionally snaps it to the transform of the "relive_sp" object. It then
/// waits "arena_relive_time" from the misc config (10 is passed as the default) before restoring HP
/// and entering Alert. Alert is the only state it accepts as the next one, and End makes the avatar
/// visible again. While waiting, the object reports itself as not trackable, unable to use activate
/// skills and unable to pause animation.
/// </summary>
public class XReliveState : XBehaviorState
{
    private float m_overTime;
    public XReliveState(string name, BehaviorController ctrl)
        : base(name, ctrl)
    {
    }

    public override bool CanTransferTo(string next_state, JsonTree ps)
    {
        if (next_state == "Alert")
        {
            return true;
        }
        return false;
    }

    public override void Start(JsonTree cfg)
    {
        base.Start(cfg);

        m_overTime = GetTime() + ConfigManager.GetConfig("misc").GetFloat("arena_relive_time", 10);

        m_avatarCtrl.SetVisible(false);

        if (cfg != null)
        {
            UnityEngine.GameObject target = cfg.GetObject("relive_sp") as UnityEngine.GameObject;
            if (target != null)
            {
                GameObjectEx.SyncTransform(gameObject, target);
            }
        }
    }

    public override void End()
    {
        m_avatarCtrl.SetVisible(true);
        base.End();
    }

    public override void Update()
    {
        if (GetTime() > m_overTime)
        {
            Relive();
        }
    }

    private void Relive()
    {
        m_combatCtrl.RestoreHP(true);
        m_behaviorCtrl.GotoState("Alert");
    }

    public override bool IsTrackable() { return false; }
    public override bool IsCanUseActivateSkill() { return false; }
    public override bool IsCanPauseAnimation() { return false; }
}
