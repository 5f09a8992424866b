/*
 * Pop-up showing arena battle reports on two tabs, world and personal. OnStart binds the tab
 * listener to ShowReport. OnShow selects the "my_report" tab. ShowReport requests the list for the
 * current tab, stores it in the matching field and hands it to UpdateReport. The static Show opens
 * the UI without loading any data itself.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIArenaReport : XUI
{
	GameObject m_master;
	ArenaController m_arenaCtrl;

	List<JsonTree> m_worldReport;
	List<JsonTree> m_myReport;

	UIToggleEx m_reportTab;

	UIArenaReport()
	{
		isNeedGoBack = false;
		modal = MODAL_TYPE.MODAL_WITH_DARK;
	}

	protected override void OnStart ()
	{
		try {
			base.OnStart ();

			m_reportTab = xWidget<UIToggleEx>("report_tab");
			m_reportTab.SetListener(delegate() {
				ShowReport();
			});
		} catch (System.Exception exp) {
			GlobalManager.LogException(exp);
		}
	}
	
	protected override void OnShow(XEvent e)
	{
		try {
			base.OnShow(e);

			m_master = GlobalManager.main_actor;
			m_arenaCtrl = m_master.GetArenaController();

			m_reportTab.SetTab("my_report");
		} catch (System.Exception exp) {
			GlobalManager.LogException (exp);
		}
	}

	void ShowReport()
	{
		try {
			UIToggleEx tab = xWidget<UIToggleEx>("report_tab");
			// The tab name picks both the endpoint and the field that keeps the result.
			if (tab.currentTab.name == "world_report") {
				GlobalManager.requestMgr.Request ("arena/getWorldReports", new JsonTree (), delegate(string url, JsonTree req, string error, JsonTree ret) {
					m_worldReport = ret.GetSubJsonTreeList ("reports");
					UpdateReport (m_worldReport);
				}, true, false);
			} else {
				GlobalManager.requestMgr.Request ("arena/getMyReports", new JsonTree (), delegate(string url, JsonTree req, string error, JsonTree ret) {
					m_myReport = ret.GetSubJsonTreeList ("reports");
					UpdateReport (m_myReport);
				}, true, false);
			}
		} catch (System.Exception exp) {
			GlobalManager.LogException (exp);
		}
	}

	void UpdateReport(List<JsonTree> reports)
	{
		XList report_list = xWidget<XList> ("report_list");
		report_list.Resize (reports.Count);

		int count = 0;
		// The loop walks the reports backwards while count walks the rows forwards, so the last
		// report fills the first row. With 3 reports, row 0 shows reports[2] and row 2 shows
		// reports[0].
		for (int i = reports.Count - 1; i >= 0; i--) {
			UIWidget wid = report_list[count];
			count++;
			
			JsonTree report = reports[i];
			
			// A reference comparison picks the layout. Only the list stored from the world request
			// counts as world reports.
			if (reports == m_worldReport) {
				// World rows show the a_ side's nobility, name and streak and always use the
				// victory sprite.
				wid.GetWidget<UISprite> ("icon_nobility").SetSpriteName (ConfigManager.GetConfig ("nobility", report.GetString ("a_nobility")).GetString ("icon"));
				wid.GetWidget<UISprite>("result").SetSpriteName("victory");
				wid.GetWidget<UILabel>("name").text = report.GetString("a_name");
				wid.GetWidget<UILabel>("consec_wins").text = " X " + report.GetString("a_consec_wins");
				wid.GetWidget<UILabel>("stars_reward").text = " X " + report.GetString ("a_reward_stars");				
			} else {
				// Personal rows take the name and nobility from the b_ fields, and the result
				// sprite is victory only when result equals "success".
				wid.GetWidget<UISprite> ("icon_nobility").SetSpriteName (ConfigManager.GetConfig ("nobility", report.GetString ("b_nobility")).GetString ("icon"));
				
				wid.GetWidget<UILabel> ("name").text = report.GetString ("b_name");
				wid.GetWidget<UILabel> ("consec_wins").text = " X " + report.GetString ("a_consec_wins");
				wid.GetWidget<UILabel> ("stars_reward").text = " X " + report.GetString ("a_reward_stars");

				if (report.GetString ("result") == "success") {
					wid.GetWidget<UISprite> ("result").SetSpriteName ("victory");
				} else {
					wid.GetWidget<UISprite> ("result").SetSpriteName ("defeat");
				}
			}

			// Playback is not offered; the button only shows a "feature not open" message.
			wid.GetWidget<UIButton> ("play_back").SetListener (delegate() {
				UIMgr.instance.ShowMessage("s_feature_no_open");
			});
		}
	}

	static public void
	Show()
	{
		UIMgr.instance.ShowUI ("ArenaReportUI");
	}

	void
	__Playback(JsonTree report)
	{
		PlaybackMgr.instance.StartPlayback(report);
	}
}
