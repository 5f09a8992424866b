/*
 * Intermediate chest screen. It hides Box until the stamp effect on Result finishes, then shows
 * the box and wires it. Tapping the box or the screen closes this UI and opens
 * BloodBattleSuccessUI with the same params, which are saved in m_ps.
 */
using UnityEngine;

public class UIBloodBattleSuccessBox : XUI
{
    JsonTree m_ps;

    private UIBloodBattleSuccessBox()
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

        m_ps = e.ps;

        GameObject box = gameObject.FindSubObjectRecursive("Box");
        GameObject result = gameObject.FindSubObjectRecursive("Result");

        box.SetActive(false);
        // The box listener is attached only after the stamp finishes. A screen click still opens
        // the results at any time.
        UIMgr.StampEffect(result, () =>
        {
            box.SetActive(true);

            xButton("Box").SetListener(() =>{
                OpenBox();
            });
        });
    }

    void OpenBox() 
    {
        CloseUI();
        UIMgr.instance.ShowUI("BloodBattleSuccessUI", m_ps);
    }

    protected override void OnClickScreen()
    {
        base.OnClickScreen();

        OpenBox();
    }

    public static void Show(JsonTree ps)
    {
        UIMgr.instance.ShowUI("BloodBattleSuccessBoxUI", ps);
    }
}
