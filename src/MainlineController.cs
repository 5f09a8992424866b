/*
 * Runs the mainline campaign for the actor this component sits on. It merges level, dungeon and
 * area rows from ConfigManager with saved progress from the prop tree, and decides which areas,
 * dungeons and levels are unlocked. GetArea, GetDungeon and GetLevel return the saved progress
 * node with its prototype set to the config row, or the bare config row when no progress is
 * stored. Entering a level runs IsCanEnterLevel, sends /mainline/enter, and starts a battle; the
 * battle's on_over handler sends /mainline/leave, and that reply opens the result UI. OnStart must
 * run first because it fills the two prop fields that the lookups read.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class MainlineController : XActorBehaviour, IEnumerable<JsonTree>
{
	public const int MAX_MAINLINE_TEAM_HERO_COUNT = 5;
	/// <summary>
	/// Progress subtree under "mainline" in this game object's props. GetArea and the
	/// single-argument GetLevel walk it for area, dungeon and level progress.
	/// </summary>
	private JsonTree m_mainlineProp;//mainline section  of prop
	/// <summary>
	/// Props of the global main actor, not of this game object. Stamina, diamond, vip_level, player
	/// level and the team property are read through it.
	/// </summary>
	private PropController m_propCtrl;
	/// <summary>
	/// Set only in the /mainline/enter reply. OnLeaveMainlineReturn later reads the level id for
	/// analysis from it.
	/// </summary>
	private JsonTree m_levelInfo;
	/// <summary>
	/// The non-generic enumerator forwards to the generic one, so a plain foreach over the
	/// controller also yields team hero trees.
	/// </summary>
	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}

	public JsonTree levelInfo { get { return m_levelInfo; } }

	protected override void OnStart()
	{
		base.OnStart();
		// Until these two assignments run, both fields are null. GetArea and GetLevel would then
		// fail as soon as they reach the prop lookup.
		this.m_mainlineProp = this.gameObject.GetPropController().GetSubJsonTree("mainline");
		this.m_propCtrl = GlobalManager.main_actor.GetPropController();
	}
	/// <summary>
	/// enter mainline level
	/// </summary>
	public void EnterMainlineLevel(JsonTree levelInfo , JsonTree team = null)
	{
		string levelID = levelInfo.GetString("level_id");
		string dungeonID = levelInfo.GetString("dungeon_id");
		string areaID = levelInfo.GetString("area_id");
		// levelProp is fetched before the checks because the reply lambda below captures it for
		// the battle's map, spawn group, time limit and camera.
		JsonTree levelProp = GetLevel(levelID);

		string error;
		// When a check fails, only the localized error key is shown and no request is sent.
		if (!this.IsCanEnterLevel(levelInfo, out error))
		{
			UIMgr.instance.ShowMessage(Localization.Get(error));
			return;
		}

		JsonTree requestJson = new JsonTree();
		requestJson.SetString("area_id", areaID);
		requestJson.SetString("dungeon_id", dungeonID);
		requestJson.SetString("level_id", levelID);
		requestJson.SetSubJsonTree("team", team);
		GlobalManager.requestMgr.Request("/mainline/enter"
			, requestJson
			, (string url, JsonTree req, string e, JsonTree data) =>
			{
				// The level is stored here so that the leave reply, which arrives after the
				// battle, can still report the right level id.
				m_levelInfo = levelInfo;
				AnalysisMgr.instance.OnLevelBegin(levelID);
				// on_over routes the battle's end to RequestLeaveLevel, which reads result,
				// level_info and dead_count from the event's ps tree.
				GlobalManager.instance.StartBattle("mainline", JsonTree.Create(
					"scene_name", levelProp.GetString("map")
					,"spawn_group_name", levelProp.GetString("spawn_id")
					, "max_battle_time", levelProp.GetInt("max_battle_time")
					, "camera", levelProp.GetStringList("camera")
					,"level_info", levelInfo
					, "a_player" ,this.gameObject
					, "drop_info" ,data.GetSubJsonTree("drop_info")
					, "on_over" ,new XEventHandler(RequestLeaveLevel)
					));
			});
	}

	/// <summary>
	/// Runs its checks in a fixed order and reports the first failure as a localization key in
	/// error: activation, boss attempts, stamina, non-empty team, then spawn config. Success sets
	/// error to "ok". For example, stamina 10 against need_stamina 12 yields s_stamina_not_enough,
	/// even if the team is also empty.
	/// </summary>
	public bool IsCanEnterLevel(JsonTree levelInfo , out string error)
	{
		string levelID = levelInfo.GetString("level_id");
		string dungeonID = levelInfo.GetString("dungeon_id");
		string areaID = levelInfo.GetString("area_id");
		JsonTree levelProp = GetLevel(levelID);
		if (!this.IsMainlineLevelActivate(levelID))
		{
			error = "s_level_not_activate";
			return false;
		}
		if (levelProp.GetInt("type") == (int)MAINLINE_LEVEL_TYPE.Boss)
		{
			// free_times acts as the cap here. With free_times 3 and cur_times 3 inside the
			// current reset window, remainTime is 0 and entry is refused. Once the last reset is
			// 24 or more hours from today's reset time, cur_times counts as 0 and 3 attempts
			// remain.
			int remainTime = GetSurplusBattleTimes(levelProp.GetTime("cur_times_reset_time")
					, levelProp.GetInt("cur_times")
					, levelProp.GetInt("free_times"));

			if (remainTime < 1)
			{
				error = "s_mainline_not_enough_times";
				return false;
			}	
		}

		if (m_propCtrl.GetInt("stamina") < levelProp.GetInt("need_stamina"))
		{
			error = "s_stamina_not_enough";
			return false;
		}
		if (this.team == null || this.team.Count < 1)
		{
			error = "s_no_enough_team_hero";
			return false;
		}

		string spawnID = levelProp.GetString("spawn_id");
		if (SpawnMgr.IsSpawnNotConfigOrNull(spawnID))
		{
			error = "s_error_no_spawn_monster";
			// A missing spawn setup is logged as an exception as well as being reported as an
			// error key.
			GlobalManager.LogException(new Exception("mainline level id:" + levelID + " not config spawn monster"));
			return false;
		}
		error = "ok";
		return true;
	}
	
	/// <summary>
	/// Sends the battle result and death count, together with the area, dungeon and level ids taken
	/// from the event's level_info.
	/// </summary>
	private void RequestLeaveLevel(XEvent e)
	{
		string result = e.ps.GetString("result");
		JsonTree levelInfo = e.ps.GetSubJsonTree("level_info");
		int deadCount = e.ps.GetInt("dead_count");
		JsonTree requestJson = new JsonTree();
		requestJson.SetString("result", result);
		requestJson.SetString("area_id", levelInfo.GetString("area_id"));
		requestJson.SetString("dungeon_id", levelInfo.GetString("dungeon_id"));
		requestJson.SetString("level_id", levelInfo.GetString("level_id"));
		requestJson.SetInt("dead_count", deadCount);
		GlobalManager.requestMgr.Request("/mainline/leave"
			, requestJson
			, OnLeaveMainlineReturn);
	}

	private void OnLeaveMainlineReturn(string url , JsonTree req , string error ,JsonTree msg)
	{
		// The level id comes from the stored m_levelInfo, while the result comes from the request
		// that was sent.
		string levelID = this.levelInfo.GetString("level_id");
		string result = req.GetString("result");	
		// A reply flagged repeat_request skips analysis and the result UI and returns straight to
		// the city.
		if(msg.GetBool("repeat_request"))
		{
			CityMgr.instance.EnterCity();
			return;
		}
		// Only the exact string "success" counts as a win. Any other result, including an empty
		// one, takes the fail branch.
		if (result == "success")
		{
			AnalysisMgr.instance.OnLevelSuccess(levelID);
			//回到测试界面不弹结算UI
			if (!TestManager.instance.isTesting)
			{
				UILevelCombatSuccess.ShowCombatLevelSuccessUI("mainline", msg.GetSubJsonTree("rewards"), team);
			}
			// The guide is told about the win even while testing; only the settlement UI is
			// suppressed.
			this.gameObject.GetGuideController().OnMainlineLevelWin();
		}
		else
		{
			AnalysisMgr.instance.OnLevelFail(levelID, "unknown");
			//回到测试界面不弹失败UI
			if (!TestManager.instance.isTesting)
			{
				UILevelCombatFail.ShowCombatLevelFail("mainline");
			}
		}
		// This event fires for both outcomes and carries the result string.
		UIMgr.instance.eventService.FireEvent("mainline_combat_over", JsonTree.Create("result", result));
	}

	public void UpdateTeam(JsonTree team , EventDelegate.Callback cb)
	{
		// A null or empty team is rejected locally, so no request is sent.
		if (team == null || team.Count < 1)
		{
			UIMgr.instance.ShowMessage("s_at_last_select_a_hero");
			return;
		}
		GlobalManager.requestMgr.Request("/mainline/updateTeam"
								, JsonTree.Create("team", team)
								, (string url, JsonTree req, string error, JsonTree msg) =>
								{
									// cb takes no arguments and runs whenever the reply arrives.
									if (cb != null)
									{
										cb();
									}
								});
	}

	/// <summary>
	/// Treats each key of the saved team as a hero uid and yields the matching hero tree from this
	/// game object's HeroController. Uids without a hero are skipped, and a missing team yields
	/// nothing.
	/// </summary>
	public IEnumerator<JsonTree> GetEnumerator()
	{
		JsonTree mainline_team = this.gameObject.GetPropController().GetSubJsonTree("mainline.team");
		if (mainline_team == null)
		{
            yield break;
		}
		foreach (var teamEntry in mainline_team)
		{
			JsonTree hero = this.gameObject.GetHeroController().GetHeroByUID(teamEntry.Key);
			if (hero == null)
			{
				continue;
			}
            yield return hero;
		}
	}
	public MAINLINE_LEVEL_TYPE GetLevelType(string levelID)
	{
		// Reads the type from config only, so saved progress has no effect on the result.
		return (MAINLINE_LEVEL_TYPE)ConfigManager.GetConfig("levels", levelID).GetInt("type");
	}

	public List<JsonTree> GetAreaList()
	{
		List<JsonTree> areas = new List<JsonTree>();
		// Areas come back in big_areas order. An id without config adds a null entry, because
		// GetArea returns null for it.
		List<string> areaIDs = ConfigManager.GetConfig("mainline").GetStringList("big_areas");
		foreach (string areaID in areaIDs)
		{
			JsonTree area = this.GetArea(areaID);
			areas.Add(area);
		}
		return areas;
	}

	/// <summary>
	/// When the areas progress holds this id, that node is returned with its prototype set to the
	/// config row. Otherwise the config row itself is returned. An unknown id logs an error and
	/// returns null.
	/// </summary>
	public JsonTree GetArea(string areaID)
	{
		JsonTree areaCfg = ConfigManager.GetConfig("mainline_area", areaID);
		if (areaCfg == null)
		{
			Debug.LogError("unknown area , id:" + areaID);
			return null;
		}
		JsonTree areasProp = this.m_mainlineProp.GetSubJsonTree("areas");
		if (areasProp != null)
		{
			JsonTree areaProp = areasProp.GetSubJsonTree(areaID);
			if (areaProp != null)
			{
				areaProp.prototype = areaCfg;
				return areaProp;
			}
		}
		return areaCfg;
	}

	
	public int GetAreaCurStarNum(JsonTree area)
	{
		// Sums earned stars over every dungeon, with each dungeon counting both its normal levels
		// and its treasure levels.
		List<JsonTree> dungeonList = GetDungeonList(area);
		int starNum = 0;
		foreach (JsonTree dungeon in dungeonList)
		{
			starNum += GetDungeonCurStarNum(area, dungeon);
		}
		return starNum;
	}

    /// <summary>
    /// Maximum stars for the area. For example, two dungeons with 4 normal levels and 1 treasure
    /// level each give 2 × 5 × 3 = 30.
    /// </summary>
    public int GetAreaStarCount(JsonTree area)
	{
		List<JsonTree> dungeonList = this.GetDungeonList(area);
		int starCount = 0;
		foreach (JsonTree dungeon in dungeonList)
		{
			starCount += this.GetDungeonStarCount(area, dungeon);
		}
		return starCount;
	}

	public void OpenAreaStarBox(JsonTree area, int boxIndex, UIEventCallback cb)
	{
		JsonTree requestProp = new JsonTree();
		requestProp.SetString("area_id", area.GetString("id"));
		// The box index is sent as a string. The callback receives the reply's rewards subtree.
		requestProp.SetString("box_index", boxIndex.ToString());
		GlobalManager.requestMgr.Request("/mainline/openAreaStarBox"
						, requestProp
						, (string url, JsonTree req, string error, JsonTree data) =>
						{
							JsonTree rewards = data.GetSubJsonTree("rewards");
							if (cb != null)
							{
								cb(rewards);
							}
						});
	}

	public bool IsAreaBoxOpened(JsonTree area, int boxIndex)
	{
		// For example, boxIndex 2 reads the key "open_star_box_2". A missing key counts as not
		// opened.
		return area.GetBool("open_star_box_" + boxIndex, false);
	}

	/// <summary>
	/// Works like GetArea, but looks for progress under the given area's "dungeons" node. Any
	/// exception is logged and turns into null.
	/// </summary>
	public JsonTree GetDungeon(JsonTree area, string dungeonID)
	{
		try
		{
			JsonTree dungeonCfg = ConfigManager.GetConfig("dungeons", dungeonID);
			if (dungeonCfg == null)
			{
				Debug.LogError("unknown dungeons , id:" + dungeonID);
				return null;
			}
			JsonTree dungeonsProp = area.GetSubJsonTree("dungeons");
			if (dungeonsProp != null)
			{
				JsonTree dungeonProp = dungeonsProp.GetSubJsonTree(dungeonID);
				if (dungeonProp != null)
				{
					dungeonProp.prototype = dungeonCfg;
					return dungeonProp;
				}
			}
			return dungeonCfg;
		}
		catch (System.Exception e)
		{
			GlobalManager.LogException(e);
			return null;
		}

	}

    public int GetDungeonCurStarNum(JsonTree area , JsonTree dungeon)
	{
        List<JsonTree> levelList = GetLevelList(area, dungeon);
		int starNum = 0;
		foreach (JsonTree level in levelList)
		{
			// star_level is the earned star count per level; the same field is read again below
			// for treasure levels.
			starNum += level.GetInt("star_level");
		}
        levelList = GetTreasureLevelList(area, dungeon);
		foreach (JsonTree level in levelList)
		{
			starNum += level.GetInt("star_level");
		}
		return starNum;
	}

    public int GetDungeonStarCount(JsonTree area , JsonTree dungeon)
	{
        List<JsonTree> levelList = GetLevelList(area, dungeon);
		int starCount = 0;
		foreach (JsonTree level in levelList)
		{
			// Each listed level is worth a fixed 3 stars, so the total is 3 × (normal levels +
			// treasure levels).
			starCount += 3;
		}
        levelList = GetTreasureLevelList(area, dungeon);
		foreach (JsonTree level in levelList)
		{
			starCount += 3;
		}
        return starCount;
	}

	public List<JsonTree> GetDungeonList(JsonTree area)
	{
        List<JsonTree> dungeons = new List<JsonTree>();
		// Dungeons follow the order of the area's dungeon_ids, which the unlock checks also rely
		// on.
		List<string> dungeonIDs = area.GetStringList("dungeon_ids");
		for (int i = 0; i < dungeonIDs.Count; i++)
		{
			JsonTree dungeon = this.GetDungeon(area, dungeonIDs[i]);
			dungeons.Add(dungeon);
		}
		return dungeons;
	}

	public JsonTree GetLevel(string levelID)
	{
		JsonTree levelCfg = ConfigManager.GetConfig("levels", levelID);
		if (levelCfg == null)
		{
			Debug.LogError("unknown level, id:" + levelID);
			return null;
		}
		string dungeonID = levelCfg.GetString("dungeon_id");
		string areaID = levelCfg.GetString("area_id");
		// The area and dungeon ids come from the level's config row, and then a dotted path is
		// walked. For example, area a1, dungeon d2 and level l5 give
		// "areas.a1.dungeons.d2.levels.l5".
		JsonTree levelProp = this.m_mainlineProp.GetSubJsonTree("areas." + areaID + ".dungeons." + dungeonID + ".levels." + levelID);
		if (levelProp != null)
		{
			levelProp.prototype = levelCfg;
			return levelProp;
		}
		return levelCfg;
	}

    /// <summary>
    /// Same merge as the overload above, but it starts from an already resolved dungeon tree
    /// instead of the level config's area and dungeon ids.
    /// </summary>
    public JsonTree GetLevel(JsonTree dungeon, string levelID)
	{
		JsonTree levelCfg = ConfigManager.GetConfig("levels", levelID);
		if (levelCfg == null)
		{
			Debug.LogError("unknown level, id:" + levelID);
			return null;
		}
		JsonTree levelsProp = dungeon.GetSubJsonTree("levels");
		if (levelsProp != null)
		{
			JsonTree levelProp = levelsProp.GetSubJsonTree(levelID);
			if (levelProp != null)
			{
				levelProp.prototype = levelCfg;
				return levelProp;
			}
		}
		return levelCfg;
	}

	/// <summary>
	/// 区域是否开启
	/// 依据是上一章最后一关通关
	/// </summary>
	public bool IsAreaActivate(string areaID)
	{
		// The first entry of big_areas is always open, and an id not in the list is locked. Any
		// other area opens once the last level in level_ids of the previous area's last dungeon is
		// passed; treasure levels play no part. Exceptions make the area count as locked.
		try
		{
			List<string> areaIDs = ConfigManager.GetConfig("mainline").GetStringList("big_areas");
			int index = areaIDs.IndexOf(areaID);
			if(index == 0)
			{
				return true;
			}
			if (index == -1)
			{
				return false;
			}
			string lastAreaID = areaIDs[index - 1];
			JsonTree lastArea = GetArea(lastAreaID);
			List<string> lastAreaDungeonIDs = lastArea.GetStringList("dungeon_ids");
			JsonTree lastDungeon = GetDungeon(lastArea, lastAreaDungeonIDs[lastAreaDungeonIDs.Count - 1]);
			List<string> lastDungeonLevelIDs = lastDungeon.GetStringList("level_ids");
			return this.IsLevelPass(GetLevel(lastDungeon, lastDungeonLevelIDs[lastDungeonLevelIDs.Count - 1]));
		}
		catch (System.Exception e)
		{
			GlobalManager.LogException(e);
			return false;
		}
	}

	/// <summary>
	/// 关卡是否开启
	/// 依据是前一关是否通关
	/// </summary>
	public bool IsDungeonActivate(string areaID, string dungeonID,bool ignoreLevel = false)
	{
		try
		{
			// The gates apply in this order: the area must be open, the player level must reach
			// activate_level unless ignoreLevel is set, and then the previous dungeon's last level
			// must be passed.
			if (!this.IsAreaActivate(areaID))
			{
				return false;
			}
			if (!ignoreLevel)
			{
				JsonTree dungeonCfg = ConfigManager.GetConfig("dungeons").GetSubJsonTree(dungeonID);
				// For example, activate_level 15 against a player level of 12 keeps the dungeon
				// locked.
				if (dungeonCfg.GetInt("activate_level") > m_propCtrl.GetInt("level"))
				{
					return false;
				}
			}
			JsonTree area = GetArea(areaID);
			List<string> areaDungeonsIDs = area.GetStringList("dungeon_ids");
			int index = areaDungeonsIDs.IndexOf(dungeonID);
			if (index == -1)
			{
				return false;
			}
			// The first dungeon of an open area needs no earlier pass, once the level gate above
			// is met.
			if (index == 0)
			{
				return true;
			}
			JsonTree lastDungeon = GetDungeon(area, areaDungeonsIDs[index - 1]);
			List<string> lastDungeonLevelIDs = lastDungeon.GetStringList("level_ids");
			return this.IsLevelPass(GetLevel(lastDungeon, lastDungeonLevelIDs[lastDungeonLevelIDs.Count - 1]));
		}
		catch (System.Exception e)
		{
			GlobalManager.LogException(e);
			return false;
		}
	}
	public bool IsLevelPass(JsonTree level)
	{
		// Any one of the three markers is enough: a pass flag, at least one star, or the once
		// flag.
		return (level.GetBool("pass")
			|| level.GetInt("star_level") > 0
			|| level.GetBool("once"));
	}


    public int GetLevelPassCount(string levelID)
	{
		JsonTree level = GetLevel(levelID);
		// The count comes from the merged level tree returned by GetLevel.
		return level.GetInt("pass_count");
	}

	public bool IsLevelMaxStarPass(string levelID)
	{
		JsonTree level = GetLevel(levelID);
		// Only exactly 3 stars counts as a maximum-star pass.
		return level.GetInt("star_level") == 3;
	}

	/// <summary>
	/// 特殊关卡目前是boss关卡 寻宝关卡 依据关卡表type字段来判断
	/// 寻宝关卡需要前置关卡通关
	/// </summary>
	public bool IsMainlineLevelActivate(string levelID)
	{
		try
		{
			// The area, dungeon and level are resolved from the level's config so that the type
			// and order checks see merged progress. Any exception means the level is locked.
			JsonTree levelCfg = ConfigManager.GetConfig("levels", levelID);
			string areaID = levelCfg.GetString("area_id");
			string dungeonID = levelCfg.GetString("dungeon_id");
			JsonTree area = this.GetArea(areaID);
			JsonTree dungeon = this.GetDungeon(area, dungeonID);
			JsonTree level = this.GetLevel(dungeon, levelID);
			// Treasure levels skip the area and dungeon gates; they depend only on whether their
			// condition level is passed.
			if (level.GetEnum<MAINLINE_LEVEL_TYPE>("type") == MAINLINE_LEVEL_TYPE.Treasure)
			{
				string conditionLevelID = level.GetString("condition_level_id");
				JsonTree conditionLevel = this.GetLevel(dungeon, conditionLevelID);
				// A condition level that is empty or points at itself is logged as a config error,
				// and the level stays locked.
				if (levelID == conditionLevelID || conditionLevelID == null ||
				    conditionLevelID == "")
				{
					GlobalManager
						.LogException(new System.Exception("mainline condition_level_id config error, level id" + areaID + "_" + dungeonID + "__" + levelID));
					return false;
				}

				return this.IsLevelPass(conditionLevel);
			}
			else
			{
				// Every other type, including boss levels, needs an open dungeon (player level
				// gate included) and a passed previous entry in level_ids. A level missing from
				// level_ids is locked.
				if (!this.IsDungeonActivate(areaID, dungeonID,false))
				{
					return false;
				}
				List<string> levelIDs = dungeon.GetStringList("level_ids");
				int index = levelIDs.IndexOf(levelID);
				if (index == -1)
				{
					return false;
				}
				if (index == 0)
				{
					return true;
				}
				JsonTree lastLevel = this.GetLevel(levelIDs[index - 1]);
				return this.IsLevelPass(lastLevel);
			}
		}
		catch (System.Exception e)
		{
			GlobalManager.LogException(e);
			return false;
		}
	}

	public List<JsonTree> GetLevelList(JsonTree area, JsonTree dungeon)
	{
        List<JsonTree> levels = new List<JsonTree>();
		// Only normal levels are listed, in level_ids order. Treasure levels come from
		// GetTreasureLevelList.
		List<string> levelIDs = dungeon.GetStringList("level_ids");
		for (int i = 0; i < levelIDs.Count; i++)
		{
			string levelID = levelIDs[i];
			JsonTree level = this.GetLevel(dungeon, levelID);
			levels.Add(level);
		}
		return levels;
	}

	public List<JsonTree> GetTreasureLevelList(JsonTree area, JsonTree dungeon)
	{
		List<JsonTree> levels = new List<JsonTree>();
		// Uses the dungeon's treasure_level_ids and the same per-level merge as GetLevelList.
		List<string> levelIDs = dungeon.GetStringList("treasure_level_ids");
		for (int i = 0; i < levelIDs.Count; i++)
		{
			string levelID = levelIDs[i];
			JsonTree level = this.GetLevel(dungeon, levelID);
			levels.Add(level);
		}
        return levels;
	}

	public void ResetBossLevel(string areaID, string dungeonID, string levelID , EventDelegate.Callback cb)
	{
		JsonTree levelprop = GetLevel(levelID);
		// The steps run in this order: refuse when no resets remain, refuse when diamonds fall
		// short of the price for the current count, then ask for confirmation.
		int curTimes = GetBossLevelCurResetTimes(levelprop);
		int maxTimes = GetBossLevelMaxResetTimes();
		if (curTimes >= maxTimes)
		{
			UIMgr.instance.ShowMessage("s_buy_times_used_up");
			return;
		}
		int needDiamond = GetResetBossLevelNeedDiamond(curTimes);
		if(m_propCtrl.GetInt("diamond") < needDiamond)
		{
			UIMgr.instance.ShowMessage("s_error_no_enough_diamond");
			return;
		}
		// The tip text gets the price as argument 0 and the resets already used as argument 1.
		UIMgr.instance.ShowMessageBox(string.Format(Localization.Get("s_buy_mainline_boss_level_times_tips"), needDiamond, curTimes), MessageBoxMode.OK_CANCEL, 
		                              (o) =>
		{
			int btnIndex = o.GetInt("btnIndex");
			// Only the second button sends the reset request. Any other choice closes the box with
			// nothing sent.
			if (btnIndex == (int)MESSAGE_BOX_BUTTON.Second)
			{
				JsonTree requestJson = new JsonTree();
				requestJson.SetString("area_id", areaID);
				requestJson.SetString("dungeon_id", dungeonID);
				requestJson.SetString("level_id", levelID);
				GlobalManager.requestMgr.Request("/mainline/resetBossLevelTimes"
					, requestJson
					, (string url, JsonTree req, string error, JsonTree data) =>
					{
						if(cb != null)
						{
							cb();
						}
					});
			}
		});
	}

	/// <summary>
	/// The price is the reset_mainline_boss_level field of the buy-resource row that the main actor
	/// controller returns for the given count of earlier resets.
	/// </summary>
	public int GetResetBossLevelNeedDiamond(int times)
	{
		MainActorController mainActorCtrl = GlobalManager.main_actor.GetMainActorController();
		JsonTree consumeCfg = mainActorCtrl.GetBuyResourceCfg(times);
		return consumeCfg.GetInt("reset_mainline_boss_level");
	}

	/// <summary>
	/// Boss resets use their own counter and window fields. The counter drops to 0 once the window
	/// has passed, as GetCurTimes decides.
	/// </summary>
	public int GetBossLevelCurResetTimes(JsonTree levelprop)
	{
        DateTime lastResetTime = levelprop.GetTime("reset_times_reset_time");
		int curTimes = levelprop.GetInt("reset_times");
		int maxTimes = GetBossLevelMaxResetTimes();
		return GetCurTimes(lastResetTime, curTimes);
	}

	public int GetBossLevelMaxResetTimes()
	{
		return GlobalManager.main_actor.GetMainActorController().max_reset_mainline_boss_level_times;
	}

	/// <summary>
	/// The result is never negative. For example, maxTimes 5 with curTimes 2 gives 3, and curTimes
	/// 6 gives 0.
	/// </summary>
	public int GetSurplusBattleTimes(DateTime lastResetTime, int curTimes, int maxTimes)
	{
		int realTimes = GetCurTimes(lastResetTime, curTimes);
		if(realTimes >= maxTimes)
		{
			return 0;
		}
		return maxTimes - realTimes;
	}

	public int GetSurplusTimes(JsonTree prop)
	{
		// The boss attempt counters are read from the level tree, and free_times is used as the
		// cap.
		DateTime lastResetTime = prop.GetTime("cur_times_reset_time");
        int curTimes = prop.GetInt("cur_times");
		int maxTimes=prop.GetInt("free_times");
		return this.GetSurplusBattleTimes(lastResetTime, curTimes, maxTimes);
	}

	public int GetCurTimes(DateTime lastResetTime, int curTimes)
	{
		// Once the last reset is 24 or more hours from today's reset time, the stored count is
		// treated as 0.
		if (lastResetTime.GetHoursBetween(todayResetTime) >= 24)
		{
			return 0;
		}
		return curTimes;
	}
	/// <summary>
	/// Built from the misc config's mainline_reset_time value through XDateEx.GetSpecifiedHourTime.
	/// </summary>
	public DateTime todayResetTime { get { return XDateEx.GetSpecifiedHourTime(ConfigManager.misc.GetInt("mainline_reset_time"), 0); } }

	/// <summary>
	/// The checks run in order: a non-empty team, the VIP level for multi sweeps, the sweep count,
	/// then tickets. A single sweep counts as 1. A multi sweep uses the remaining free attempts on
	/// boss levels and multiSweepsTimes elsewhere.
	/// </summary>
	public void SweepsLevel(JsonTree levelInfo, bool multi, UIEventCallback callback)
	{
		if (this.team == null || this.team.Count < 1)
		{
			UIMgr.instance.ShowMessage("s_not_enough_team_hero");
			return;
		}
		int needVIP = ConfigManager.misc.GetInt("mainline_multi_sweeps_vip");
		string error;
		if (multi && this.m_propCtrl.GetInt("vip_level") < needVIP)
		{
			error = string.Format(Localization.Get("s_error_multi_sweep_need_vip"), needVIP);
			UIMgr.instance.ShowMessage(error);
			return;
		}
		JsonTree levelProp = this.GetLevel(levelInfo.GetString("level_id"));
		int times=1;
		if (multi)
		{
			if(levelProp.GetEnum<MAINLINE_LEVEL_TYPE>("type") == MAINLINE_LEVEL_TYPE.Boss)
			{
				times = this.GetSurplusTimes(levelProp);
			}
			else
			{
				times = multiSweepsTimes;
			}
		}
		// A single sweep always passes this check. Only a multi sweep on a boss level with no
		// attempts left stops here.
		if (times <= 0)
		{
			UIMgr.instance.ShowMessage("s_mainline_not_enough_times");
			return;
		}
		if (GlobalManager.main_actor.GetItemController().GetItemCount(sweepsTicketItemID) < times)
		{
			// 扫荡券不足
			int sweepOnceNeedDiamond = ConfigManager.misc.GetInt("sweeps_once_need_diamond", 1);
			// The diamond price covers the full sweep count, not only the ticket shortfall. For
			// example, 10 sweeps at 2 diamonds each offers 20 diamonds even if 4 tickets are held.
			int needDiamond = times * sweepOnceNeedDiamond;
			JsonTree itemProp = ConfigManager.GetConfig("item", sweepsTicketItemID);
			error = string.Format(Localization.Get("s_sweeps_ticket_not_enough"), Localization.Get(itemProp.GetString("name")), needDiamond);
			UIMgr.instance.ShowOKCancelMessageBox(error, () =>
				{
					// Diamonds are checked only when the player confirms, and the request carries
					// no diamond flag.
					if (m_propCtrl.GetInt("diamond") < needDiamond)
					{
						UIMgr.instance.ShowMessage("s_error_no_enough_diamond");
					}
					else
					{
						__SweepsLevel(levelInfo, multi, callback);
					}

				}, null);
				
			return;
		}
		__SweepsLevel(levelInfo, multi, callback);
	}

	private void __SweepsLevel(JsonTree levelInfo, bool multi, UIEventCallback callback)
	{
		JsonTree requestJson = new JsonTree();
		requestJson.SetString("area_id", levelInfo.GetString("area_id"));
		requestJson.SetString("dungeon_id", levelInfo.GetString("dungeon_id"));
		requestJson.SetString("level_id", levelInfo.GetString("level_id"));
		// Only the multi flag is sent; the reply decides the actual sweep count.
		requestJson.SetBool("multi", multi);
		GlobalManager.requestMgr.Request("/mainline/sweepsLevel"
			, requestJson
			, (string url, JsonTree body, string error, JsonTree retmsg) =>
			{
				// "ok" marks success. The VIP error is reformatted with the required VIP level,
				// and any other error key is shown as it is.
				if (error != "ok")
				{
					if (error == "s_error_multi_sweep_need_vip")
					{
						int needVIP = ConfigManager.misc.GetInt("mainline_multi_sweeps_vip");
						string message = string.Format(Localization.Get("s_error_multi_sweep_need_vip"), needVIP);
						UIMgr.instance.ShowMessage(message);
					}
					else
					{
						UIMgr.instance.ShowMessage(error);
					}
					return;
				}
				if(callback != null)
				{
					// On success the callback receives the whole reply message.
					callback(retmsg);
				}
			}, true, true);
	}


	public bool IsInTeam(JsonTree hero)
	{
		// Team keys are hero uids, so membership is a match against the hero's uid string.
		foreach (var teamEntry in this.team)
		{
			if(teamEntry.Key == hero.GetString("uid"))
			{
				return true;
			}
		}
		return false;
	}
	public int multiExploreTimes { get { return ConfigManager.GetConfig("misc").GetInt("mainline_multi_explore_times", 10); } }
	/// <summary>
	/// Defaults to 10 when the misc config has no value.
	/// </summary>
	public int multiSweepsTimes { get { return ConfigManager.GetConfig("misc").GetInt("mainline_multi_sweeps_times", 10); } }
	public string sweepsTicketItemID { get { return ConfigManager.GetConfig("misc").GetString("sweeps_use_item_id"); } }
	/// <summary>
	/// Read from the main actor's props, while GetEnumerator reads the team from this game object's
	/// props.
	/// </summary>
	public JsonTree team { get { return this.m_propCtrl.GetSubJsonTree("mainline.team");} }
	public List<JsonTree> GetTeamHeros()
	{
		List<JsonTree> teamHeros = new List<JsonTree>();
		if (team == null)
		{
			return teamHeros;
		}
		HeroController heroCtrl = this.gameObject.GetHeroController();
		// Unlike GetEnumerator, this loop adds whatever GetHeroByUID returns for every key, and
		// the list is then ordered by FormationController.SortHeros.
		foreach (var teamEntry in team)
		{
			teamHeros.Add(heroCtrl.GetHeroByUID(teamEntry.Key));
		}
		FormationController.SortHeros(teamHeros);
		return teamHeros;
	}

	public int GetTeamCombatPower()
	{
		List<JsonTree> teamHeros = GetTeamHeros();
		int combatPower = 0;
		foreach (JsonTree hero in teamHeros)
		{
			// The sum uses the same hero list as GetTeamHeros, including its ordering and entries.
			combatPower += HeroController.GetCombatPower(hero);
		}
		return combatPower;
	}

	private string GetLastActivateLevelID()
	{
		// Walks the areas, then the dungeons of the last open area, then the levels of the last
		// open dungeon. Each walk stops at the first locked entry and keeps the last open one. For
		// example, with areas A, B and C where C is locked, B is used.
		List<string> areaIDs = ConfigManager.GetConfig("mainline").GetStringList("big_areas");
		string lastActiveAreaID = null;
		foreach (string areaID in areaIDs)
		{
			if (this.IsAreaActivate(areaID))
			{
				lastActiveAreaID = areaID;
			}
			else
			{
				break;
			}
		}
		JsonTree area = this.GetArea(lastActiveAreaID);
		List<string> dungeonIDs = area.GetStringList("dungeon_ids");
		string lastActiveDungeonID = null;
		foreach (string dungeonID in dungeonIDs)
		{
			if (this.IsDungeonActivate(lastActiveAreaID, dungeonID))
			{
				lastActiveDungeonID = dungeonID;
			}
			else
			{
				break;
			}
		}
		JsonTree dungeon = this.GetDungeon(area, lastActiveDungeonID);
		List<string> levelIDs = dungeon.GetStringList("level_ids");
		string lastActiveLevelID = null;
		foreach (string levelID in levelIDs)
		{
			if (this.IsMainlineLevelActivate(levelID))
			{
				lastActiveLevelID = levelID;
			}
			else
			{
				break;
			}
		}
		return lastActiveLevelID;
	}

	/// <summary>
	/// levelID "0" shows the last activated level
	/// </summary>
	public void ShowLevelUI(string levelID, bool isCheckLevelActivate)
	{
		// Starts the coroutine on this behaviour, so it stops if the behaviour's game object is
		// disabled or destroyed.
		base.StartCoroutine(ShowLevelUIAsync(levelID, isCheckLevelActivate));
	}

	public IEnumerator ShowLevelUIAsync(string levelID, bool isCheckLevelActivate = true)
	{
		// "0" is a sentinel that is replaced by the furthest consecutively unlocked level.
		if (levelID == "0")
		{
			levelID = this.GetLastActivateLevelID();
		}
		JsonTree levelCfg = ConfigManager.GetConfig("levels", levelID);
		if (levelCfg == null)
		{
			GlobalManager.LogException(new System.Exception("level not exist.level id:" + levelID));
			yield break;
		}
		string areaID = levelCfg.GetString("area_id");
		string dungeonID = levelCfg.GetString("dungeon_id");
		// With isCheckLevelActivate false, a locked level still opens the UI.
		if (!this.IsMainlineLevelActivate(levelID))
		{
			if (isCheckLevelActivate)
			{
				UIMgr.instance.ShowMessage("s_level_not_activate");
				yield break;
			}
		}
		// Opens DungeonUI on the level's area and dungeon, with the level id as sub_ui, and waits
		// for it to finish loading.
		yield return StartCoroutine(UIMgr.instance.ShowUIAsync("DungeonUI", JsonTree.Create("areaID", areaID, "dungeonID", dungeonID, "sub_ui", levelID), false));
	}
}
