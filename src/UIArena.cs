/*
 * Drives the arena main screen, showing the player's nobility, weekly stars, next-rank rewards,
 * match and challenge counters, win streak and matched opponents. OnStart wires the buttons once.
 * OnShow runs on each display: it re-reads the main actor and its arena and property controllers
 * into fields, then UpdateUI redraws every section from them. The match button reads m_arenaCtrl,
 * so it relies on OnShow having filled that field before any click. A finished match request
 * refreshes only the counters and the opponent list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UIArena : XUI
{
	GameObject m_master;
	ArenaController m_arenaCtrl;
	PropController m_propCtrl;

	UIArena()
	{
		isNeedGoBack = true;
		uiType = UI_TYPE.FULL_SCREEN;
		modal = MODAL_TYPE.MODAL_WITH_BLUR;
	}

	protected override void
	OnStart ()
	{
		base.OnStart ();

		try
		{
			xButton("rule").SetListener(delegate() {
				UIMgr.instance.ShowUI("ArenaRuleUI");
			});

			xButton("rank").SetListener(delegate() {
				UIArenaRank.Show();
			});

			xButton("report").SetListener(delegate() {
				UIArenaReport.Show();
			});

			xButton("shop").SetListener(delegate() {
				UIShop.ShowShop("honor");
			});

			// With no free matches left, a confirm box shows the configured cost, and button index
			// 1 still runs MatchActor, leaving the outcome to the controller.
			xButton("match").SetListener(delegate() {
				if (m_arenaCtrl.match_times > 0)
				{
					MatchActor();
				}
				else
				{
					string s = string.Format(Localization.Get("s_buy_match_times_prompt"), ConfigManager.misc.GetInt("arena_match_cost")).ToString();

					UIMgr.instance.ShowMessageBox(s, MessageBoxMode.OK_CANCEL, delegate(JsonTree sel)
					{
						if (sel.GetInt("btnIndex") == 1)
						{
							MatchActor();
						}
					});
				}
			});
		}
		catch (System.Exception exp)
		{
			GlobalManager.LogException(exp);
		}
	}

	protected override void
	OnShow(XEvent e)
	{
		base.OnShow (e);

		UIMgr.instance.ShowUI ("SystemBar");

		// These fields are refreshed on every show rather than once, so the screen always reads
		// the current main actor's controllers.
		m_master = GlobalManager.main_actor;
		m_arenaCtrl = m_master.GetArenaController();
		m_propCtrl = m_master.GetPropController();

		UpdateUI();
	}

	void
	MatchActor()
	{
		// The refresh happens in the completion callback, so the counters and opponents are
		// redrawn only after matching has produced new data.
		m_arenaCtrl.MatchOpponents(delegate() {
			UpdateTimesInfo();
			UpdateOpponentInfo();
		});
	}

	void
	UpdateUI()
	{
		// UpdateRewardInfo, UpdateTimesInfo and UpdateOpponentInfo catch their own errors, so a
		// failure there lets the later sections still draw. An exception in UpdateLevelInfo,
		// UpdateWeeklyInfo or UpdateConsecWinInfo skips every section after it.
		try
		{
			UpdateLevelInfo();
			UpdateWeeklyInfo();
			UpdateRewardInfo();
			UpdateTimesInfo();
			UpdateConsecWinInfo();
			UpdateOpponentInfo();
		}
		catch (System.Exception exp)
		{
			GlobalManager.LogException(exp);
		}
	}

	void
	UpdateLevelInfo()
	{
		JsonTree nobility = m_arenaCtrl.nobility;
		
		NGUIEx.SetSpriteName(xWidget<UISprite>("icon_nobility"), nobility.GetString("icon"));
		
		xLabel("actorName").text = m_propCtrl.GetString("name");
		NGUIEx.SetTextKey(xLabel("nobilityName"), nobility.GetString("name"));
		
		xLabel("actor_level").text = "Lv." + m_propCtrl.GetString("level");
		
		UISlider progress_slider = xWidget<UISlider>("nobility_progress");
		// Both operands are cast to float so the division is not done in integers. For example, 12
		// stars against a need_stars of 20 gives 0.6 and the label "12/20", where integer division
		// would give 0.
		progress_slider.value = (float)m_propCtrl.GetInt("arena.stars") / (float)nobility.GetInt("need_stars");
		progress_slider.gameObject.GetComponentInChildren<UILabel>().text = m_propCtrl.GetInt("arena.stars").ToString() + "/" + nobility.GetInt("need_stars").ToString();
	}

	void
	UpdateWeeklyInfo()
	{
		UILabel rank_label = xLabel("rank_desc");
		
		rank_label.text = m_arenaCtrl.rank_desc;
		
		xLabel("stars_weekly").text = m_propCtrl.GetInt("arena.stars_weekly").ToString();
	}

	void
	UpdateRewardInfo()
	{
		try
		{
			// The layout is cleared before the next-nobility check, so at the highest level it
			// stays empty and only the title label changes.
			XLayout reward = xWidget<XLayout>("reward");
			reward.SetCSSTag("arena_nobility_reward");
			reward.auto_adjust_size = false;
			reward.Clear();
			
			JsonTree currNobility = m_arenaCtrl.next_nobility;
			UILabel nobility_reward = xLabel("nobility_reward");
			if (m_arenaCtrl.next_nobility != null)
			{
				nobility_reward.text = string.Format(Localization.Get("s_nobility_reward_title"), Localization.Get(m_arenaCtrl.next_nobility.GetString("name"))).ToString();
			}
			else
			{
				NGUIEx.SetTextKey (nobility_reward, "s_nobility_highest_level");
				return;
			}

			XLayout lay2 = null;

			// Each reward kind with a non-zero or non-empty value adds its own horizontal row.
			// lay2 only holds the row being filled.
			int diamonds = currNobility.GetInt ("reward_max_skill_points");
			if (diamonds != 0)
			{
				lay2 = reward.AddHorizontal ();
				lay2.AddMaxSkillPoints (diamonds);
			}

			if (currNobility.GetInt("reward_diamonds") != 0)
			{
				lay2 = reward.AddHorizontal();
				lay2.AddHorizontal().AddTextKey("s_reward_diamonds");
				lay2.AddDiamond(currNobility.GetInt("reward_diamonds"));
			}

			List<string> items = currNobility.GetStringList("reward_items");
			if (items.Count != 0)
			{
				lay2 = reward.AddHorizontal();
				lay2.AddHorizontal().AddTextKey("s_reward_items");
				lay2.AddItemList(items);
			}

			// Layout runs only once all rows are added, and it is skipped on the early return when
			// there is no next nobility.
			reward.Layout();
		}
		catch (System.Exception exp)
		{
			GlobalManager.LogException(exp);
		}
	}

	void
	UpdateConsecWinInfo()
	{
		JsonTree arena = m_master.GetArenaController().GetArenaInfo();
		int consec_wins = arena.GetInt("consec_wins");

		int threshold = 0, next_th_stars = 0;
		// The controller derives the streak target and its star reward from the current streak.
		// With 3 wins and a threshold of 5, the label reads "3/5".
		m_arenaCtrl.getConsecWinThreshold(consec_wins, out threshold, out next_th_stars);

		GameObject consec_win_area = xSubObject("consec_win_area");
		consec_win_area.GetWidget<UILabel>("times").text = string.Empty + consec_wins + "/" + threshold;
		consec_win_area.GetWidget<XStarLevel>("consec_win_reward").SetStarLevel(next_th_stars);
	}

	void
	UpdateTimesInfo()
	{
		try
		{
			JsonTree curr_nobility = m_arenaCtrl.nobility;

			GameObject challenge_times_area = xSubObject("challenge_times_area");
			challenge_times_area.GetWidget<UILabel>("times").text = m_arenaCtrl.challenge_times.ToString() + "/" + m_arenaCtrl.max_challenge_times.ToString();
			// The countdown restarts on each refresh, using the remaining seconds that the
			// property cooldown controller holds under "challenge_times".
			challenge_times_area.GetWidget<XCountdown>("times_cd").StartCountdown(m_master.GetPropertyCDController().GetRemainingSeconds("challenge_times"), XCountdown.MODE.M_S);
			
			xLabel("match_times").text = m_arenaCtrl.match_times.ToString() + "/" + m_arenaCtrl.max_match_times.ToString();
		}
		catch (System.Exception exp)
		{
			GlobalManager.LogException(exp);
		}
	}

	void
	UpdateOpponentInfo()
	{
		try
		{
			List<JsonTree> opponents = m_arenaCtrl.GetMatchedActors();
			XList opponent_ui_list = xWidget<XList>("opponent_list");
			// The list is resized to the opponent count before the loop, so each row i takes
			// opponents[i] and the assert flags any null entry.
			opponent_ui_list.Resize(opponents.Count);
			int opponent_visibe_count = opponents.Count;
			for (int i = 0; i < opponent_ui_list.count; ++i)
			{
				XOpponentPanel op_panel = opponent_ui_list[i].GetComponent<XOpponentPanel>();
				op_panel.opponent = opponents[i];

				GlobalManager.Assert(op_panel.opponent != null);
			}
		}
		catch (System.Exception exp)
		{
			GlobalManager.LogException(exp);
		}
	}
	
	// test
	public override IEnumerator 
	Test() {
		// Placeholder test that only logs and ends immediately.
		Debug.Log ("start arena ui test");
		yield break;
	}
}
