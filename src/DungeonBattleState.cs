/*
 * A common battle state for dungeon-style fights, where the type picks the level config used for
 * monster levels. A subclass's Start calls this Start, which clears rewards and keeps the drop
 * info, and then calls EnterCombatScene, which stores the level info and spawn group and loads the
 * scene. Loading builds side A from the team, then side B wave by wave, registering each spawned
 * monster in a cage keyed by its uid, and scatters the configured drops over random cages. OnDie
 * marks cages dead, adds their drops to the running rewards and ends the battle when a side is all
 * dead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 副本战斗中的通用状态,主线，据点，洞穴战斗都使用此状态
/// </summary>
public class DungeonBattleState : BattleState
{
    /// <summary>
    /// 怪笼子
    /// </summary>
    protected class MonsterCage
    {
        /// <summary>
        /// 怪ID
        /// </summary>
        public string monsterID;
        /// <summary>
        /// 是否被打死
        /// </summary>
        public bool isDead;

        /// <summary>
        /// 怪在笼中的UID
        /// </summary>
        public string monsterUID;

        // 怪笼子掉的奖励 { money : int , items: [{ id : int , count : int }] }
        public JsonTree drop = new JsonTree();
    }

    private const string MP_SPAWN_POINT = "HeroSpawnPoint";

    /// <summary>
    /// cages中的id 计数
    /// </summary>
    private int nextCageID = 0;    

    /// <summary>
    /// 怪笼子字典
    /// </summary>
    protected Dictionary<string, MonsterCage> m_cages = new Dictionary<string, MonsterCage>();

    /// <summary>
    /// The drop_info tree from Start's parameters; its common_drop_items and boss_drop_items maps
    /// are spread over the cages once all waves exist.
    /// </summary>
    private JsonTree m_dropInfo;

    /// <summary>
    /// 该笼子怪为谁创建的怪
    /// </summary>
    protected JsonTree m_team;

    /// <summary>
    /// 战斗涉及到的怪的等级
    /// </summary>
    public int monsterLevel
    {
        get
        {
            // The level comes from the levels config for mainline and from cave_levels for cave,
            // each keyed by an id in m_levelInfo; any other type gives -1. CreateWave reads it for
            // each monster, so m_levelInfo must already be set.
            if(type == "mainline")
            {
                JsonTree levelProp = ConfigManager.GetConfig("levels", m_levelInfo.GetString("level_id")); // mainline levels
                return levelProp.GetInt("level");
            }
            else if(type == "cave")
            {
                JsonTree levelProp = ConfigManager.GetConfig("cave_levels", m_levelInfo.GetString("cave_level_id")); // cave levels
                return levelProp.GetInt("level");
            }else
            {
                return -1;
            }
        }
    }

    /// <summary>
    /// 关卡信息
    /// </summary>
    protected JsonTree m_levelInfo;

    /// <summary>
    /// 产出的怪所处的小怪点组名
    /// </summary>
    protected string m_monsterSpawnGroupName;

    /// <summary>
    /// 类型 mainline,tower,cave
    /// </summary>
    private string m_type;

    /// <summary>
    /// 战斗奖励
    /// @see:defines.h.rb,common_struct::MapBounty
    /// </summary>
    JsonTree m_rewards = new JsonTree();

    public DungeonBattleState(string name, XSmartBehaviour owner) : base(name, owner)
	{
	}

    public string type
    {
        get
        {
            return m_type;
        }

        // Only subclasses can set the type, as CaveBattleState does with cave.
        protected set
        {
            m_type = value;
        }
    }

    public override void Start(JsonTree ps)
    {
        base.Start(ps);

        // Rewards are reset for each battle, so money and item counts start from zero.
        m_rewards.Clear();
        m_dropInfo = ps.GetSubJsonTree("drop_info");
    }

    /// <summary>
    /// 子状态，继续加载场景，请求服务器战斗信息
    /// 
    /// </summary>
    public void EnterCombatScene(string sceneName, string monsterSpawnGroupName, JsonTree levelInfo )
    {
        // The level info and spawn group are stored before the load request, because
        // InitBPlayerParty and monsterLevel read them.
        m_levelInfo = levelInfo;
        m_monsterSpawnGroupName = monsterSpawnGroupName;

        LoadingMgr.instance.LoadScene(sceneName, this, OnSceneLoadOver);
    }

    public override IEnumerator StartLoad(string name, JsonTree ps)
    {
        m_progress = 0f;
        yield return m_owner.StartCoroutine(InitAPlayerParty());
        yield return m_owner.StartCoroutine(InitBPlayerParty());
    }

    public IEnumerator OnSceneLoadOver(string name, JsonTree ps)
    {
        SceneAllReady();
        yield break;
    }

    /// <summary>
    /// 编队A，创建队长与英雄，摆出编队队形
    /// </summary>
    private IEnumerator InitAPlayerParty()
    {
        m_aPlayer = GlobalManager.main_actor;

        m_aPlayerFormation = m_aPlayer.CheckAddComponent<FormationController>();

        m_aPlayerFormation.ClearHeros();

        // Hero props for m_team are resolved from the player's prop tree and handed to
        // CreateFormationAsync with the A actor; the loop below then iterates the A formation.
        yield return m_owner.StartCoroutine(ObjectBuilder.instance.CreateFormationAsync
        (
            m_aPlayer,
            HeroController.GetTeamHeros(m_aPlayer.GetPropController().__GetJsonTree(), m_team)
        ));
        // A hero's death is judged by OnDie (all heroes dead = fail).
        foreach (GameObject hero in m_aPlayerFormation)
            hero.GetEventController().SetEventListener("die", null, OnDie);
    }

    /// <summary>
    /// 创建编队波
    /// </summary>
    /// <param name="waveIdx">波序号</param>
    /// <param name="bossMonsterCageIDs">boss怪的笼子ID列表</param>
    /// <param name="commonMonsterCageIDs">小怪的笼子ID列表</param>
    /// <returns></returns>
    private IEnumerator CreateWave(int waveIdx, List<string> commonMonsterCageIDs, List<string> bossMonsterCageIDs)
    {
        List<JsonTree> objPropsList = new List<JsonTree>();

        WaveConfig spawnInfo = SpawnMgr.instance.GetSpawnInfo(m_monsterSpawnGroupName, waveIdx);

        List<ID_Count> monsters = spawnInfo.hero_ids;

        //添加卡牌
        foreach (ID_Count summonID in spawnInfo.needHeros)
        {
            // Hero props required by the wave are built first and placed ahead of the monsters.
            // Unknown hero IDs are logged and skipped, and these props get no cage.
            JsonTree prop = ObjectBuilder.instance.CreateHeroProp(summonID.id);

            if (prop == null)
            {
                Debug.LogError("fail to find hero " + summonID.id);
                continue;
            }
            
            objPropsList.Add(prop);
        }

        // The first two entries of the wave's level list go with monsterLevel and the class type
        // into CalcMonsterLevel.
        List<int> level_section_float = spawnInfo.level;

        foreach (var monster in monsters)
        {
            // 获取本波该小怪的产出概率
            int spawnRate = monster.count;

            // count is a number of copies, and each copy gets its own cage. With the counter at 0,
            // a wave with one monster of count 2 and another of count 1 creates cages 0, 1 and 2.
            for (int count = 0; count < spawnRate; ++count)
            {
                string cageID = nextCageID.ToString(); ; // 创建一个笼子

                MonsterCage cage = new MonsterCage();
                cage.monsterID = monster.id;
                cage.isDead = false;

                // 创建一个怪
                JsonTree monsterProp = ObjectBuilder.instance.CreateMonsterProp(
                    monster.id,
                    cageID,
                    DungeonBattleModel.CalcMonsterLevel(
                        monsterLevel,
                        level_section_float[0],
                        level_section_float[1],
                        classType
                        )
                    );

                objPropsList.Add(monsterProp);

                // The cage ID is also handed to CreateMonsterProp, and the lookup after creation
                // relies on it coming back as the monster's uid.
                m_cages.Add(cageID, cage);
                nextCageID++;

                // 创建一个BOSS
                if (monsterProp.GetBool("boss"))
                {
                    200.ToMessage("boss: " + monsterProp.GetString("name"));

                    // The boss flag on the built prop sorts each cage into the boss list or the
                    // common list, and these lists decide where boss and common drops can land.
                    bossMonsterCageIDs.Add(cageID);
                }
                else
                {
                    commonMonsterCageIDs.Add(cageID);
                }
            }
        }

        List<GameObject> waveMonsters = new List<GameObject>();

        List<ReqContext> ctxs = new List<ReqContext>();

        //创建这一波中的卡牌与怪
        foreach (var objProp in objPropsList)
        {
            ctxs.Add(ReqContext.CreateMonsterReqContext(objProp));
        }

        // All props of the wave are created together, and waveMonsters is replaced by the created
        // list before lineup.
        yield return m_owner.StartCoroutine(ObjectBuilder.instance.WaitForCreateObjects(ctxs, AttachBuffsList, (lst) => { waveMonsters = lst; }));

        //摆阵
        int headGrid = spawnInfo.head_grid;
        FormationController.Lineup(
            m_bPlayer,
            headGrid,
            waveMonsters);

        foreach (var monster in waveMonsters)
        {
            PropController pc = monster.GetPropController();
            if (GameObjectEx.IsCorpse(monster))
            {
                Debug.Log("卡牌大小" + monster.CheckAddComponent<EntityController>().m_r);
            }
            //此时怪的ID一定是笼子的ID
            MonsterCage cage = m_cages[pc.GetString("uid")];
            // Storing the uid lets GetCage find the cage when the monster dies.
            cage.monsterUID = pc.GetString("uid");

            if (pc.GetBool("boss"))
            {
                GameObject boss = monster;
                // Bosses send each hp change to the UI as boss_hp_change.
                boss.GetEventController().SetEventListener(
                    "property_change.hp",
                    null,
                    (XEvent e) =>
                    {
                        UIMgr.instance.eventService.FireEvent("boss_hp_change", JsonTree.Create(
                            "boss",
                            boss
                            ));
                    }
                    );
            }

            monster.GetEventController().SetEventListener("die", null, OnDie);
            m_bPlayerFormation.AddHero(monster);
        }
    }

    /// <summary>
    /// 编队B创建
    /// </summary>
    /// <returns></returns>
    private IEnumerator InitBPlayerParty()
    {
        // Side B is an empty actor, deleted on scene load, that only owns the monster formation.
        m_bPlayer = ObjectBuilder.CreateEmptyActor(ACTOR_LIFE.DELETE_ON_LOAD_SCENE, JsonTree.Create());
        m_bPlayerFormation = m_bPlayer.CheckAddComponent<FormationController>();

        string spawnGroupName = this.m_monsterSpawnGroupName;

        //boss怪的ID列表
        List<string> commonMonsterCageIDs = new List<string>();
        List<string> bossMonsterCageIDs = new List<string>();
        // The cages and the counter are reset, so every battle numbers its cages from 0.
        m_cages.Clear();
        nextCageID = 0;

        //逐波创建怪
        int total_wave = SpawnMgr.instance.GetWaveCount(m_monsterSpawnGroupName);
        int p = 0;

        for (int k = 0; k < total_wave; ++k)
        {
            yield return m_owner.StartCoroutine(CreateWave(k, commonMonsterCageIDs, bossMonsterCageIDs));
            ++p;
            // Progress advances through side B's share once per wave; with 5 waves, after the
            // third it is m_perA + m_perB * 3 / 5.
            m_progress = m_perA + m_perB * p / total_wave;
        }

        JsonTree commonDropItems = this.m_dropInfo.GetSubJsonTree("common_drop_items");
        JsonTree bossDropItems = this.m_dropInfo.GetSubJsonTree("boss_drop_items");

        //设置掉落
        if (commonDropItems != null)
        {
            foreach (KeyValuePair<string, object> kvp in commonDropItems)
            {
                // Each drop item goes to one randomly chosen common cage, under items.<item id>,
                // with its id and count. For example, an entry 1001: 3 becomes items.1001 = {id
                // 1001, count 3} in that cage's drop.
                string cageID = commonMonsterCageIDs[GlobalManager.GetRandomRangeInt(0, commonMonsterCageIDs.Count - 1)];
                m_cages[cageID].drop.SetSubJsonTree("items." + kvp.Key, JsonTree.Create(
                    "id", kvp.Key,
                    "count", Convert.ToInt32(kvp.Value)
                    ));
            }
        }

        if (bossDropItems != null)
        {
            foreach (KeyValuePair<string, object> kvp in bossDropItems)
            {
                // Boss drops are placed the same way, but only among boss cages.
                string cageID = bossMonsterCageIDs[GlobalManager.GetRandomRangeInt(0, bossMonsterCageIDs.Count - 1)];
                m_cages[cageID].drop.SetSubJsonTree("items." + kvp.Key, JsonTree.Create(
                    "id", kvp.Key,
                    "count", Convert.ToInt32(kvp.Value)
                    ));
            }
        }        
    }

    public virtual void SceneAllReady()
    {
        LateStart();
    }

    public override void OnDie(XEvent e)
    {
        if (m_battleState == BATTLE_STATE.END)
        {
            return;
        }

        string result = null;
        GameObject go = e.ps.GetObject("gameObject") as GameObject;
        GameObject killer = e.ps.GetObject("killer") as GameObject;

        // A hero's death can only lead to fail, and only once every A unit is dead.
        if (IsAPlayerHero(go))
        {
            if (m_aPlayerFormation.IsAllDead(true))
            {
                result = "fail";
            }
        }
        else //怪死亡了
        {
            PropController pc = go.GetPropController();

            //清除笼子里的怪物
            MonsterCage cage = GetCage(pc.GetString("uid"));
            // When a caged monster dies, its cage is marked dead, its drop is added to the running
            // rewards, and the UI is told which object dropped what. A monster without a cage is
            // reported as an error unless it is a summon.
            if (cage != null)
            {
                cage.isDead = true;
                UpdateCurrentReWards(cage.drop);
                UIMgr.instance.eventService.FireEvent("refresh_reward",
                   JsonTree.Create(
                       "go", go,
                       "drop", cage.drop
                       ));
            }
            else if (!GameObjectEx.IsSummonMonster(go))
            {
                Debug.LogError("unknown monster die, id " + pc.GetString("id"));
            }

            // Success needs every B unit dead, bosses included.
            if (m_bPlayerFormation.IsAllDead(true))
            {
                result = "success";
            }
        }

        if (result != null)
        {
            ChallengeOver(result);
        }
    }

    /// <summary>
    /// 获取一只怪的笼子 by monster uid
    /// </summary>
    /// <returns></returns>
    private MonsterCage GetCage(string monster_uid)
    {
        // Cages are searched by the stored monster uid, not by the dictionary key, so a cage whose
        // monster uid was never stored is never matched.
        foreach (KeyValuePair<string, MonsterCage> kvp in m_cages)
        {
            if (kvp.Value.monsterUID == monster_uid)
            {
                return kvp.Value;
            }
        }
        return null;
    }

    /// <summary>
    /// 更新当前的奖励
    /// </summary>
    /// <param name="drop"></param>
    private void UpdateCurrentReWards(JsonTree drop)
    {
        if (drop != null)
        {
            // Money is summed, but items counts distinct item entries rather than quantities: a
            // drop with two item keys of count 5 each adds 2.
            m_rewards.SetInt("money", m_rewards.GetInt("money") + drop.GetInt("money"));
            if (drop.GetSubJsonTree("items") != null && drop.GetSubJsonTree("items").Count != 0)
            {
                m_rewards.SetInt("items", m_rewards.GetInt("items") + drop.GetSubJsonTree("items").Count);
            }
        }
    }

    /// <summary>
    /// 战斗结束
    /// </summary>
    public virtual void ChallengeOver(string result)
    {
        GameObject winner = null;
        GameObject loser = null;

        // Any result other than success gives the win to side B.
        if (result == "success")
        {
            winner = m_aPlayer;
            loser = m_bPlayer;
        }
        else
        {
            winner = m_bPlayer;
            loser = m_aPlayer;
        }

        OnBattleOver(winner, loser);
    }

    /// <summary>
    /// 战斗结束
    /// </summary>
    /// <param name="winner"></param>
    /// <param name="loser"></param>
    override public void OnBattleOver(GameObject winner, GameObject loser)
    {
        base.OnBattleOver(winner, loser);        

        string result = (winner == m_aPlayer) ? "success" : "fail";

        // The loser's formation enters CombatOver at once. The battle_over event, carrying the
        // result, the level info and the main hero's dead count, fires only after the winner's win
        // animation completes, and only if an over callback is set.
        loser.GetFormationController().GotoState("CombatOver", new JsonTree());
        winner.GetFormationController().PlayWinAnimation(
            (XEvent o) =>
            {
                if (m_onOverCb != null)
                {
                    m_onOverCb(
                        XEvent.Create(
                            "battle_over",
                            "result", result,
                            "level_info", this.m_levelInfo,
                            "dead_count", this.m_aPlayerFormation.GetMainHeroDeadCount()
                            )
                    );
                }
            });        
    }
}
