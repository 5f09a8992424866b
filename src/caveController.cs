/*
 * Manages the player's cave levels. It merges static cave and level configs with saved progress,
 * checks entry conditions, and drives the enter and leave server requests around a battle. OnStart
 * caches the main actor's prop controller, its cave subtree and the CD controller, and the other
 * methods rely on these. EnterCaveLevel validates the entry, sends the request, records the level
 * info and starts a battle whose on_over handler sends the leave request. The leave reply then
 * shows a success or fail screen.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;

///@file caveController.cs
///@brief 雷区控制器
///

///@class CaveController
///@brief 雷区控制器

public class CaveController : XActorBehaviour
{
    private JsonTree m_caveList;
    private JsonTree m_levelInfo;
    private PropController m_propCtrl;
    private PropertyCDController m_propertyCdCtrl;

    /// <summary>
    /// Set only in the enter reply, so it holds the latest entered level and is null before any
    /// entry.
    /// </summary>
    public JsonTree curlevelInfo { get { return m_levelInfo; } }

    protected override void OnStart()
    {
        base.OnStart();

        m_propCtrl = GlobalManager.main_actor.GetPropController();
        m_caveList = m_propCtrl.GetSubJsonTree("cave");
        m_propertyCdCtrl = GlobalManager.main_actor.GetPropertyCDController();
    }

    /// <summary>
    /// 进入雷区关卡
    /// </summary>
    /// <param name="levelInfo">{cave_id,cave_level_id,activation}</param>
    /// <param name="team"> {hero uid: {ncp_id}}</param>
    public void EnterCaveLevel(JsonTree levelInfo, JsonTree team = null)
    {
        string caveID = levelInfo.GetString("cave_id");
        string caveLevelID = levelInfo.GetString("cave_level_id");

        JsonTree cave = GetCave(caveID);
        JsonTree caveLevelProp = GetCaveLevel(cave, caveLevelID);

        // Precondition: team must be non-null, because IsCanEnterCaveLevel reads its Count.
        string err;
        if (!IsCanEnterCaveLevel(cave, caveLevelProp, team, out err))
        {
            UIMgr.instance.ShowMessage(Localization.Get(err));
            return;
        }
        
        JsonTree req = new JsonTree();
        req.SetString("cave_id", caveID);
        req.SetString("cave_level_id", caveLevelID);
        req.SetSubJsonTree("team", team);

        GlobalManager.requestMgr.Request(
            "/cave/enter",
            req,
            delegate(string url, JsonTree req2, string error, JsonTree msg)
            {
                //玩家可能在操作的时候等返回，于是不能在外面记录state
                m_levelInfo = levelInfo;

                // Scene, spawn group, camera and time limit come from the merged level prop, and
                // drop info comes from the server reply. on_over routes the battle result to
                // RequestLeaveLevel.
                GlobalManager.instance.StartBattle("cave",
                     JsonTree.Create(
                        "scene_name", caveLevelProp.GetString("map"),
                        "spawn_group_name", caveLevelProp.GetString("spawn_id"),
                        "camera", caveLevelProp.GetStringList("camera"),
                        "level_info", levelInfo,
                        "max_battle_time", caveLevelProp.GetInt("max_battle_time"),
                        "drop_info", msg.GetSubJsonTree("drop_info"),
                        "a_player", gameObject,
                        "on_over", new XEventHandler(this.RequestLeaveLevel)));
            },
            true, false);
    }

    public bool IsCanEnterCaveLevel(JsonTree cave, JsonTree caveLevel, JsonTree newTeam, out string error)
    {
        // Checks run in order, and the first failure returns its localization key: level not
        // activated, then empty team, then missing spawn config. Success sets error to ok.
        error = "";

        if (!IsCaveLevelActivated(caveLevel))
        {
            error = "s_cave_level_not_activated";
            return false;
        }

        //确认数据
        if (newTeam.Count < 1)
        {
            error = "s_no_enough_team_hero";
            return false;
        }

        string spawn_id = caveLevel.GetString("spawn_id");
        if (SpawnMgr.IsSpawnNotConfigOrNull(spawn_id))
        {
            error = "s_error_no_spawn_monster";
            GlobalManager.LogException(new Exception(
                "cave level id:" + caveLevel.GetString("id") + " not config spawn monster"));
            return false;
        }

        error = "ok";
        return true;
    }

    /// <summary>
    /// Takes the cave and level IDs from the level_info carried by the battle's result event, not
    /// from m_levelInfo.
    /// </summary>
    void RequestLeaveLevel(XEvent e)
    {
        var result = e.ps.GetString("result");
        JsonTree levelInfo = e.ps.GetSubJsonTree("level_info");
        int deadCount = e.ps.GetInt("dead_count");
        JsonTree req = new JsonTree();
        req.SetString("result", result);
        req.SetString("cave_id", levelInfo.GetString("cave_id"));
        req.SetString("cave_level_id", levelInfo.GetString("cave_level_id"));
        req.SetInt("dead_count", deadCount);

        GlobalManager.requestMgr.Request(
            "/cave/leave",
            req,
            OnLeaveLevelReturn,
            true, false);
    }

    void OnLeaveLevelReturn(string url, JsonTree req, string error, JsonTree msg)
    {
        // When the server reports a repeat request, the result screens are skipped and the player
        // returns straight to the city.
        if (msg.GetBool("repeat_request"))
        {
            CityMgr.instance.EnterCity();
            return;
        }

        // The reward screen shows the team saved for the cave of the last entered level.
        if (req.GetString("result") == "success")
        {
            UILevelCombatSuccess.ShowCombatLevelSuccessUI(
                "cave",
                msg.GetSubJsonTree("rewards"),
                GetTeam(curlevelInfo.GetString("cave_id")));
        }
        else
        {
            UILevelCombatFail.ShowCombatLevelFail("cave");
        }
    }

    public void UpdateTeam(JsonTree team, string caveID, EventDelegate.Callback cb)
    {
        // A null or empty team shows a message and sends nothing, so cb is not called.
        if (team == null || team.Count < 1)
        {
            UIMgr.instance.ShowMessage("s_at_last_select_a_hero");
            return;
        }

        GlobalManager.requestMgr.Request(
            "/cave/updateTeam",
            JsonTree.Create("team", team, "cave_id", caveID),
            delegate(string url, JsonTree req, string error, JsonTree msg)
            {
                if (cb != null)
                {
                    cb();
                }
            }, true, false);
    }

    /// <summary>
    /// Returns null and logs when the cave ID has no config. If saved progress exists, the player's
    /// node is returned with the config set as its prototype; otherwise the config itself is
    /// returned.
    /// </summary>
    public JsonTree GetCave(string caveID)
    {
        JsonTree cave_config = ConfigManager.GetConfig("caves", caveID);
        if (cave_config == null)
        {

            Debug.LogError("unknown cave, id:" + caveID);
            return null;
        }

        JsonTree myCaveProp = m_caveList.GetSubJsonTree("caves");
        if (myCaveProp != null)
        {
            JsonTree caveProp = myCaveProp.GetSubJsonTree(caveID);
            if (caveProp != null)
            {
                caveProp.prototype = cave_config; //注意，prototype已经被flatten了
                return caveProp;
            }
        }

        return cave_config;
    }

    /// <summary>
    /// 1. 如果是玩家从未打过这个关卡，返回config数据
    /// 2. 如果是玩家打过，返回config叠加了玩家进度的数据
    /// 这里将数据分开有点麻烦。
    /// </summary>
    /// <param name="cave"></param>
    /// <param name="caveLevelID"></param>
    /// <returns></returns>
    public JsonTree GetCaveLevel(JsonTree cave, string caveLevelID)
    {
        // Returns null and logs when the level ID has no config. The cave argument must be
        // non-null, because its levels subtree is read.
        JsonTree cave_level_config = ConfigManager.GetConfig("cave_levels", caveLevelID);
        if (cave_level_config == null)
        {
            Debug.LogError("unknown cave level , id:" + caveLevelID);
            return null;
        }

        JsonTree myCaveLevels = cave.GetSubJsonTree("levels");
        if (myCaveLevels != null)
        {
            JsonTree caveLevelProp = myCaveLevels.GetSubJsonTree(caveLevelID);
            if (caveLevelProp != null)
            {
                caveLevelProp.prototype = cave_level_config; //注意，cave_level_config已经被flatten了
                return caveLevelProp;
            }
        }

        return cave_level_config;
    }

    /// <summary>
    /// 一个民族的激活等级，以其第一个关卡的激活等级为准
    /// </summary>
    /// <param name="cave"></param>
    /// <returns></returns>
    public int GetCaveActivateLevel(JsonTree cave)
    {
        JsonTree level = GetFirstCaveLevel(cave);
        return GetCaveLevelActivateLevel(level);
    }

    public int GetCaveLevelActivateLevel(JsonTree caveLevel)
    {
        return caveLevel.GetInt("activate_level");
    }

    public JsonTree GetFirstCaveLevel(JsonTree cave)
    {
        // The cave's level_ids must hold at least one ID.
        List<string> cave_level_ids = cave.GetStringList("level_ids");
        return GetCaveLevel(cave, cave_level_ids[0]);
    }

    public List<JsonTree> GetCaveList()
    {
        List<JsonTree> proto_caves = new List<JsonTree>();

        JsonTree caveCfg = ConfigManager.GetConfig("caves");

        //根据表中数据顺序，按照民族排序
        var keys = caveCfg.GetKeys();
        // Sorts ascending by each cave config's sort field. For example, sort values 3 and 1 give
        // a difference of 2, so the cave with 1 comes first.
        keys.Sort(delegate(string a, string b)
        {
            return caveCfg.GetSubJsonTree(a).GetInt("sort") - caveCfg.GetSubJsonTree(b).GetInt("sort");
        });

        foreach (string cave_id in keys)
        {
            // levels数据中，表中的cave_id -> prop中的JsonTree
            JsonTree cave_proto = GetCave(cave_id);
            proto_caves.Add(cave_proto);
        }

        return proto_caves;
    }

    public List<JsonTree> GetCaveLevelList(JsonTree cave)
    {
        List<JsonTree> levels = new List<JsonTree>();
        List<string> cave_level_ids = cave.GetStringList("level_ids");
        // Keeps the order of level_ids, so the result matches that list index for index.
        for (int i = 0; i < cave_level_ids.Count; i++)
        {
            levels.Add(GetCaveLevel(cave, cave_level_ids[i]));
        }

        return levels;
    }

    /// <summary>
    /// 民族关卡的开启条件是——以其第一个关卡作为依据
    /// </summary>
    /// <param name="cave"></param>
    /// <returns></returns>
    public bool IsCaveActivated(JsonTree cave)
    {
        return IsCaveLevelActivated(GetFirstCaveLevel(cave));
    }

    public bool IsCaveLevelActivated(JsonTree caveLevel)
    {
        // A level without an activate field counts as not activated.
        return caveLevel.GetBool("activate", false);
    }

    public int GetCaveCD(JsonTree cave)
    {
        // The CD key is cave_cd_ followed by the cave ID. A missing CD node reads as 0 remaining
        // seconds.
        string cave_id = cave.GetString("id");
        return m_propertyCdCtrl.GetRemainingSeconds("cave_cd_" + cave_id);
    }

    public JsonTree GetTeam(string cave_id)
    {
        // Reads the dotted path cave.team.<cave ID>, whose keys are hero UIDs.
        return m_propCtrl.GetSubJsonTree("cave.team." + cave_id);
    }

    public List<JsonTree> GetTeamHeros()
    {
        List<JsonTree> heroes = new List<JsonTree>();
        // Depends on curlevelInfo, so it needs a prior successful entry. It returns an empty list
        // when no team is saved for that cave.
        JsonTree teamLineup = GetTeam(curlevelInfo.GetString("cave_id"));
        if (teamLineup == null) return heroes;

        HeroController heroCtrl = gameObject.GetHeroController();

        foreach (KeyValuePair<string, object> e in teamLineup)
        {
            heroes.Add(heroCtrl.GetHeroByUID(e.Key));
        }

        // Orders heroes by the value of their lineup type, ascending.
        heroes.Sort(delegate(JsonTree e1, JsonTree e2)
        {
            HERO_LINEUP_TYPE lineup1 = HeroController.GetHeroLineUpType(e1);
            HERO_LINEUP_TYPE lineup2 = HeroController.GetHeroLineUpType(e2);
            return lineup1.CompareTo(lineup2);
        });

        return heroes;
    }

    public int GetTeamCombatPower()
    {
        List<JsonTree> heroes = GetTeamHeros();
        int combatPower = 0;
        foreach (JsonTree hero in heroes)
        {
            // An empty team gives a combat power of 0.
            combatPower += HeroController.GetCombatPower(hero);
        }

        return combatPower;
    }
}
