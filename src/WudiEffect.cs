/// <summary>
/// Sets the master's Wudi flag through its behavior controller on Start and clears it in Stop
/// before the base stop runs.
/// </summary>
public class WudiEffect : XObjectEffect {
    public WudiEffect( JsonTree prop ) : base( prop ) {
    }

    public override bool Start() {
        base.Start();
        m_master.GetBehaviorController().SetWudi(true);
        return true;
    }

    public override void Stop() {
        m_master.GetBehaviorController().SetWudi(false);
        base.Stop();
    }
}
