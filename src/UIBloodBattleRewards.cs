/*
 * Modal popup that shows the "money" value from the show params as "X <money>" and closes on any
 * screen click.
 */
using UnityEngine;

public class UIBloodBattleRewards : XUI
{
    private UIBloodBattleRewards()
    {
        modal = MODAL_TYPE.MODAL;
    }

    protected override void OnStart()
    {
        base.OnStart();
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);

        string money = e.ps.GetString("money");
        xLabel("Money").text = "X " + money;
    }

    protected override void OnClickScreen()
    {
        base.OnClickScreen();

        CloseUI();
    }
}
