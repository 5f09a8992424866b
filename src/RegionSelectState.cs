/// <summary>
/// Game state whose Start only runs the base start with the given config.
/// </summary>
public class RegionSelectState : GameState
{
    public RegionSelectState(string name, XSmartBehaviour owner)
        : base(name, owner)
    {

    }
    //-----------------------------------------------
    public override void Start(JsonTree cfg)
    {
        base.Start(cfg);
    }
}
