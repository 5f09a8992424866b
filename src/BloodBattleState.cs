/*
 * Runs a blood battle, in which the main actor's team fights config-driven armies and an optional
 * boss, and each unit's saved state is carried into the fight. Start reads the alert-radius
 * behaviour IDs and the level tree, then asks the loader to load the scene. StartLoad builds side
 * A before side B, because B's units take their level from the A player. Every unit's die event
 * goes to OnDie, which ends the challenge once one side is all dead. While the battle runs, Update
 * moves each army to the wide alert behaviour after its own delay, and the result message records
 * the hp and rage of the survivors.
 */
using System.Collections.Generic;
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// 血战状态
/// @see : review data/config/misc/misc.csv
/// </summary>
public class BloodBattleState : BattleState
{
    /// <summary>
    /// Bookkeeping for one spawned B-side group (an army or the boss), so that Update can widen its
    /// alert behaviour once, at that group's own time.
    /// </summary>
    private class BloodBattleArmy
    { 
        /// <summary>
        /// Set once the switch to the big alert behaviour has run, so the group is never switched
        /// again.
        /// </summary>
        public bool isChangeAI;
        public List<GameObject> monsters;
        /// <summary>
        /// Battle time, compared against useBattleTime, at which the switch happens; it comes from
        /// alert_radius_change_time or boss_alert_radius_change_time.
        /// </summary>
        public int changeAITime;
    }

    /// <summary>
    /// Filled by CreateArmy and CreateBoss during loading and cleared in Start, so groups from an
    /// earlier battle are not carried over.
    /// </summary>
    private List<BloodBattleArmy> m_bPlayerAllArmys = new List<BloodBattleArmy>();

    /// <summary>
    /// 挑战血战时产生的boss
    /// </summary>
    private GameObject m_boss;

    /// <summary>
    /// 关卡(血战)信息
    /// </summary>
    private JsonTree m_levelProp;

    private const string MP_SPAWN_POINT = "HeroSpawnPoint";

    /// <summary>
    /// Behaviour IDs read from the misc config; every spawned unit starts on the small one and is
    /// moved to the big one by CheckAndChangeBPlayerMonsterAlertRadius.
    /// </summary>
    private string smallAlertRadiusAIID;
    private string bigAlertRadiusAIID;

    public BloodBattleState(string name, XSmartBehaviour owner) : base(name, owner)
	{
	}
	
    public override void Start(JsonTree ps)
    {
        base.Start(ps);

        m_isShowBossAppearPrompt = true;

        JsonTree miscConfigProp = ConfigManager.misc;

        smallAlertRadiusAIID = miscConfigProp.GetString("blood_battle_ai_small_alert_radius");
        bigAlertRadiusAIID = miscConfigProp.GetString("blood_battle_ai_big_alert_radius");

        m_bPlayerAllArmys.Clear();

        m_levelProp = ps.GetSubJsonTree("level_prop");
        string sceneName = ps.GetString("scene_name");

        // The state itself is passed as the loader, and OnSceneLoadOver is the callback that
        // finishes start-up.
        LoadingMgr.instance.LoadScene(sceneName, this, OnSceneLoadOver);
    }

    public override IEnumerator StartLoad(string name, JsonTree ps)
    {
        m_progress = 0f;
        // Side A must be built first, because CreateArmy and CreateBoss read the level of
        // m_aPlayer, which InitAParty assigns.
        yield return m_owner.StartCoroutine(InitAParty());
        yield return m_owner.StartCoroutine(InitBParty());
    }

    public IEnumerator OnSceneLoadOver(string name, JsonTree ps)
    {
        SceneAllReady();
        yield break;
    }

    private IEnumerator InitAParty()
    {
        m_aPlayer = GlobalManager.main_actor;

        m_aPlayerFormation = m_aPlayer.CheckAddComponent<FormationController>();
        m_aPlayerFormation.ClearHeros();

        GameObject heroSpawnPoint = SpawnMgr.instance.SpawnProp(MP_SPAWN_POINT);
        Vector3 pt = heroSpawnPoint.transform.position;
        m_aPlayerFormation.transform.position = pt;

        // The formation is anchored on the grid cell of the hero spawn point and starts with an
        // empty hero list; heroes are added by the creation callback below.
        m_aPlayerFormation.InitFormation(GridManager.instance.GetGridID(heroSpawnPoint), new List<GameObject>());

        JsonTree isptbl = m_aPlayer.GetBloodBattleController().team;

        List<ReqContext> ctxs = new List<ReqContext>();
        // Team members are resolved from the player's own prop tree. Each one also needs an entry
        // keyed by its uid in the blood battle team table, whose lv and rk override isp_lv and
        // isp_rk for this battle. Heroes without an entry are logged and left out of the fight.
        List<JsonTree> heroProps = HeroController.GetTeamHeros(m_aPlayer.GetPropController().__GetJsonTree(), isptbl);
        foreach (JsonTree prop in heroProps)
        {
            string UID = prop.GetString("uid");

            JsonTree isptInfo = isptbl.GetSubJsonTree(UID);

            if (isptInfo != null)
            {
                JsonTree propOverrideInfo = new JsonTree();

                propOverrideInfo.SetString("uid", UID);
                propOverrideInfo.SetString("isp_lv", isptInfo.GetString("lv"));
                propOverrideInfo.SetString("isp_rk", isptInfo.GetString("rk"));

                ctxs.Add(ReqContext.CreateHeroReqContext(prop, propOverrideInfo));
            }
            else
            {
                UnityEngine.Debug.LogError("cant find isp info, uid: " + UID);
            }
        }

        // Creation is awaited, and the callback adds the created heroes to the formation in the
        // order returned, which decides the main hero below.
        yield return m_owner.StartCoroutine(ObjectBuilder.instance.WaitForCreateObjects(ctxs, AttachBuffsList, (lst) => { lst.ForEach(m_aPlayerFormation.AddHero); } ));

        List<GameObject> heros = m_aPlayerFormation.GetHeros();
        // The guard keeps an empty team from indexing heros[0]; otherwise the first created hero
        // becomes the main hero.
        if (heros.Count >= 1)
        {
            m_aPlayerFormation.SetMainHero(heros[0]);
        }
        FormationController.Lineup(m_aPlayer, true, heroSpawnPoint, heros);
        // A hero's death is judged by OnDie (all heroes dead = fail).
        foreach (GameObject hero in heros)
            hero.GetEventController().SetEventListener("die", null, OnDie);
    }

    private IEnumerator InitBParty()
    {
        // Side B is an empty actor, deleted on the next scene load, that only owns the monster
        // formation.
        m_bPlayer = ObjectBuilder.CreateEmptyActor(ACTOR_LIFE.DELETE_ON_LOAD_SCENE, JsonTree.Create());
        m_bPlayerFormation = m_bPlayer.CheckAddComponent<FormationController>();

        m_bPlayerFormation.ClearHeros();

        JsonTree armyList = m_levelProp.GetSubJsonTree("match");

        // idx numbers the armies from 1 in the iteration order of the match tree; entries that are
        // not trees are skipped but still advance idx and progress.
        int idx = 1, total = armyList.Count, p = 0;
        foreach (KeyValuePair<string, object> kvp in armyList)
        {
            JsonTree army = kvp.Value as JsonTree;
            if (army != null)
            {
                yield return m_owner.StartCoroutine(CreateArmy(army, idx));                                       
            }

            ++idx;
            ++p;
            // Progress moves through side B's share in equal steps. With 4 entries, after the
            // second it is m_perA + m_perB * 2 / 4. An empty match tree never enters the loop, so
            // total is never used as a divisor when it is zero.
            m_progress = m_perA + m_perB * p / total;
        }

        // A missing or empty boss_id is reported as a config error, and no boss is spawned.
        string bossID = m_levelProp.GetString("boss_id");

        if (!string.IsNullOrEmpty(bossID))
        {
            yield return m_owner.StartCoroutine(CreateBoss());
        }
        else 
        {
            GlobalManager.LogException(new Exception("blood battle config error , can't not find the boss id." + "level id:" + m_levelProp.GetString("id")));
        }
    }

    /// <summary>
    /// The head grid for a wave is the reference cell pushed wave_dist cells along Z. With
    /// reference GX 10, GZ 4 and wave_dist 6, the result is ComposeGridID(10, 10).
    /// </summary>
    public int GetBPlayerHeadGridID(int wave_dist)
    {
        int GX = GridManager.instance.GetRefPosGX();
        int GZ = GridManager.instance.GetRefPosGZ() + wave_dist;
        int headGridID = GridManager.instance.ComposeGridID(GX, GZ);
        return headGridID;
    }

    private IEnumerator CreateArmy(JsonTree army, int idx)
    {
        List<JsonTree> objPropsList = new List<JsonTree>();

        JsonTree prop = null;

        JsonTree player1 = army.GetSubJsonTree("player1");

        JsonTree player1_state = army.GetSubJsonTree("player1_state");
        // A missing player1_state means player1 is alive; if player1 is dead, the whole army is
        // skipped, player2 included.
        if (player1_state != null && player1_state.GetBool("death"))
        {
            yield break;
        }

        // The spawn prop takes the monster id from the army entry, a level equal to the A player's
        // level, and the small alert behaviour.
        prop = new JsonTree();
        prop.SetString("id", player1.GetString("id"));
        prop.SetInt("level", m_aPlayer.CheckAddComponent<PropController>().GetInt("level"));
        prop.SetString("behavior_id", smallAlertRadiusAIID);

        // Saved state keys are copied after the defaults, so any of them (hp, or even level or
        // behavior_id) replaces the value set above.
        if (player1_state != null)
        {
            foreach (KeyValuePair<string, object> kv in player1_state)
            {
                prop.SetObject(kv.Key, kv.Value);
            }
        }

        objPropsList.Add(prop);

        JsonTree player2 = army.GetSubJsonTree("player2");

        JsonTree player2_state = army.GetSubJsonTree("player2_state");
        // player2 is spawned unless its state marks it dead; a missing state counts as alive.
        if (player2_state == null || !player2_state.GetBool("death"))
        {
            prop = new JsonTree();
            prop.SetString("id", player2.GetString("id"));
            prop.SetInt("level", m_aPlayer.CheckAddComponent<PropController>().GetInt("level"));
            prop.SetString("behavior_id", smallAlertRadiusAIID);

            if (player2_state != null)
            {
                foreach (KeyValuePair<string, object> kv in player2_state)
                {
                    prop.SetObject(kv.Key, kv.Value);
                }
            }

            objPropsList.Add(prop);
        }

        List<ReqContext> ctxs = new List<ReqContext>();
        foreach (JsonTree desc in objPropsList)
        {
            ctxs.Add(ReqContext.CreateMonsterReqContext(desc));
        }

        List<GameObject> lst = new List<GameObject>();

        // lst is replaced with the created list. Null entries get no listener and do not join the
        // formation, but the whole list is still passed to Lineup and stored in the army record.
        yield return m_owner.StartCoroutine(ObjectBuilder.instance.WaitForCreateObjects(ctxs, AttachBuffsList, (objs) => { lst = objs; }));

        foreach (GameObject monsterGO in lst)
        {
            if (monsterGO == null)
            {
                continue;
            }

            monsterGO.GetEventController().SetEventListener("die", null, OnDie);

            m_bPlayerFormation.AddHero(monsterGO);
        }

        int waveDist = army.GetInt("dist");
        int headGridID = GetBPlayerHeadGridID(waveDist);
        FormationController.Lineup(m_bPlayer, headGridID, lst);

        BloodBattleArmy bloodBattleArmy = new BloodBattleArmy();
        bloodBattleArmy.monsters = lst;
        // The switch time is read per army entry, so each army can widen its alert behaviour at a
        // different moment.
        bloodBattleArmy.changeAITime = army.GetInt("alert_radius_change_time");
        m_bPlayerAllArmys.Add(bloodBattleArmy);
    }

    private IEnumerator CreateBoss()
    {
        // A boss whose saved state marks it dead is not spawned at all, so m_boss is not assigned
        // here and no boss group is added.
        JsonTree bossState = m_levelProp.GetSubJsonTree("boss_state");
        if (bossState != null && bossState.GetBool("death"))
        {
            yield break;
        }

        JsonTree prop = new JsonTree();
        prop.SetString("id", m_levelProp.GetString("boss_id"));
        // Like the army units, the boss takes the A player's level and the small alert behaviour,
        // and then its saved state keys override these.
        prop.SetInt("level", m_aPlayer.GetPropController().GetInt("level"));
        prop.SetString("behavior_id", smallAlertRadiusAIID);

        if (bossState != null)
        {
            foreach (KeyValuePair<string, object> kv in bossState)
            {
                prop.SetObject(kv.Key, kv.Value);
            }
        }

        // The created boss is read from the wrapper's Value after its coroutine has completed; a
        // null result is logged and ends creation.
        Coroutine<GameObject> waitCreateMonster = m_owner.StartCoroutine<GameObject>(ObjectBuilder.instance.CreateMonsterAsync(m_bPlayer, prop));
        yield return waitCreateMonster.coroutine;

        m_boss = waitCreateMonster.Value;

        if (m_boss == null)
        {
            UnityEngine.Debug.LogError("fail to create xobject" + prop.GetString("id"));
            yield break;
        }

        m_boss.GetEventController().SetEventListener("die", null, OnDie);

        // Every hp change of the boss sends the boss object to the UI event service as
        // boss_hp_change.
        m_boss.GetEventController().SetEventListener(
            "property_change.hp",
            null,
            (XEvent e) =>
            {
                UIMgr.instance.eventService.FireEvent("boss_hp_change", JsonTree.Create(
                    "boss",
                    m_boss
                    ));
            }
            );

        // The boss joins the same B formation as the armies, so all of side B, boss included, must
        // be dead for success.
        m_bPlayerFormation.AddHero(m_boss);

        List<GameObject> army = new List<GameObject>();
        army.Add(m_boss);

        int waveDist = m_levelProp.GetInt("boss_dist");
        int headGridID = GetBPlayerHeadGridID(waveDist);
        FormationController.Lineup(m_bPlayer, headGridID, army);
        BloodBattleArmy bloodBattleArmy = new BloodBattleArmy();
        bloodBattleArmy.monsters = army;
        bloodBattleArmy.changeAITime = m_levelProp.GetInt("boss_alert_radius_change_time");
        m_bPlayerAllArmys.Add(bloodBattleArmy);
    }

    private void SceneAllReady()
    {
        // LateStart is reached only through OnSceneLoadOver, after loading has finished.
        LateStart();
    }

    override public void OnDie(XEvent e)
    {
        // Deaths that arrive once the battle state is END are ignored, so only the first decisive
        // death ends the challenge.
        if (m_battleState == BATTLE_STATE.END)
        {
            return;
        }

        string result = null;
        // Side A is checked first, so if both sides are all dead at once, the result is fail.
        if (m_aPlayerFormation.IsAllDead(true))
        {
            result = "fail";
        }
        else if (m_bPlayerFormation.IsAllDead(true))
        {
            result = "success";
        }

        if (result != null)
        {
            ChallengaOver(result);
        }
    }

    public void ChallengaOver(string result)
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

    public override void OnBattleOver(GameObject winner, GameObject loser)
    {
        base.OnBattleOver(winner, loser);       

        // The loser's formation is sent to CombatOver at once. The blood_battle_over message is
        // built and sent only after the winner's win animation completes, and only if an over
        // callback is set.
        loser.GetFormationController().GotoState("CombatOver", new JsonTree());

        winner.GetFormationController().PlayWinAnimation(
            (XEvent o) =>
            {
                if (m_onOverCb != null)
                {
                    JsonTree msg = GetChallengeResultInfo(winner.gameObject);
                    m_onOverCb(XEvent.Create("blood_battle_over", "msg", msg));
                }
            });
    }

    /// <summary>
    /// 获取挑战血战胜利/失败后所得的状态
    /// </summary>
    private JsonTree GetChallengeResultInfo(GameObject winner)
    {
        JsonTree jt = new JsonTree();

        string result = null;
        // The result follows the winner: a win by side A gives success.
        if (winner == m_aPlayer)
        {
            result = "success";
        }
        else
        {
            result = "fail";
        }

        jt.SetString("result", result);

        jt.SetFloat("use_time", useBattleTimeF);

        //记录boss所剩信息
        jt.SetSubJsonTree("boss_state", GetXObjectState(m_boss));

        //记录主英雄和主英雄的血量      
        JsonTree heroState = new JsonTree();
        // Only living heroes are recorded, keyed by uid, so dead heroes are absent from
        // hero_state.
        List<GameObject> heros = m_aPlayerFormation.GetHeros();
        foreach (GameObject hero in heros)
        {
            if (hero != null && !hero.IsDead())
            {
                PropController pc = hero.GetPropController();
                heroState.SetSubJsonTree(pc.GetString("uid"), GetXObjectState(hero));
            }
        }
        jt.SetSubJsonTree("hero_state", heroState);

        JsonTree armyState = new JsonTree();
        // The B formation includes the boss, so a living boss appears both under boss_state and in
        // army_state under its uid.
        List<GameObject> playerArmy = m_bPlayerFormation.GetHeros();
        foreach (GameObject army in playerArmy)
        {
            if (army != null && !army.IsDead())
            {
                PropController pc = army.GetPropController();
                armyState.SetSubJsonTree(pc.GetString("uid"), GetXObjectState(army));
            }
        }
        jt.SetSubJsonTree("army_state", armyState);
        return jt;
    }

    private JsonTree GetXObjectState(GameObject go)
    {
        // A null or dead object yields an empty tree. Otherwise the tree holds hp and rage with
        // their ratios to the maxima; for example, hp 300 of 1200 gives hp_percent 0.25.
        JsonTree xObjectState = new JsonTree();

        if (go != null && !go.IsDead())
        {
            PropController pc = go.GetPropController();
            int max_hp = go.GetCombatController().GetMaxHP();
            int hp = pc.GetInt("hp");

            int max_rage = go.GetCombatController().GetMaxRage();
            int rage = pc.GetInt("rage");

            xObjectState.SetInt("hp", hp);
            xObjectState.SetInt("rage", rage);
            xObjectState.SetFloat("hp_percent", (float)hp / (float)max_hp);
            xObjectState.SetFloat("rage_percent", (float)rage / (float)max_rage);
        }

        return xObjectState;
    }

    override public void Update()
    {
        base.Update();
        // Alert switching starts only once start-up has completed (isStartOK).
        if (this.isStartOK)
        {
            CheckAndChangeBPlayerMonsterAlertRadius();
        }
    }

    private void CheckAndChangeBPlayerMonsterAlertRadius()
    {
        foreach (BloodBattleArmy oneArmy in m_bPlayerAllArmys)
        {
            // Each group switches once, on the first frame where battle time reaches its
            // changeAITime. Null or dead monsters in it are skipped, but the group is still marked
            // done.
            if (oneArmy.isChangeAI == false
                && useBattleTime >= oneArmy.changeAITime)
            {
                foreach (var monster in oneArmy.monsters)
                {
                    if (monster.IsNullOrDead())
                    {
                        continue;
                    }
                    monster.GetBehaviorController().SetBehaviorID(this.bigAlertRadiusAIID);
                }

                oneArmy.isChangeAI = true;
            }
        }
    }

    public JsonTree GetBPlayerMonsterPropFactor(int wave_idx)
    {
        // Counts the days since the first challenge, using the current time when
        // first_challenge_date is missing.
        DateTime firstChallengeDate = m_levelProp.GetTime("first_challenge_date", DateTime.Now);
        int daySinceFirstChallenge = firstChallengeDate.GetDaysBetween(DateTime.Now);

        // Factors are looked up per wave under army_prop_factor_<wave_idx>; a missing or empty
        // tree yields JsonTree.Empty.
        JsonTree levelPropFactorInfo = m_levelProp.GetSubJsonTree("army_prop_factor_" + wave_idx);
        if (levelPropFactorInfo == null || levelPropFactorInfo.Count == 0)
        {    
            return JsonTree.Empty;
        }

        JsonTree jt = new JsonTree();
        foreach (var kvp in levelPropFactorInfo)
        {
            string propName = kvp.Key;

            List<float> propFactorList = levelPropFactorInfo.GetFloatList(propName);

            // Each property has one factor per day. The day count indexes the list and falls back
            // to 1 past its end: with [1.0, 1.2, 1.5], day 1 gives 1.2 and day 5 gives 1.
            if (daySinceFirstChallenge >= propFactorList.Count)
            {
                jt.SetFloat(propName, 1f);
            }
            else
            {
                jt.SetFloat(propName, propFactorList[daySinceFirstChallenge]);
            }      
        }
        return jt;
    }
}
