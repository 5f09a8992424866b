/*
 * Lists the player's TWM battle reports. Show requests them from the server and opens the UI with
 * the response. OnShow pulls the "reports" list out of that response, and UpdateUI fills one row
 * per report. Each row's description and the team behind its view button depend on whether the
 * player attacked or defended and whether the fight succeeded. OnStart, OnShow, UpdateUI and Show
 * each catch and log their own exceptions, so an exception midway through UpdateUI leaves the rows
 * after it unfilled.
 */
using UnityEngine;
using System.Collections.Generic;

public class UITwmReport : XUI
{
	private GameObject m_master;
	private TwmController m_twCtrl;
	private List<JsonTree> m_myReports;
	
	private UITwmReport()
	{
		isNeedGoBack = false;
		modal = MODAL_TYPE.MODAL_WITH_DARK;
	}
	
	protected override void OnStart()
	{
		try
		{
			base.OnStart();
		}
		catch(System.Exception e)
		{
			GlobalManager.LogException(e);
		}
	}
	
	protected override void OnShow(XEvent e)
	{
		try
		{
			base.OnShow(e);
			
			m_master = GlobalManager.main_actor;
			m_twCtrl = m_master.GetTwmController();
			
			// In each report, a_ keys describe the side whose "twm.team" is shown and b_ keys the
			// side whose "twm.defense_team" is shown, as the branches below read them.
			m_myReports = e.ps.GetSubJsonTreeList("reports");
			
			UpdateUI();
		}
		catch(System.Exception exp)
		{
			GlobalManager.LogException(exp);
		}
	}
	
	private void UpdateUI()
	{
        try
        {
            XList xList = xWidget<XList>("report_list");           
            xList.Resize(m_myReports.Count);
            int index = 0;
            // The list is walked backwards while rows are filled forwards, so the last report
            // lands in the first row: with three reports, rows 0, 1 and 2 get reports 2, 1 and 0.
            for (int i = m_myReports.Count - 1; i >= 0; --i)
            {
                UIWidget reportItem = xList[index++];
                JsonTree report = m_myReports[i];

                reportItem.GetWidget<UILabel>("time").text = report.GetTime("time").ToString();
                
                UIButton view = reportItem.GetWidget<UIButton>("view");
                // player and team are declared inside the loop, so each view button's closure
                // captures its own report's team rather than the last one assigned.
                var player = (JsonTree)null;
                var team = (List<JsonTree>)null;
                if (report.GetString("result") == "success")
                {
                    // When the player's uid matches a_uid the row shows the opponent's defense
                    // team; otherwise it shows the a_ side's attack team.
                    if (report.GetString("a_uid") ==
                        m_master.GetPropController().GetString("uid"))
                    {
                        player = report.GetSubJsonTree("b_player");
                        team = HeroController.GetTeamHeros(player, player.GetSubJsonTree("twm.defense_team"));
                        // Ranks are zero-based in the report and shown one-based: an a_old_rank of
                        // 9 and an a_rank of 4 display as 10 and 5.
                        reportItem.GetWidget<UILabel>("desc").text =
                            string.Format(Localization.Get("s_twm_report_1_success_desc"), report.GetString("b_name"),
                                LocalizationMgr.FormatNumber(report.GetInt("a_old_tw")), LocalizationMgr.FormatNumber(report.GetInt("a_tw")),
                                report.GetInt("a_old_rank") + 1, report.GetInt("a_rank") + 1).ToString();
                    }
                    else
                    {
                        player = report.GetSubJsonTree("a_player");
                        team = HeroController.GetTeamHeros(player, player.GetSubJsonTree("twm.team"));
                        reportItem.GetWidget<UILabel>("desc").text =
                            string.Format(Localization.Get("s_twm_report_2_success_desc"), report.GetString("a_name"),
                                LocalizationMgr.FormatNumber(report.GetInt("b_old_tw")), LocalizationMgr.FormatNumber(report.GetInt("b_tw")),
                                report.GetInt("b_old_rank") + 1, report.GetInt("b_rank") + 1).ToString();
                    }
                }
                else
                {
                    // Fights that did not succeed use shorter strings that take only the
                    // opponent's name, with no TW or rank change.
                    if (report.GetString("a_uid") ==
                        m_master.GetPropController().GetString("uid"))
                    {
                        player = report.GetSubJsonTree("b_player");
                        team = HeroController.GetTeamHeros(player, player.GetSubJsonTree("twm.defense_team"));
                        reportItem.GetWidget<UILabel>("desc").text =
                            string.Format(Localization.Get("s_twm_report_1_fail_desc"), report.GetString("b_name")).ToString();
                    }
                    else
                    {
                        player = report.GetSubJsonTree("a_player");
                        team = HeroController.GetTeamHeros(player, player.GetSubJsonTree("twm.team"));
                        reportItem.GetWidget<UILabel>("desc").text =
                            string.Format(Localization.Get("s_twm_report_2_fail_desc"), report.GetString("a_name")).ToString();
                    }
                }

                NGUIEx.SetListener(view, () =>
                {
                    UISimpleHeroList.ShowHeroListUI(view.gameObject, team, true, true, 0);
                });
            }
        }
        catch (System.Exception exp)
        {
            GlobalManager.LogException(exp);
        }
    }
    
    public static void Show()
    {
        try
        {
            // The response tree becomes the UI's event data, which is where OnShow finds the list
            // under "reports".
            GlobalManager.requestMgr.Request("/twm/getMyReports", new JsonTree(), delegate(
                string url, JsonTree req, string error, JsonTree ret)
            {
                UIMgr.instance.ShowUI("TwmReportUI", ret);
            }, true, false);
        }
        catch (System.Exception exp)
        {
            GlobalManager.LogException(exp);
        }
    }
    
    private void __Playback(JsonTree report)
    {
        PlaybackMgr.instance.StartPlayback(report);
    }
}
