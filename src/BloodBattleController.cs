/*
 * Client-side logic for the blood battle mode: it reads the player's blood_battle state tree and
 * the blood_battle config, decides which level can be fought, and sends the server requests to
 * enter, leave, reset, sweep and update the team. OnStart must run first, because the properties
 * read m_bloodBattleProp or m_propCtrl, which are set there. A challenge runs
 * ChallengeBloodBattle, then the enter request, then StartBattle with RequestLeaveLevel as the
 * over handler, then the leave request and OnLeaveReturn, which fires bloodbattle_combat_over.
 * Test drives that same loop again and again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BloodBattleController : XActorBehaviour
{
	/// <summary>
	/// The player's blood_battle sub-tree, taken from the main actor's props in OnStart; the
	/// per-player state below is read from it.
	/// </summary>
	private JsonTree m_bloodBattleProp;

	private PropController m_propCtrl;

	public bool IsAllLevelPass
	{
		get
		{
			return m_bloodBattleProp.GetBool("all_level_pass");
		}
	}

	/// <summary>
	/// Two VIP thresholds apply: below the show level the button is hidden, at or above the sweep
	/// level it is shown, and in between it shows only once all levels are passed. E.g. show level
	/// 3, sweep level 5 and VIP 4 return IsAllLevelPass.
	/// </summary>
	public bool IsShowSweepsBtn
	{
		get
		{
			bool hasShowVipLevel = m_propCtrl.GetInt("vip_level") >= ConfigManager.misc.GetInt("blood_battle_sweep_show_vip_level");
			int sweepVipLevel = ConfigManager.misc.GetInt("blood_battle_sweep_vip_level");
			if (hasShowVipLevel)
			{
				int vipLevel = m_propCtrl.GetInt("vip_level");
				if (vipLevel >= sweepVipLevel)
				{
					return true;
				}
				return IsAllLevelPass;
			}
			return false;
		}
	}

	public int maxResetTimes
	{
		get
		{
			return ConfigManager.GetConfig("misc").GetInt("blood_battle_max_reset_times");
		}
	}

	public int currentChallengeLevel
	{
		get
		{
			return m_bloodBattleProp.GetInt("current_challenge_level");
		}
	}

	/// <summary>
	/// Walks the blood_battle config in the order its tree enumerates and stops at the first level
	/// the player's level has not activated. It returns the key of the last activated level as a
	/// number, so it relies on numeric keys and on activation levels rising along that order.
	/// </summary>
	public int maxChallengeLevel
	{
		get
		{
			string lastActivatedLevel = string.Empty;
			JsonTree config = ConfigManager.GetConfig("blood_battle");
			foreach (KeyValuePair<string, object> item in config)
			{
				string key = item.Key;
				JsonTree bloodBattleLevelProp = GetBloodBattleLevelProp(key);
				if (!IsLevelActivate(bloodBattleLevelProp))
				{
					break;
				}
				lastActivatedLevel = key;
			}
			return int.Parse(lastActivatedLevel);
		}
	}

	public int topScoreCount
	{
		get
		{
			return m_bloodBattleProp.GetInt("top_score_count");
		}
	}

	public int resetTimes
	{
		get
		{
			return m_bloodBattleProp.GetInt("reset_times");
		}
	}

	public JsonTree team
	{
		get
		{
			return m_bloodBattleProp.GetSubJsonTree("team");
		}
	}

	public JsonTree hiredFriends
	{
		get
		{
			return m_bloodBattleProp.GetSubJsonTree("hired_friends");
		}
	}

	/// <summary>
	/// Reads the limit from the config of the current challenge level, not from the player's state.
	/// </summary>
	public int hireHeroLimit
	{
		get
		{
			JsonTree config = ConfigManager.GetConfig("blood_battle", currentChallengeLevel.ToString());
			return config.GetInt("use_friend_hero_limit");
		}
	}

	public JsonTree herosState
	{
		get
		{
			return m_bloodBattleProp.GetSubJsonTree("hero_state");
		}
	}

	protected override void OnStart()
	{
		base.OnStart();
		m_propCtrl = GlobalManager.main_actor.GetPropController();
		m_bloodBattleProp = m_propCtrl.GetSubJsonTree("blood_battle");
	}

	/// <summary>
	/// Checks the team locally, then asks the server to enter; the battle is started only from the
	/// reply callback, which reads the level prop again after the server has answered.
	/// </summary>
	public void ChallengeBloodBattle(JsonTree team)
	{
		string error;
		if (!IsCanCombat(team, out error))
		{
			UIMgr.instance.ShowMessage(error);
			return;
		}
		JsonTree enterParams = new JsonTree();
		enterParams.SetSubJsonTree("team", team);
		GlobalManager.requestMgr.Request("/blood_battle/enter", enterParams, delegate
		{
			JsonTree bloodBattleLevelProp = GetBloodBattleLevelProp(currentChallengeLevel.ToString());
			string spawn_group_name = "blood_battle_" + bloodBattleLevelProp.GetString("id");
			// The spawn group is "blood_battle_" plus the level id, so id 3 gives blood_battle_3;
			// on_over sends the end of the battle to RequestLeaveLevel.
			GlobalManager.instance.StartBattle("blood_battle", JsonTree.Create("scene_name", bloodBattleLevelProp.GetString("map"), "spawn_group_name", spawn_group_name, "level_prop", bloodBattleLevelProp, "max_battle_time", bloodBattleLevelProp.GetInt("max_battle_time"), "a_player", base.gameObject, "camera", bloodBattleLevelProp.GetStringList("camera"), "on_over", new XEventHandler(RequestLeaveLevel)));
		});
	}

	public void CheckInitCurrentLevel(UIEventCallback cb)
	{
		JsonTree bloodBattleLevelProp = GetBloodBattleLevelProp(currentChallengeLevel.ToString());
		JsonTree matchTree = bloodBattleLevelProp.GetSubJsonTree("match");
		// When the level already has a "match" tree, the callback runs at once and not again when
		// the request returns.
		if (matchTree != null && matchTree.Count > 0 && cb != null)
		{
			cb(JsonTree.Empty);
			cb = null;
		}
		// The request is sent in both cases; the lambda captures the same cb variable, so setting
		// it to null above is what stops the second call.
		GlobalManager.requestMgr.Request("/blood_battle/checkAndMatchCurrentLevelArmy", new JsonTree(), delegate
		{
			if (cb != null)
			{
				cb(JsonTree.Empty);
			}
		});
	}

	/// <summary>
	/// Uses a stored reset if one is left, after a confirm box. Otherwise it buys one if purchases
	/// remain, or else reports that they are used up. The buy branch calls cb after the purchase
	/// without sending the reset request.
	/// </summary>
	public void Reset(EventDelegate.Callback cb)
	{
		MainActorController mainActorController = GlobalManager.main_actor.GetMainActorController();
		int max_buy_reset_blood_battle_times = mainActorController.max_buy_reset_blood_battle_times;
		if (resetTimes >= 1)
		{
			UIMgr.instance.ShowOKCancelMessageBox("s_make_sure_reset_blood_battle", delegate
			{
				GlobalManager.requestMgr.Request("/blood_battle/reset", JsonTree.Create(), delegate
				{
					UIMgr.instance.ShowMessage("s_blood_battle_reset_success");
					if (cb != null)
					{
						cb();
					}
				});
			});
		}
		else if (max_buy_reset_blood_battle_times > 0)
		{
			mainActorController.BuyResetBloodBattleTimes(delegate
			{
				UIMgr.instance.ShowMessage("s_buy_success");
				if (cb != null)
				{
					cb();
				}
			});
		}
		else
		{
			UIMgr.instance.ShowMessage(Localization.Get("s_blood_battle_reset_time_use_up"));
		}
	}

	/// <summary>
	/// Requires the sweep VIP level and a current level that can still be fought; the server reply
	/// data is passed to cb.
	/// </summary>
	public void Sweeps(UIEventCallback cb)
	{
		int sweepVipLevel = ConfigManager.misc.GetInt("blood_battle_sweep_vip_level");
		if (m_propCtrl.GetInt("vip_level") < sweepVipLevel)
		{
			UIMgr.instance.ShowMessage(string.Format(Localization.Get("s_blood_battle_sweeps_need_vip_level"), sweepVipLevel));
		}
		else if (!IsLevelCanBattle(currentChallengeLevel))
		{
			UIMgr.instance.ShowMessage("s_reset_blood_battle_first");
		}
		else
		{
			GlobalManager.requestMgr.Request("/blood_battle/sweeps", JsonTree.Create(), delegate(string url, JsonTree req, string error, JsonTree data)
			{
				if (cb != null)
				{
					cb(data);
				}
			});
		}
	}

	/// <summary>
	/// Rejects a null or empty team before sending it; cb runs only from the request callback.
	/// </summary>
	public void UpdateTeam(JsonTree team, EventDelegate.Callback cb)
	{
		if (team == null || team.Count < 1)
		{
			UIMgr.instance.ShowMessage("s_at_last_select_a_hero");
		}
		else
		{
			GlobalManager.requestMgr.Request("/blood_battle/updateTeam", JsonTree.Create("team", team), delegate
			{
				if (cb != null)
				{
					cb();
				}
			});
		}
	}

	/// <summary>
	/// Sends the battle's msg sub-tree as the leave request body, so OnLeaveReturn reads the result
	/// from req.
	/// </summary>
	private void RequestLeaveLevel(XEvent e)
	{
		JsonTree resultMsg = e.ps.GetSubJsonTree("msg");
		GlobalManager.requestMgr.Request("/blood_battle/leave", resultMsg, OnLeaveReturn);
	}

	/// <summary>
	/// A repeat_request reply skips the result UI and returns to the city without firing the event.
	/// Otherwise the result string comes from the request that was sent, not from the reply. The UI
	/// boxes are suppressed in test runs, but bloodbattle_combat_over is still fired, and Test
	/// waits on it.
	/// </summary>
	private void OnLeaveReturn(string url, JsonTree req, string error, JsonTree msg)
	{
		if (msg.GetBool("repeat_request"))
		{
			CityMgr.instance.EnterCity();
			return;
		}
		string result = req.GetString("result");
		if (result == "success")
		{
			if (!TestManager.instance.isTesting)
			{
				UIBloodBattleSuccessBox.Show(msg);
			}
		}
		else if (!TestManager.instance.isTesting)
		{
			UILevelCombatFail.ShowCombatLevelFail("blood_battle");
		}
		UIMgr.instance.eventService.FireEvent("bloodbattle_combat_over", JsonTree.Create("result", result));
	}

	/// <summary>
	/// Checks for a non-empty team first, then that the current level can be fought; error receives
	/// a localization key.
	/// </summary>
	public bool IsCanCombat(JsonTree team, out string error)
	{
		error = string.Empty;
		if (team.Count == 0)
		{
			error = "s_no_enough_team_hero";
			return false;
		}
		if (!IsLevelCanBattle(currentChallengeLevel))
		{
			error = "s_reset_blood_battle_first";
			return false;
		}
		return true;
	}

	/// <summary>
	/// A level can be fought when the player's level has activated it, it is not beyond
	/// maxChallengeLevel, and its merged prop is not marked pass.
	/// </summary>
	public bool IsLevelCanBattle(int level)
	{
		JsonTree bloodBattleLevelProp = GetBloodBattleLevelProp(level.ToString());
		if (!IsLevelActivate(bloodBattleLevelProp))
		{
			return false;
		}
		if (level > maxChallengeLevel)
		{
			return false;
		}
		JsonTree bloodBattleLevelProp2 = GetBloodBattleLevelProp(level.ToString());
		return !bloodBattleLevelProp2.GetBool("pass");
	}

	/// <summary>
	/// Logs and returns null for an id that is not in the config. If the player has state for the
	/// level, that tree is returned with the config set as its prototype; otherwise the config tree
	/// itself is returned.
	/// </summary>
	public JsonTree GetBloodBattleLevelProp(string id)
	{
		JsonTree config = ConfigManager.GetConfig("blood_battle", id);
		if (config == null)
		{
			Debug.LogError("unknown blood battle level , id:" + id);
			return null;
		}
		JsonTree levelsTree = m_bloodBattleProp.GetSubJsonTree("levels");
		if (levelsTree != null)
		{
			JsonTree levelTree = levelsTree.GetSubJsonTree(id);
			if (levelTree != null)
			{
				levelTree.prototype = config;
				return levelTree;
			}
		}
		return config;
	}

	/// <summary>
	/// money = factor1 * (1 + player level / factor2) * (1 + current challenge level / factor3),
	/// rounded to the nearest integer by Convert.ToInt32. E.g. factors 100, 50 and 10 with player
	/// level 25 and challenge level 5 give 100 * 1.5 * 1.5 = 225.
	/// </summary>
	public int GetRewardMoney(JsonTree prop)
	{
		JsonTree formula = ConfigManager.formula;
		float factor1 = formula.GetFloat("blood_money_factor_1");
		float factor2 = formula.GetFloat("blood_money_factor_2");
		float factor3 = formula.GetFloat("blood_money_factor_3");
		float levelMultiplier = 1f + (float)m_propCtrl.GetInt("level") / factor2;
		float challengeLevelMultiplier = 1f + (float)currentChallengeLevel / factor3;
		float rewardMoney = factor1 * levelMultiplier * challengeLevelMultiplier;
		return Convert.ToInt32(rewardMoney);
	}

	public bool IsLevelActivate(JsonTree prop)
	{
		return m_propCtrl.GetInt("level") >= prop.GetInt("activate_level");
	}

	public bool IsLevelPass(JsonTree prop)
	{
		return prop.GetBool("pass");
	}

	/// <summary>
	/// Sums combat power over the team keys: a UID the player owns uses that hero, and any other
	/// UID is looked up among the hired friends.
	/// </summary>
	public int GetTeamCombatPower()
	{
		int combatPower = 0;
		HeroController heroController = GlobalManager.main_actor.GetHeroController();
		foreach (KeyValuePair<string, object> item in team)
		{
			string key = item.Key;
			if (heroController.IsOwnHeroByUID(key))
			{
				JsonTree hero = heroController.GetHeroByUID(key);
				combatPower += HeroController.GetCombatPower(hero);
				continue;
			}
			JsonTree hiredFriends = GlobalManager.main_actor.GetBloodBattleController().hiredFriends;
			JsonTree hiredFriendHero = FriendController.GetHiredFriendHero(hiredFriends, key);
			combatPower += HeroController.GetCombatPower(hiredFriendHero);
		}
		return combatPower;
	}

	/// <summary>
	/// Sets the server condition through a test command, then loops: it fills the team up to five
	/// living heroes, fights the current level and polls every half second until
	/// bloodbattle_combat_over arrives. The loop ends when no hero is available or IsCanCombat
	/// fails, and the time scale is then set back to 1.
	/// </summary>
	public override System.Collections.IEnumerator Test()
	{
		CombatTestController testCtrl = GlobalManager.main_actor.GetTestController();
		Coroutine<ReqResult> cmdCoroutine = MonoBehaviorExt.StartCoroutine<ReqResult>(this, testCtrl.ExecTestCmdAsync(JsonTree.Create("name", "setBloodBattleCondition", "ps", new JsonTree())));
		yield return cmdCoroutine.coroutine;
		ReqResult req_result = cmdCoroutine.Value;
		if (req_result.error != "ok")
		{
			UIMgr.instance.ShowMessage(req_result.error);
			yield break;
		}
		bool combatOver = false;
		string result = string.Empty;
		UIMgr.instance.eventService.SetEventListener("bloodbattle_combat_over", this, delegate(XEvent e)
		{
			combatOver = true;
			result = e.ps.GetString("result");
		});
		// Turns on automatic active skills for both formations, but only in blood_battle battles.
		GlobalManager.instance.eventService.SetEventListener("battle_start", this, delegate
		{
			BattleState battleState = GlobalManager.instance.currentBattleState;
			if (battleState.name == "blood_battle")
			{
				foreach (GameObject fighter in battleState.aPlayerFormation)
				{
					fighter.GetBehaviorController().SetAutoUseActiveSkill(true);
				}
				foreach (GameObject fighter in battleState.bPlayerFormation)
				{
					fighter.GetBehaviorController().SetAutoUseActiveSkill(true);
				}
			}
		});
		JsonTree bloodbattleCfg = ConfigManager.GetConfig("blood_battle");
		HeroController heroCtrl = GlobalManager.main_actor.GetHeroController();
		while (true)
		{
			// Adds heroes whose state is not marked dead until the team holds five; heroes already
			// in the team are set again.
			if (team.Count == 0 || team.Count < 5)
			{
				foreach (JsonTree hero in heroCtrl)
				{
					string heroUID = hero.GetString("uid");
					JsonTree heroState = herosState.GetSubJsonTree(heroUID);
					if (heroState == null || !heroState.GetBool("death"))
					{
						team.SetSubJsonTree(heroUID, new JsonTree());
					}
					if (team.Count > 4)
					{
						break;
					}
				}
			}
			if (team.Count == 0)
			{
				break;
			}
			string error;
			if (!IsCanCombat(team, out error))
			{
				break;
			}
			// Reset before each fight so that the wait below blocks until this fight's event; the
			// test time scale is applied only once the level check returns.
			combatOver = false;
			CheckInitCurrentLevel(delegate
			{
				UnityEngine.Time.timeScale = TestManager.instance.time_scale;
				ChallengeBloodBattle(team);
			});
			while (!combatOver)
			{
				yield return new WaitForSeconds(0.5f);
			}
			Debug.Log("combat blood battle result:" + result);
		}
		UnityEngine.Time.timeScale = 1f;
		Debug.Log("blood battle end");
	}
}
