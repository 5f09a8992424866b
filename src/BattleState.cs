/*
 * Runs one battle between two sides, an a player and a b player, each driven by a
 * FormationController. Start reads the battle parameters and seeds the shared combat random
 * generator. Update does nothing until LateStart sets m_startOK. From then on each frame it checks
 * the one-time boss prompt, advances the battle clock and ends the battle when time runs out.
 * Corpses are kept in a list so they can be freed to the object pool, and End tears down the scene
 * in a fixed order before calling the base state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public abstract class BattleState : GameState, ILoadLevelCallback
{
    public BattleState(string name, XSmartBehaviour owner):base(name, owner)
    {
    }

    /// <summary>
    /// Start sets IDLE, LateStart sets START, and ForceLeaveBattlefield and OnBattleOver set END;
    /// the clock and the timeout in Update only act while the state is START.
    /// </summary>
    public BATTLE_STATE battleState { get { return m_battleState; } }  // 切面状态
    protected BATTLE_STATE  m_battleState;
    /// <summary>
    /// While this is false, InitShowBossAppearPrompt and CheckShowBossAppearPrompt both return at
    /// once and no boss is recorded.
    /// </summary>
    protected bool m_isShowBossAppearPrompt;

    protected string m_bgm; //战斗bgm
    protected List<GameObject> m_corpseList = new List<GameObject>(); //尸体存放列表

	//--------------------- Boss相关信息 ------------------//
    private GameObject m_boss;									//Boss记录
    private bool m_bossAppearPromptHadShow = false;				//第一次显示boss出现提示后则为true
    /// <summary>
    /// Compared against the absolute difference in grid Z between the boss and the a side's front
    /// hero.
    /// </summary>
    private int m_bossAppearPromptDict;							//Boss出现的提示的YZ轴距离
    /// <summary>
    /// Limits the boss distance check to at most once every 0.3 seconds.
    /// </summary>
    private float m_bossAppearPromptNextCheckTime = 0f;			//下一次检查boss位置的时间
	//--------------------- Boss相关信息 ------------------//

    // 战斗时间
    private int m_maxBattleTime;
    public int maxBattleTime { get { return m_maxBattleTime; } }
    /// <summary>
    /// m_battleTime is the current time minus all frozen time, so useBattleTime counts only
    /// unfrozen play; for example, start 10, now 70 and 15 seconds frozen give m_battleTime 55 and
    /// useBattleTime 45.
    /// </summary>
    private float m_battleStartTime = 0.0f;
    private float m_battleTime;
    private float m_combatFreezeKeepTime; 
    private float m_lastCombatFreezeTime;
    /// <summary>
    /// Convert.ToInt32 on a float rounds to the nearest integer with ties to even rather than
    /// truncating, so 44.5 becomes 44 and 45.5 becomes 46.
    /// </summary>
    public int useBattleTime { get { return System.Convert.ToInt32(m_battleTime - m_battleStartTime); } }
    public float useBattleTimeF { get { return m_battleTime - m_battleStartTime; } }
    /// <summary>
    /// With maxBattleTime 90 and 45 seconds used, this gives 45. With maxBattleTime 0 it goes
    /// negative, which is why Update also requires m_maxBattleTime &gt; 0 before ending on time.
    /// </summary>
    public int remainingBattleTime { get { return maxBattleTime - useBattleTime; } }

    //存放两方玩家gameobject信息
    protected GameObject  m_aPlayer = null;
    protected GameObject  m_bPlayer = null;
    private string m_aPlayerCamp = null;
    private string m_bPlayerCamp = null;
    public string aPlayerCamp{
        get 
        {
            // Cached on first read; Start resets the cache to empty, so each battle reads the
            // "camp" prop of m_aPlayer again, which must then be set.
            if (string.IsNullOrEmpty(m_aPlayerCamp))
                m_aPlayerCamp = m_aPlayer.GetPropController().GetString("camp");
            return m_aPlayerCamp; 
        }
    }
    public string bPlayerCamp
    {
        get
        {
            if (string.IsNullOrEmpty(m_bPlayerCamp))
                m_bPlayerCamp = m_bPlayer.GetPropController().GetString("camp");
            return m_bPlayerCamp;
        }
    }

    // 回合数
    protected int m_combatSeed;

    // a,b两方控制单位
    protected FormationController m_aPlayerFormation = null;
    protected FormationController m_bPlayerFormation = null;
    public FormationController aPlayerFormation { get { return m_aPlayerFormation; } }
    public FormationController bPlayerFormation { get { return m_bPlayerFormation; } }

    protected float m_perA = 0.5f;
    protected float m_perB = 0.5f;
    //是否是自动战斗状态设置相机
    protected List<string> m_cameraCfg = new List<string>();

    // 战斗结束回调
    protected XEventHandler m_onOverCb;

    // 等待创建的对象
    protected WaitForCreateXObjects m_waitObjectCreated;

    // Passed to the monster level rule with the level range of a wave.
    protected System.Type classType { get { return GetType(); } }

    // Starts each created unit (null for a failed one) with the effects its "buffs" prop lists.
    protected void AttachBuffsList(List<GameObject> gos)
    {
        foreach (GameObject go in gos)
        {
            if (go == null) continue;
            // Each id listed in the unit's "buffs" prop is added through an EffectController,
            // which is added to the unit first if it lacks one.
            foreach (string effectID in go.GetPropController().__GetJsonTree().GetStringList("buffs"))
                go.CheckAddComponent<EffectController>().AddEffect(go, JsonTree.Empty, effectID);
        }
    }

    public GameObject GetAPlayer()
    {
        return m_aPlayer;
    }

    public GameObject GetBPlayer()
    {
        return m_bPlayer;
    }

    public List<GameObject> GetCorpseList()
    {
        return m_corpseList;
    }

    public GameObject CreateCorpse(Vector3 pos)
    {
        // Only a non-null corpse is tracked, so that DestroyAllCorpse in End can return it to the
        // pool.
        GameObject corpse = ObjectBuilder.CreateCorpse(pos);

        if (corpse != null)
            m_corpseList.Add(corpse);

        return corpse;
    }

    public void DestroyCorpse(GameObject corpse)
    {
        // A corpse is freed to the pool even when it is not in the list; removal from the list
        // only keeps the list from holding a freed object.
        if (corpse != null)
        {
            if (m_corpseList.Contains(corpse))
                m_corpseList.Remove(corpse);

            ResourceObjectPool.instance.Free(corpse);
        }
    }

    public int combatSeed { get { return m_combatSeed; } }

    // 初始化
    public override void Start(JsonTree ps)
    {
        base.Start(ps);

        // set inited flag
        m_battleState = BATTLE_STATE.IDLE;
        // Clearing this keeps Update idle until LateStart runs.
        m_startOK = false;
        m_aPlayerCamp = string.Empty;
        m_bPlayerCamp = string.Empty;
        m_bossAppearPromptHadShow = false;

        m_aPlayer = ps.GetObject("a_player") as GameObject;
        m_bPlayer = ps.GetObject("b_player") as GameObject;
        m_cameraCfg = ps.GetStringList("camera");
        m_maxBattleTime = ps.GetInt("max_battle_time");
        // A formation is attached only to a player that was passed in. LateStart calls both
        // formations without checking, so it needs both players.
        if (m_aPlayer != null)
        {
            m_aPlayerFormation = m_aPlayer.CheckAddComponent<FormationController>();
        }
        if (m_bPlayer != null)
        {
            m_bPlayerFormation = m_bPlayer.CheckAddComponent<FormationController>();
        }

        m_onOverCb = ps.GetObject("on_over") as XEventHandler;
        m_combatSeed = ps.GetInt("seed");
        // A seed of 0 makes the generator pick a new seed, which is stored. Any other value is
        // passed back to it as a uint, so combatSeed reports the seed actually in use.
        if(m_combatSeed == 0)
        {
            m_combatSeed = (int)GlobalManager.combatRandom.InitSeed();
        }
        else
        {
            GlobalManager.combatRandom.SetSeed((uint)m_combatSeed);
        }
    }

    // 后续游戏开始一些设定
    protected void LateStart()
    {
        //进入战斗时开启电池高性能模式
        BatteryMgr.instance.StartHighPerfMode();

        // Once this is true, Update starts running the clock, the boss prompt and the timeout.
        m_startOK = true;

        m_battleState = BATTLE_STATE.START;

        //设置战斗场景人物的摄像机镜头
        SetBattleCamera();

        m_aPlayerFormation.StartStateSkillObj();
        m_bPlayerFormation.StartStateSkillObj();

        GlobalManager.instance.globalProperties.SetBool("show_grid", true, false);
        // Falls back to the "bgm_battle" misc config entry only when nothing has set m_bgm before
        // LateStart.
        if (string.IsNullOrEmpty(m_bgm))
            m_bgm = ConfigManager.misc.GetString("bgm_battle");
        GlobalManager.instance.PlayBackGroundMusic(m_bgm);

        //是否在缺省情况下还需要提示boss出现
        InitShowBossAppearPrompt();

        // Runs after the camera, formations and music are set up, so the battle clock starts at
        // the point the battle begins.
        InitBattleTime();

        //玩家处于警戒状态
        m_aPlayerFormation.GotoState("Alert", new JsonTree());
        m_bPlayerFormation.GotoState("Alert", new JsonTree());

        GlobalManager.instance.eventService.FireEvent("battle_start", JsonTree.Empty);

        //显示合击条UI
        UIMgr.instance.ShowUI("CombatUI", state_ps);
    }

    /// <summary>
    /// With one configured camera it is used only as the "to" view. With two, the first is "from"
    /// and the second is "to", and any further entries are ignored. With none, the "arena",
    /// "combat_test" and "auto_combat" states use "arena_side" alone and every other state uses
    /// "back" then "side".
    /// </summary>
    private void SetBattleCamera()
    {
        JsonTree first = null;
        JsonTree second = null;
        if (m_cameraCfg.Count > 0)
        {
            if (m_cameraCfg.Count < 2)
            {
                second = ConfigManager.GetConfig("scene_camera", m_cameraCfg[0]);
            }
            else
            {
                first = ConfigManager.GetConfig("scene_camera", m_cameraCfg[0]);
                second = ConfigManager.GetConfig("scene_camera", m_cameraCfg[1]);
            }
        }
        else
        {
            if (name == "arena" || name == "combat_test" || name == "auto_combat")
            {
                second = ConfigManager.GetConfig("scene_camera", "arena_side");
            }
            else
            {
                first = ConfigManager.GetConfig("scene_camera", "back");
                second = ConfigManager.GetConfig("scene_camera", "side");
            }
        }
        CameraController cc = Camera.main.gameObject.CheckAddComponent<CameraController>();
        cc.GotoState("FormationFollow", JsonTree.Create("from", first, "to", second));
    }

    private void InitBattleTime()
    {
        m_battleStartTime = GetTime();
        m_battleTime = m_battleStartTime;
        m_combatFreezeKeepTime = 0;
        m_lastCombatFreezeTime = 0;

        EventController ec = GlobalManager.instance.eventService;
        // A freeze from 30 s to 34 s adds 4 to m_combatFreezeKeepTime, which UpdateBattleTime
        // subtracts from the current time.
        ec.SetEventListener("freeze_combat_state_start", null, (e) => { m_lastCombatFreezeTime = GetTime(); });
        ec.SetEventListener("freeze_combat_state_end", null, (e) => { m_combatFreezeKeepTime += GetTime() - m_lastCombatFreezeTime; });
    }

    private void InitShowBossAppearPrompt()
    {
        if (!m_isShowBossAppearPrompt)
            return;

        m_bossAppearPromptDict = ConfigManager.misc.GetInt("boss_appear_prompt_dict");

        // Records the first b side unit whose "monster_type" prop is "boss"; if there is none,
        // m_boss stays null and the check never shows the prompt.
        foreach (GameObject obj in m_bPlayerFormation)
        {
            if (obj.GetPropController().GetString("monster_type") == "boss")
            {
                m_boss = obj;
                break;
            }
        }
    }

    private void CheckShowBossAppearPrompt()
    {
        if (!m_isShowBossAppearPrompt)
            return;

        if (m_bossAppearPromptHadShow || m_boss == null)
            return;

        if (m_bossAppearPromptNextCheckTime > GetTime())
            return;

        // The time is pushed forward before the distance test, so a failed test is not retried
        // until 0.3 seconds later.
        m_bossAppearPromptNextCheckTime = GetTime() + 0.3f; //因为只是有条件显示一次，则不需要频繁检查

        GameObject frontHero = m_aPlayer.GetFormationController().GetFrontHero();
        if (frontHero != null)
        {
            int grid_x, bossGridZ;
            GridManager.instance.GetGridXZ(m_boss.GetPosition(), out grid_x, out bossGridZ);

            int heroGridZ;
            GridManager.instance.GetGridXZ(frontHero.GetPosition(), out grid_x, out heroGridZ);

            // For example, with the limit 5, a boss at grid Z 20 and the front hero at Z 16 give a
            // difference of 4, so the prompt is shown once and never checked again.
            if (Mathf.Abs(bossGridZ - heroGridZ) <= m_bossAppearPromptDict)
            {
                m_bossAppearPromptHadShow = true;
                UIMgr.instance.ShowUI("BossAppearPromptUI");
            }
        }
    }

    private void DestroyAllCorpse()
    {
        foreach (GameObject corpse in m_corpseList)
        {
            // Unity's bool test also treats destroyed objects as null, so those are logged instead
            // of freed.
            if(corpse)
                ResourceObjectPool.instance.Free(corpse);
            else
                Debug.LogError("corpse is null");
        }
        m_corpseList.Clear();
    }

    /// <summary>
    /// Attack controllers are disabled first so nothing attacks while corpses, XObject-tagged
    /// objects and both formations are destroyed. After that the music, grid, screen dimming and
    /// camera are reset, and the scene root goes last before base.End.
    /// </summary>
    public override void End()
    {
        AttackController[] att = GlobalManager.sceneRoot.GetComponents<AttackController>();
        foreach (AttackController sc in att)
            sc.enabled = false;
        
        DestroyAllCorpse();

        GameObject[] xobj =  GameObject.FindGameObjectsWithTag("XObject");
        foreach (GameObject go in xobj)
            ObjectBuilder.instance.DestroyXObject(go);

        Object.DestroyImmediate(m_aPlayerFormation);
        Object.DestroyImmediate(m_bPlayerFormation);

        //战斗场景背景音乐停止播放
        GlobalManager.instance.StopBackGroundMusic();
        GlobalManager.instance.globalProperties.SetBool("show_grid", false, false);
        //离开战斗场景关闭画面除灰
        ScreenEffectManager.instance.ShowScreenDimmed(false);
        //战场结束返回最初摄像机镜头，并清除场景节点
        CameraController cc = Camera.main.gameObject.CheckAddComponent<CameraController>();
        cc.GotoState("Idle");
        m_boss = null;

        if(GlobalManager.sceneRoot)
            Object.DestroyImmediate(GlobalManager.sceneRoot);

        // do base end
        base.End();
    }

    public bool IsAPlayerHero(GameObject go)
    {
        return m_aPlayer.GetFormationController().IsMyHero(go);
    }

    public bool IsBPlayerHero(GameObject go)
    {
        return m_bPlayer.GetFormationController().IsMyHero(go);
    }

    public List<GameObject> GetEnemyHeroList(GameObject go)
    {
        // Camp is compared against the a player's "camp" prop, so any object outside that camp,
        // including a neutral one, gets the a side's heroes as enemies.
        if (go.GetPropController().GetString("camp") == m_aPlayer.GetPropController().GetString("camp"))
        {
            return m_bPlayer.GetFormationController().GetHeros();
        }
        else
            return m_aPlayer.GetFormationController().GetHeros();
    }

    public GameObject GetMasterPlayer(GameObject go)
    {
        // Anything that is not an a side hero is credited to the b player.
        if (IsAPlayerHero(go))
            return m_aPlayer;

        return m_bPlayer;
    }

    public virtual void ForceLeaveBattlefield()
    {
        m_battleState = BATTLE_STATE.END;
    }

    public virtual void OnBattleOver(GameObject winner, GameObject loser)
    {
        m_battleState = BATTLE_STATE.END;
        UIMgr.instance.eventService.FireEvent("battle_over", JsonTree.Empty);
    }

    public override void Pause()
    {
        if (this.IsPause())
            return;

        base.Pause();

        GlobalManager.instance.eventService.FireEvent("battle_pause",JsonTree.Empty);
    }

    public override void Resume()
    {        
        if (!this.IsPause())
            return;

        base.Resume();
        GlobalManager.instance.eventService.FireEvent("battle_resume",JsonTree.Empty);
    }

    public GameObject GetHero(string heroID, string camp)
    {
        GameObject targetHero = null;

        // Looks up heroes through GlobalManager's current battle state rather than this instance;
        // "1" selects the a side formation and any other value the b side.
        if (camp == "1") //我的
        {
            targetHero = GlobalManager.instance.currentBattleState.aPlayerFormation.GetHero(heroID);
        }
        else //其他的
        {
            targetHero = GlobalManager.instance.currentBattleState.bPlayerFormation.GetHero(heroID);
        }
        return targetHero;
    }
    public override void OnNetworkError(JsonTree cfg, EventDelegate.Callback handleOverCb)
    {
        base.OnNetworkError(cfg, handleOverCb);
    }

    public override void ReturnToLastUI()
    {
        CityMgr.instance.EnterCity();
    }

    public GameObject FindEnemy(GameObject me, float view_dist, out float dist)
    {
       int cz; //距离
       GameObject result = FindClosestEnemy(me, view_dist, out cz);
       // Converts the whole-grid Z distance from FindClosestEnemy to a float.
       dist = cz;
       return result;
    }

    /// <summary>
    /// 寻找指定范围内最近的玩家
    /// </summary>
    /// <param name="me">自己</param>
    /// <param name="view_dist">格子的距离</param>
    /// <param name="dz">返回与玩家Z轴上的格子个数</param>
    /// <returns></returns>
    private GameObject FindClosestEnemy(GameObject me, float view_dist, out int dz)
    {
        // Picks the trackable enemy with the smallest grid Z distance no greater than view_dist,
        // and breaks ties by the smaller X distance. For example, from Z 10, X 2 with view_dist 4,
        // an enemy at Z 13, X 5 is chosen first, and then one at Z 13, X 3 replaces it because its
        // X distance is 1 instead of 3.
        List<GameObject> heros = GetEnemyHeroList(me);
        GameObject result = null;

        GridManager km = GridManager.instance;

        dz = 0;
        int my_grid_x, my_grid_z;
        km.GetGridXZ(me, out my_grid_x, out my_grid_z);
        int near_z = int.MaxValue, near_x = int.MaxValue;

        for (int i = 0; i < heros.Count; i++ )
        {
            GameObject go = heros[i];

            // Null slots and enemies that are not trackable are never chosen.
            if (go == null || go.IsTrackable() == false)
                continue;

            int target_grid_x, target_grid_z;
            km.GetGridXZ(go, out target_grid_x, out target_grid_z);
            dz = Mathf.Abs(target_grid_z - my_grid_z);

            if (dz < near_z && dz <= view_dist)
            {
                near_z = dz;
                int dx = Mathf.Abs(target_grid_x - my_grid_x);
                near_x = dx;
                result = go;
                continue;
            }

            if(dz == near_z)
            {
                int dx = Mathf.Abs(target_grid_x - my_grid_x);
                if (dx < near_x)
                {
                    near_x = dx;
                    result = go;
                }
            }
        }

        // The loop overwrites dz for every enemy, so it is set back to the chosen enemy's distance
        // here.
        if (result != null)
            dz = near_z;

        return result;
    }

    /// <summary>
    /// 默认为目标的距离范围
    /// </summary>
    /// <param name="me"></param>
    /// <returns></returns>
    public GameObject FindEnemy(GameObject me, float view_dist)
    {
        float no_use;

        // Same search with the distance discarded.
        return FindEnemy(me, view_dist, out no_use);
    }

    // 观察所属区域
    public override void OnDrawGizmos()
    {
    }

    private void UpdateBattleTime()
    {
        // m_battleTime stops advancing during a freeze and in any state other than START, so after
        // END it keeps its last value.
        if (!m_startOK)
            return;

        if (CombatFreezeController.instance.IsCombatFreezeState())
            return;

        if (battleState != BATTLE_STATE.START)
            return;

        m_battleTime = GetTime() - m_combatFreezeKeepTime;
    }

    // 帧循环
    public override void Update()
    {
        if (!m_startOK)
            return;

        base.Update();

        CheckShowBossAppearPrompt();

        UpdateBattleTime();

        if(m_maxBattleTime > 0
           && m_battleState == BATTLE_STATE.START 
           && remainingBattleTime <= 0)
        {
            // On timeout the b player is passed as the winner and the a player as the loser.
            OnBattleOver(m_bPlayer, m_aPlayer);
        }
    }

    public virtual void OnDie(XEvent e)
    {
    }

    // 战斗加载
    protected float m_progress = 0.0f;
    public virtual IEnumerator StartLoad(string name, JsonTree ps)
    {
        // By default nothing is loaded and GetLoadProgress reports m_progress as it stands.
        yield break;
    }
    // 加载进度
    public virtual float GetLoadProgress()
    {
        return m_progress;
    }

    //战斗NPC战.判断是否是使用技能
    public bool IsTeamAutoUseActiveSkill()
    {
        // Reads the auto-skill flag from the main combat actor's formation, not from m_aPlayer.
        return GlobalManager.main_combat_actor.GetFormationController().IsTeamAutoUseActiveSkill();
    }
    
    public virtual bool SwitchTeamAutoUseActiveSkill()
    {
		// Flips the current flag and returns whatever SetTeamAutoUseActiveSkill returns.
		return GlobalManager.main_combat_actor.GetFormationController().SetTeamAutoUseActiveSkill(!IsTeamAutoUseActiveSkill());
    }
}
