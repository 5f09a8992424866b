/*
 * Full-screen panel for twm. It shows the player's defense team, standing numbers, challenge count
 * and cooldown, and the list of matched opponents, all read from the main actor's TwmController.
 * Show first sends a /twm/syncData request and opens the panel from that request's callback.
 * OnShow then caches the controllers, subscribes to slow sync and redraws. UpdateUI redraws the
 * three areas in turn, and the server callbacks for matching and for clearing the cooldown check
 * IsActive before touching the panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UITwm : XUI
{
    /// <summary>
    /// These are cached in OnShow, and every update method reads them, so no update method may run
    /// before the first show.
    /// </summary>
    private UnityEngine.GameObject m_master;
    private TwmController m_twmCtrl;
    private PropController m_propCtrl;

    private UITwm()
    {
        // The constructor marks the panel as part of back navigation, full-screen, and modal with
        // a blurred backdrop.
        this.isNeedGoBack = true;
        this.uiType = XUI.UI_TYPE.FULL_SCREEN;
        this.modal = XUI.MODAL_TYPE.MODAL_WITH_BLUR;
    }

    protected override void OnStart()
    {
        base.OnStart();

        try
        {
            NGUIEx.SetListener(xButton("rule"), () =>
            {
                UIMgr.instance.ShowUI("TwmRuleUI");
            });

            NGUIEx.SetListener(xButton("rank"), () =>
            {
                UITwmRank.Show();
            });

            NGUIEx.SetListener(xButton("report"), () =>
            {
                UITwmReport.Show();
            });

            NGUIEx.SetListener(xButton("shop"), () =>
            {
                UIShop.ShowShop("honor");
            });

            NGUIEx.SetListener(xButton("match"), () =>
            {
                MatchActor();
            });

            NGUIEx.SetListener(this.xWidget<UIButton>("adjust_defense_team"), () =>
            {
                UIAdjustTeam.ShowAdjustTeamUI(m_twmCtrl.defense_team, null, () =>
                {
                    var list = UIAdjustTeam.GetTeam();
                    // An empty selection is ignored, and nothing is sent to the server.
                    if (list.Count == 0)
                    {
                        return;
                    }
                    m_twmCtrl.UpdateTeamConfig(false, list.GetKeys(), () =>
                    {
                        UIMgr.instance.CloseUI("AdjustTeamUI");
                        // After the team is saved, the panel is refreshed through the UI manager's
                        // event path instead of a direct UpdateUI call.
                        UIMgr.instance.OnEvent("TwmUI", "UpdateUI", null);
                    });
                });
            });
        }
        catch (Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    public static void Show()
    {
        GlobalManager.requestMgr.Request("/twm/syncData", new JsonTree(), (string url, JsonTree req, string error, JsonTree ret) => 
        {
            UIMgr.instance.ShowUI("TwmUI");
        });
    }

    protected override void OnShow (XEvent e)
    {
        base.OnShow(e);
        UIMgr.instance.ShowUI("SystemBar");

        m_master = GlobalManager.main_actor;
        m_twmCtrl = m_master.GetTwmController();
        m_propCtrl = m_master.GetPropController();

        // The listener is registered with this panel as its owner, so each slow sync redraws the
        // whole panel.
        m_master.GetSyncController().SetSlowSyncListener(this, (XEvent ev) =>
        {
            UpdateUI();
        });

        UpdateUI();
    }

    private void MatchActor()
    {
        m_twmCtrl.MatchOpponents(() => 
        {
            // The reply may arrive after the panel has closed, so opponents are redrawn only while
            // the panel is active.
            if (IsActive())
            {
                UpdateOpponentInfo();
            }
        });
    }

    private void UpdateUI()
    {
        try
        {
            UpdateTwmInfo();
            UpdateChallengInfo();
            UpdateOpponentInfo();
        }
        catch (Exception e)
        {
            GlobalManager.LogException(e);
        }
    }
    
    private void UpdateChallengInfo()
    {
        int remain_cd = m_twmCtrl.GetRemainingCD();
        UnityEngine.GameObject cd = xSubObject("in_cd");
        // Only a remaining cooldown above 1 shows the cooldown area. Values of 0 or 1 hide it.
        if (remain_cd > 1)
        {
            cd.SetActive(true);
            // clear cd button
            NGUIEx.SetListener(cd.GetWidget<UIButton>("clear_cd"), () =>
            {
                // The prompt includes the cost taken from the twm_reset_challenge_cd_cost formula
                // value.
                string prompt_text = string.Format(
                    Localization.Get("s_clear_challenge_cd_prompt"),
                    ConfigManager.formula.GetInt("twm_reset_challenge_cd_cost")
                ).ToString();
                UIMgr.instance.ShowOKCancelMessageBox(prompt_text, () =>
                {
                    m_twmCtrl.ClearChallengeCD(() => 
                    {
                        UIMgr.instance.ShowMessage("s_clear_challenge_cd_ok");
                        if (IsActive())
                        {
                            UpdateChallengInfo();
                        }
                    });
                }, null);
            });
            // count down
            cd.GetWidget<XCountdown>("time_cd").StartCountdown(remain_cd, XCountdown.MODE.M_S, () =>
            {
                // When the countdown ends, this method runs again, and because the cooldown is
                // then at or below 1, it hides the area.
                if (IsActive())
                {
                    UpdateChallengInfo();
                }
            });
        }
        else
        {
            cd.SetActive(false);
        }
    }
    
    private void UpdateTwmInfo()
    {
        var my_team = this.xWidget<XHeroViewList>("defense_team");
        my_team.hero_list = m_twmCtrl.GetDefenseTeamHeros();

        this.xWidget<UILabel>("my_combat_power").text = m_twmCtrl.defense_team_cp.ToString();

        xLabel("info_area/tw/val").text = LocalizationMgr.FormatNumber(m_twmCtrl.tw);
        xLabel("info_area/max_tw/val").text = LocalizationMgr.FormatNumber(m_twmCtrl.max_tw);
        xLabel("info_area/rank/val").text = m_twmCtrl.rank.ToString();
        xLabel("info_area/max_rank/val").text = m_twmCtrl.best_rank.ToString();

        UnityEngine.GameObject challenge_times = xSubObject("challenge_times_area");
        // The count is shown as challenge_times/max_challenge_times. For example, 3 and 5 give
        // "3/5".
        challenge_times.GetWidget<UILabel>("times").text = m_twmCtrl.challenge_times.ToString() + "/" + m_twmCtrl.max_challenge_times.ToString();
    }
    
    private void UpdateOpponentInfo()
    {
        try
        {
            List<JsonTree> opponent_list = m_twmCtrl.GetMatchedActorList();
            XList o_list = this.xWidget<XList>("opponent_list");
            // Resize makes the XList match the opponent count, so slot i receives
            // opponent_list[i]. A null entry fails the assert, and the resulting exception is
            // logged.
            o_list.Resize(opponent_list.Count);

            int sz = opponent_list.Count;

            for (int i = 0; i<o_list.count; ++i)
            {
                var opponent = o_list[i].GetComponent<XTwmOpponentPanel>();
                opponent.opponent = opponent_list[i];
                GlobalManager.Assert(opponent.opponent != null);
            }
        }
        catch (Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    /// <summary>
    /// This UI test hook only logs a line and ends immediately.
    /// </summary>
    public override IEnumerator Test()
    {
        Debug.Log("start twm ui test");
        yield break;
    }
}
