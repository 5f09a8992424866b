/// <summary>
/// Modal, dark-backed rules screen with no behaviour beyond the base start and show.
/// </summary>
public class UIBloodBattleRule : XUI
{
    private UIBloodBattleRule()
    {
        modal = MODAL_TYPE.MODAL_WITH_DARK;
    }

    protected override void OnStart()
    {
        base.OnStart();
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);
    }
}
