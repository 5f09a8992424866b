/*
 * Pause menu for a running battle. Show opens it only in the START battle state, and OnShow pauses
 * the current battle. Continue resumes and closes, while Exit leaves the battle for the city. The
 * sound button toggles sound and relabels itself.
 */
using UnityEngine;

public class UIBattlePause : XUI
{
    private UIBattlePause()
    {
        modal = XUI.MODAL_TYPE.MODAL_WITH_DARK;
    }

    protected override void OnStart()
    {
        base.OnStart();

        NGUIEx.SetListener(xButton("ContinueBtn"), OnContinue);
        NGUIEx.SetListener(xButton("ExitBtn"), OnExit);
        NGUIEx.SetListener(xButton("SettingSounds"), OnSettingSounds);
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);

        GlobalManager.instance.currentBattleState.Pause();

        UpdateUI();
    }

    private void UpdateUI()
    {
        // The label names the action the button will take, so with sound on it offers to turn
        // sound off.
        if(SettingMgr.sound_on)
        {
            xLabel("SettingSounds").text = Localization.Get("s_close_sounds");
        }
        else
        {
            xLabel("SettingSounds").text = Localization.Get("s_open_sounds");
        }
    }

    private void OnContinue()
    {
        GlobalManager.instance.currentBattleState.Resume();
        CloseUI();
    }

    private void OnSettingSounds()
    {
        SettingMgr.SwitchSounds();

        UpdateUI();
    }

    private void OnExit()
    {
        // Battles whose state is named "wml" ask for confirmation first; _OnExit then runs only
        // from that dialog's callback.
        if ("wml" == GlobalManager.instance.currentBattleState.name)
        {
            UIMgr.instance.ShowOKCancelMessageBox("s_make_sure_exit_wml", delegate()
            {
                _OnExit();
            });
        }
        else
        {
            _OnExit();
        }
    }

    private void _OnExit()
    {
        // Resumes first, undoing the pause from OnShow, before forcing the exit, restoring
        // background music and entering the city.
        GlobalManager.instance.currentBattleState.Resume();

        // 强制离开战场
        GlobalManager.instance.currentBattleState.ForceLeaveBattlefield();

        GlobalManager.instance.ResumeBackGroundMusic();

        CloseUI();

        CityMgr.instance.EnterCity();
    }

    public static void Show()
    {
        if (GlobalManager.instance.currentBattleState.battleState != BATTLE_STATE.START)
        {
            return;
        }

        UIMgr.instance.ShowUI("BattlePauseUI");
    }
}
