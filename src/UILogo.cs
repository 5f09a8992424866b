/*
 * Full-screen modal logo screen that fades in by alpha; Show opens it by its registered name
 * "LogoUI" and is also marked as a context menu item.
 */
using UnityEngine;
using System;

public class UILogo : XUI {
    private UILogo()
    {
        uiType = UI_TYPE.FULL_SCREEN;
        modal = MODAL_TYPE.MODAL;
        animationMode = ANIMATION_MODE.ALPHA;
    }

    protected override void OnStart()
    {
        base.OnStart();
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);
        UpdateUI();
    }

    void UpdateUI()
    {
        try
        {
        }
        catch (Exception e)
        {

            GlobalManager.LogException(e);
        }
    }

    [ContextMenu("show")]
    public static void Show()
    {
        UIMgr.instance.ShowUI("LogoUI");
    }
}
