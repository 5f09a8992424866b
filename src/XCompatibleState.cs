/// <summary>
/// Base for sub-states that run inside a composite state. Start reads the owning composite from the
/// config key parent_state, so subclasses can remove themselves through it.
/// </summary>
public class XCompatibleState : XBehaviorState
{
    protected XCompositeState m_parentState;

    public XCompatibleState(string name, BehaviorController ctrl)
        : base(name, ctrl)
    {

    }

    public override void Start(JsonTree cfg)
    {
        base.Start(cfg);
        m_parentState = cfg.GetObject("parent_state") as XCompositeState;
    }

    public override void End()
    {
        base.End();
    }
}
