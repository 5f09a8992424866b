/*
 * Full-screen confirmation shown after character creation. It fills a greeting with the actor's
 * name and nation, and any click on the screen closes it.
 */
using UnityEngine;

public class UIActorCreateSuccess : XUI
{
    private UIActorCreateSuccess()
    {
        uiType = XUI.UI_TYPE.FULL_SCREEN;
        modal = MODAL_TYPE.MODAL;
        m_clickThrough = true;
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);
        NationController nationCtrl = GameObjectComponentEx.GetNationCotroller(GlobalManager.main_actor);
        PropController mainPropCtrl = GameObjectComponentEx.GetPropController(GlobalManager.main_actor);

        xLabel("words").text = string.Format(Localization.Get("s_newbie_guide_word_2"), mainPropCtrl.GetString("name"), nationCtrl.nationName);
    }

    protected override void OnClickScreen()
    {
        base.OnClickScreen();
        CloseUI();
    }
}
