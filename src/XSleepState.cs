/// <summary>
/// Puts a unit to sleep. Start creates a sleep alerter for the object and disables every Behaviour
/// component on it. End re-enables every Behaviour on it, including any that were disabled before
/// sleep. It transfers only to Alert, Happy or CombatOver, and a sleeping unit is neither trackable
/// nor able to use active skills.
/// </summary>
public class XSleepState : XBehaviorState
{
    public XSleepState(string name, BehaviorController ctrl)
        : base(name, ctrl)
    {

    }

    public override bool CanTransferTo(string next_state, JsonTree ps)
    {
        if ("Alert" == next_state || "Happy" == next_state || "CombatOver" == next_state)
        {
            return true;
        }
        return false;
    }

    override public void Start(JsonTree cfg)
    {
        base.Start(cfg);
        ObjectBuilder.CreateSleepAlerter(gameObject);

        UnityEngine.Behaviour[] components = gameObject.GetComponents<UnityEngine.Behaviour>();
        foreach(UnityEngine.Behaviour component in components)
        {
            component.enabled = false;
        }
    }

    public override void End()
    {
        base.End();

        UnityEngine.Behaviour[] components = gameObject.GetComponents<UnityEngine.Behaviour>();
        foreach (UnityEngine.Behaviour component in components)
        {
            component.enabled = true;
        }
    }

    public override bool IsTrackable()
    {
        return false;
    }

    public override bool IsCanUseActivateSkill()
    {
        return false;
    }
}
