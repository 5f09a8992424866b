/*
 * Pop-up leaderboard for the arena. The static Show requests the rank list and opens the UI with
 * the response as its event payload. OnShow takes the "rank" list from that payload, and UpdateUI
 * fills one row per entry along with the player's own summary.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIArenaRank : XUI
{
	List<JsonTree> m_rankData;
	GameObject m_master;
	ArenaController m_arenaCtrl;
	string m_mainActorName;

	UIArenaRank()
	{
		isNeedGoBack = false;
		modal = MODAL_TYPE.MODAL_WITH_DARK;
	}
	
	protected override void
	OnStart ()
	{
		base.OnStart ();
	}
	
	protected override void
	OnShow(XEvent e)
	{
		try
		{
			base.OnShow (e);
			
			m_master = GlobalManager.main_actor;

			m_arenaCtrl = m_master.GetArenaController();
			m_mainActorName = m_master.GetPropController().GetString("name");
			m_rankData = e.ps.GetSubJsonTreeList("rank");
			UpdateUI();
		}
		catch (System.Exception exp)
		{
			GlobalManager.LogException(exp);
		}
	}

	void
	UpdateUI()
	{
		try
		{
			// A missing "rank" list leaves the screen untouched.
			if (m_rankData == null)
				return;
			
			GameObject self_area = xSubObject("self_area");
			self_area.GetWidget<UILabel>("rank_desc").text = m_arenaCtrl.rank_desc;
			self_area.GetWidget<UILabel>("stars_weekly").text = "X " + m_arenaCtrl.stars_weekly.ToString();

			XList rank_list = xWidget<XList>("rank_list");
			rank_list.Resize(m_rankData.Count);
			
			for (int i = 0; i < rank_list.count; ++i)
			{
				UIWidget wid = rank_list[i];
				JsonTree actor = m_rankData[i];
				
				// A null entry is skipped, so that row keeps whatever its widgets last showed.
				if (actor == null)
					continue;
				
				string name = actor.GetString("name");
				// Rank numbers come from list position, so the list order from the server is the
				// ranking order: entry 0 is shown as rank 1.
				wid.GetWidget<XRankNo>("rankNo").SetNo(i + 1);
				
				UILabel name_label = wid.GetWidget<UILabel>("name");
				name_label.text = name;
				// The player's own row is found by comparing names only, so any entry with the
				// same name is also shown in yellow.
				if (name == m_mainActorName)
					name_label.color = XColorTable.NameToColor("yellow");
				else
					name_label.color = XColorTable.NameToColor("white");
				
				int nobility_id = actor.GetInt("nobility");
				int level = actor.GetInt("arena_level");
				// Each entry's nobility id is looked up in the nobility config to get its
				// localized name and icon.
				JsonTree nobility_tree = ConfigManager.GetConfig("nobility", nobility_id);
				string level_desc = nobility_tree.GetString("name");
				
				level_desc = Localization.Get(level_desc);
				
				wid.GetWidget<UILabel>("nobility_level").text = level_desc;
				
				wid.GetWidget<UILabel>("consec_wins").text = actor.GetString("consec_wins");
				wid.GetWidget<UILabel>("stars_weekly").text = "X "+actor.GetString("stars_weekly");
				
				wid.GetWidget<UISprite>("icon_nobility").SetSpriteName(nobility_tree.GetString("icon"));
			}
		}
		catch (System.Exception exp)
		{
			GlobalManager.LogException(exp);
		}
	}
	
	public static void Show()
	{
		// The callback opens the UI with ret whether or not error is set.
		GlobalManager.requestMgr.Request("/arena/getRankList", new JsonTree(), delegate(string url, JsonTree req, string error, JsonTree ret)
		         {
			UIMgr.instance.ShowUI("ArenaRankUI", ret);
		}, true, false);
	}
}
