/// <summary>
/// Game state whose Start runs the base start with its config and then shows the
/// HistoricalBackgroundUI screen; End only defers to the base.
/// </summary>
public class HistoricalBackgroundState : GameState
{
    public HistoricalBackgroundState(string name, XSmartBehaviour owner)
        : base(name, owner)
    {

    }
    //-----------------------------------------------
    public override void Start(JsonTree cfg)
    {
        base.Start(cfg);
        UIMgr.instance.ShowUI("HistoricalBackgroundUI");
    }

    //-----------------------------------------------
    public override void End()
    {
        base.End();
    }
}
