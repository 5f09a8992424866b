/*
 * Runs one actor's combat state: it builds skill objects from the actor's "skill" property
 * subtree, works out combined combat properties from base, percent and flat bonus trees, keeps hp
 * and rage within their maxima, and picks skills for automatic play. OnStart gets the sibling
 * controllers, registers the skill factories, builds the combat properties, creates the skills,
 * applies soul-equip states and refills hp and rage, in that order. It then waits for
 * "battle_start" before SmartUpdate begins ticking every skill object and the timed recovery. The
 * static DoDamage and DoHeal methods play a hit's or heal's effects and then pass the work to the
 * damage or heal object.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;


/// <summary>
/// 战斗控制器
/// 英雄技能以JsonTree的数据形式存储在属性控制器PropController中，路径为skill.skill_id where skill_id为技能的id
/// 技能数据包含两部分，一部分是原始数据，存储在配置表中，一部分是控制数据，运行时的部分。 
/// </summary>
public class CombatController : XObjectBehaviour
{
    //相关属性操作者
    private JsonTree m_skills;

    //自动释放技能顺序索引
    private int m_skillIDListIndex;
    private PropController m_propCtrl;
    //综合战斗属性
    private JsonTree m_cp;
    //相关控制者
    private MoveController m_movCtrl;
    private BehaviorController m_behaviorCtrl;
    private EventController m_eventCtrl;
    //技能控制列表
    private Dictionary<string, SkillObject> m_skillObjects = new Dictionary<string, SkillObject>();
    //当前激活的技能ID列表
    private List<string> m_usableSkillIDList = new List<string>();
    /// <summary>
    /// The subset of usable ids whose config sets is_bvr_skill, kept in the same order;
    /// SelectBvrSkill only walks this list.
    /// </summary>
    private List<string> m_bvrSkillIDList = new List<string>();
    /// <summary>
    /// A deadline in GetTime units. It is set one interval ahead at battle start and after each
    /// recovery.
    /// </summary>
    private float m_nextAutoRecoverTime;
    private float m_autoRecoverInterval;

    /// <summary>
    /// Kept free of duplicates because ForbidSkill skips attributes already present.
    /// </summary>
    private List<SKILL_ATTRIBUTE> m_forbidSkillAttr = new List<SKILL_ATTRIBUTE>();

    /// <summary>
    /// Reused by __DamageHP to build flow-text ids, so each hit does not need a new builder.
    /// </summary>
    private StringBuilder m_sb = new StringBuilder();

    private string m_camp;
    public string camp
    {
        get { return m_camp; }
    }

    public CombatController() { }

    /// <summary>
    /// Picks a factory by the skill's "skill_condition_type", which defaults to "action" when
    /// absent. An unknown type logs an error and returns null. The factory receives this instance,
    /// not the ctrl argument.
    /// </summary>
    private SkillObject CreateSkillObj(CombatController ctrl, string skillID)
    {
        SkillObject ret = null;
        JsonTree skillProp = GetSkillProp(skillID);
        string sct = skillProp.GetString("skill_condition_type", "action");

        if (s_createFuncs.ContainsKey(sct))
        {
            CreateSkillObjMethond func = s_createFuncs[sct];
            ret = func(this, skillID);
        }
        else
        {
            Debug.LogError("unknown condition type, skill id :" + skillID);
        }

        return ret;
    }

    private delegate SkillObject CreateSkillObjMethond(CombatController ctrl, string skillID);
    /// <summary>
    /// Static, so every CombatController shares one table. Each instance's OnStart writes the same
    /// five keys again, replacing them with equivalent lambdas.
    /// </summary>
    private static Dictionary<string, CreateSkillObjMethond> s_createFuncs = new Dictionary<string, CreateSkillObjMethond>();
    /// <summary>
    /// Must run before InitSkillObjects, because CreateSkillObj looks up its factory in
    /// s_createFuncs.
    /// </summary>
    private void InitCreateSkillObjectMethod()
    {
        s_createFuncs["action"] = (ctrl, skillID) =>
        {
            return new ActionSkillObject(ctrl, skillID);
        };

        s_createFuncs["hp_condition_action"] = (ctrl, skillID) =>
        {
            return new HpConditionActionSkillObject(ctrl, skillID);
        };

        s_createFuncs["state"] = (ctrl, skillID) =>
        {
            return new StateSkillObject(ctrl, skillID);
        };

        s_createFuncs["hp_condition_state"] = (ctrl, skillID) =>
        {
            return new HpConditionStateSkillObject(ctrl, skillID);
        };

        s_createFuncs["take_soul_condition_action"] = (ctrl, skillID) =>
        {
            return new TakeSoulSkillObject(ctrl, skillID);
        };
    }

    //--------------START 对象方法----------------//
    protected override void OnStart()
    {
        base.OnStart();
        m_propCtrl = gameObject.GetPropController();
        m_movCtrl = gameObject.GetMoveController();
        m_behaviorCtrl = gameObject.GetBehaviorController();
        m_camp = m_propCtrl.GetString("camp");
        m_eventCtrl = gameObject.GetEventController();
        m_autoRecoverInterval =  ConfigManager.formula.GetFloat("hp_rage_recover_second");

        // InitCombatProps must come before RestoreHpAndRage, because RestoreHP reads max_hp from
        // m_cp, which would be empty without it.
        InitCreateSkillObjectMethod();
        InitCombatProps();
        InitSkillObjects();
        InitSoulEquipSpecialState();
        RestoreHpAndRage();
        // On each freeze change the controller itself is paused or resumed by the owner's check.
        // Each skill object is then paused or resumed by its own check, so a skill can be frozen
        // while its owner runs, or the other way round.
        CombatFreezeController.instance.SetListener(this, (e) =>
        {
            if (CombatFreezeController.IsShouldBeFreeze(gameObject, null))
            {
                Pause();
            }
            else
            {
                Resume();
            }

            foreach (var kv in m_skillObjects)
            {
                if (kv.Value.IsShouldBeFreeze())
                {
                    kv.Value.Pause();
                }
                else
                {
                    kv.Value.Resume();
                }
            }
        });

        // Updates do not start until battle start. The first AutoRecover comes one full interval
        // after that.
        GlobalManager.instance.eventService.SetEventListener("battle_start", this, (e) =>
        {
            this.m_nextAutoRecoverTime = GetTime() + m_autoRecoverInterval;
            base.StartSmartUpdate();
        });
    }

    /// <summary>
    /// Sets hp to max and rage to 0 without firing events. Afterwards, any change event for
    /// max_rage or max_hp in e_cp or e_cp_p refills hp, silently, to the new maximum.
    /// </summary>
    private void RestoreHpAndRage()
    {
        RestoreHP(false);
        ResetRage(false);
        
        m_eventCtrl.SetEventListener("e_cp.max_rage", this, (e) =>
        {
            RestoreHP(false);
        });

        m_eventCtrl.SetEventListener("e_cp_p.max_rage", this, (e) =>
        {
            RestoreHP(false);
        });

        m_eventCtrl.SetEventListener("e_cp.max_hp", this, (e) =>
        {
            RestoreHP(false);
        });

        m_eventCtrl.SetEventListener("e_cp_p.max_hp", this, (e) =>
        {
            RestoreHP(false);
        });
    }

    /// <summary>
    /// 初始化角色属性
    /// </summary>
    private void InitCombatProps()
    {
        // Creates empty e_cp and e_cp_p trees so later lookups find them. Any change to n_cp, or
        // any e_cp or e_cp_p event, recomputes m_cp, and the closing call fills it once now.
        m_cp = new JsonTree();
        m_propCtrl.SetSubJsonTree("cp", m_cp, false);
        m_propCtrl.SetSubJsonTree("e_cp", new JsonTree(), false);
        m_propCtrl.SetSubJsonTree("e_cp_p", new JsonTree(), false);
        m_propCtrl.SetPropertyChangeEventListener("n_cp", this, new CsCallbackFunc(UpdateCombatProps));
        m_eventCtrl.SetEventListener("e_cp", this, new CsCallbackFunc(UpdateCombatProps));
        m_eventCtrl.SetEventListener("e_cp_p", this, new CsCallbackFunc(UpdateCombatProps));
        UpdateCombatProps(XEvent.Empty);
    }

    /// <summary>
    /// 初始化技能
    /// </summary>
    private void InitSkillObjects()
    {
        m_skillObjects.Clear();
        m_skillIDListIndex = 0;
        m_bvrSkillIDList.Clear();
        m_usableSkillIDList.Clear();
        // Entries whose "usable" is false are skipped; "usable" counts as true when absent.
        // GetSkillProp runs first, so the flag can also come from the attached config row.
        m_skills = m_propCtrl.GetSubJsonTree("skill");
        foreach (var kv in m_skills)
        {
            string skillID = kv.Key;

            JsonTree skillProp = GetSkillProp(skillID);
            if (!skillProp.GetBool("usable", true))
            {
                continue;
            }

            m_skillObjects[skillID] = CreateSkillObj(this, skillID);

            // 检验配置表数据
            CheckSkillConfig(m_skillObjects[skillID].skillProp);

            //记录默认激活的技能
            m_usableSkillIDList.Add(skillID);

            if (m_skillObjects[skillID].skillProp.GetBool("is_bvr_skill"))
            {
                m_bvrSkillIDList.Add(skillID);
            }
        }
    }

    /// <summary>
    /// An existing skill is returned unchanged and the level argument is ignored. Otherwise a new
    /// runtime entry {id, usable: true, level} is written into m_skills, and then the same steps as
    /// InitSkillObjects add it to the object, usable and bvr collections.
    /// </summary>
    public SkillObject CheckAddSkill(string skillID, int level)
    {
        SkillObject skillObj = GetSkillObject(skillID);
        if (skillObj != null)
        {
            return skillObj;
        }

        JsonTree skillProp = JsonTree.Create("id", skillID, "usable", true, "level", level);
        m_skills.SetSubJsonTree(skillID, skillProp);


        m_skillObjects[skillID] = CreateSkillObj(this, skillID);

        // 检验配置表数据
        CheckSkillConfig(m_skillObjects[skillID].skillProp);

        //记录默认激活的技能
        m_usableSkillIDList.Add(skillID);

        if (m_skillObjects[skillID].skillProp.GetBool("is_bvr_skill"))
        {
            m_bvrSkillIDList.Add(skillID);
        }

        skillObj = GetSkillObject(skillID);
        return skillObj;
    }  
    
    /// <summary>
    /// For each special-state id that SoulEquipController returns, builds a permanent level-1
    /// effect with this actor as both sender and master. The effect sets must_be_hit and
    /// not_flow_tip, and it is added to the actor's own effect controller.
    /// </summary>
    private void InitSoulEquipSpecialState()
    {
        List<string> specialState = SoulEquipController.GetSoulEquipSpecialStateIDs(GameObjectComponentEx.GetPropController(gameObject).__GetJsonTree());
        foreach (var r in specialState)
        {
            XEffect effect = EffectBuilder.CreateEffect(JsonTree.Create("effect_id", r, "attacker_id", m_propCtrl.GetString("id"), "attacker_uid", m_propCtrl.GetString("uid"), "sender", gameObject, "master", gameObject, "level", 1, "not_flow_tip", true, "forever", true, "must_be_hit", true));

            GameObjectComponentEx.GetEffectController(gameObject).AddEffect(effect);

        }
    }

    /// <summary>
    /// Starts every skill object that is a StateSkillObject, passing Vector3.zero as its position.
    /// </summary>
    public void StartStateSkill()
    {
        foreach (KeyValuePair<string, SkillObject> pair in m_skillObjects)
        {
            if (pair.Value is StateSkillObject)
            {
                pair.Value.Start(Vector3.zero);
            }
        }
    }

    /// <summary>
    /// Cached on first read by comparing m_camp with the main combat actor's camp. Later camp
    /// changes on either side are not picked up.
    /// </summary>
    private bool? m_isMainActorCamp;
    public bool isMainPlayer
    {
        get
        {
            if (m_isMainActorCamp != null)
                return m_isMainActorCamp.Value;

            m_isMainActorCamp = m_camp == GameObjectComponentEx.GetPropController(GlobalManager.main_combat_actor).GetString("camp");
            return m_isMainActorCamp.Value;
        }
    }

    /// <summary>
    /// Ticks every skill object on each update, then runs AutoRecover once the deadline passes. The
    /// next deadline is counted from the current time, so a long gap yields one recovery, not
    /// several.
    /// </summary>
    protected override void SmartUpdate()
    {
        foreach (var kv in m_skillObjects)
        {
            kv.Value.Update();
        }

        if (GetTime() > m_nextAutoRecoverTime)
        {
            m_nextAutoRecoverTime = GetTime() + m_autoRecoverInterval;
            this.AutoRecover();
        }
    }

    /// <summary>
    /// For ACTIVE_SKILL skills, rage is first filled to max with an event before the normal
    /// UseSkill path runs.
    /// </summary>
    public SkillObject ForceUseSkill(string skillID)
    {
        SkillObject skillObj = GetSkillObject(skillID);
        if (skillObj.skillProp.GetEnum<SKILL_TYPE>("skill_type") == SKILL_TYPE.ACTIVE_SKILL)
        {
            FillRage(true);
        }
        return UseSkill(skillID);
    }

    /// <summary>
    /// Forces the behavior controller to refresh its enemy, then aims at its refTarget. If there is
    /// no target, the result is null.
    /// </summary>
    public SkillObject UseSkill(string skillID)
    {
        BehaviorController behaviorCtrl = GameObjectComponentEx.GetBehaviorController(gameObject);
        behaviorCtrl.RefreshEnemy(true);
        GameObject refTarget = behaviorCtrl.refTarget;
        return UseSkill(refTarget, skillID);
    }

    public SkillObject UseSkill(GameObject refTarget, string skillID)
    {
        if (refTarget == null)
        {
            return null;
        }

        SkillObject skillObj = null;
        // An unknown id gets a plain SkillObject, which is stored so later calls reuse it.
        if (!m_skillObjects.TryGetValue(skillID, out skillObj))
        {
            SkillObject newSkillObject = new SkillObject(this, skillID);
            m_skillObjects[skillID] = newSkillObject;
            skillObj = newSkillObject;
        }

        // The skill object is returned only when Start accepts the target's position; otherwise
        // the result is null.
        if (skillObj.Start(refTarget.GetPosition()))
        {
            return skillObj;
        }

        return null;
    }

    /// <summary>
    /// An actor is never its own enemy. Any other object whose camp string differs counts as an
    /// enemy.
    /// </summary>
    public bool IsEnemy(GameObject target)
    {
        if (gameObject == target)
            return false;

        string camp = GameObjectComponentEx.GetPropController(target).GetString("camp");
        return m_camp != camp;
    }

    /// <summary>
    /// 是否为被动技
    /// </summary>
    /// <returns></returns>
    public bool IsBvrSkill(JsonTree skillProp)
    {
        return skillProp.GetBool("is_bvr_skill", false);
    }

    public string SelectBvrSkill(float distance)
    {
        JsonTree temporary;
        return SelectBvrSkill(distance, out temporary);
    }

    /// <summary>
    /// Returns null at once when auto skill use is off. Otherwise the first bvr skill in list order
    /// that is usable, allowed for its type and inside its distance range wins. If nothing matches,
    /// skillProp still holds the last skill examined.
    /// </summary>
    public string SelectBvrSkill(float distance, out JsonTree skillProp)
    {
        string skillID = null;
        skillProp = null;
        bool isAutoUseSkill = m_behaviorCtrl.isAutoUseSkill;
        bool isAutoUseAutoSkill = m_behaviorCtrl.isAutoUseAutoSkill;
        if (!isAutoUseSkill)
        {
            return skillID;
        }

        //只释放被动技
        foreach (var id in m_bvrSkillIDList)
        {
            skillProp = GetSkillProp(id);
            if (!IsBvrSkill(skillProp))
            {
                continue;
            }

            if (!IsCanUseSkill(id))
            {
                continue;
            }

            // This test reads "skill_type", as SelectSkill does.
            if (!isAutoUseAutoSkill && skillProp.GetEnum<SKILL_TYPE>("skill_type") == SKILL_TYPE.AUTO_SKILL)
            {
                continue;
            }

            // A two-element range is inclusive at both ends: [2,6] accepts 6 but rejects 6.5. Any
            // other length only uses its first element as a lower bound, so [3] accepts a distance
            // of 5.
            List<int> range = skillProp.GetIntList("bvr_skill_distance");

            if (range.Count == 2)
            {
                if (distance >= range[0] && distance <= range[1])
                {
                    skillID = id;
                    break;
                }
            }
            else
            {
                if (distance >= range[0])
                {
                    skillID = id;
                    break;
                }
            }

        }
        return skillID;
    }

    /// <summary>
    /// Returns the position in the usable list, or -1 when the id is not there.
    /// </summary>
    public int GetSkillIndex(string skillID)
    {
        return m_usableSkillIDList.IndexOf(skillID);
    }

    /// <summary>
    /// Returns null when auto use is off. The loop runs once per usable skill, but each pass reads
    /// from the rotating cursor, so with 3 skills and the cursor at 2 it tries positions 2, 0 and
    /// 1. State, bvr and active skills are always passed over. Auto skills also need the auto-skill
    /// flag, and both auto and general skills must pass IsCanUseSkill. The cursor stops just after
    /// the chosen skill, so the next call starts with the following one.
    /// </summary>
    public string SelectSkill(GameObject target, out JsonTree skillProp)
    {
        string skillID = null;
        skillProp = null;
        bool isAutoUseSkill = m_behaviorCtrl.isAutoUseSkill;
        bool isAutoUseAutoSkill = m_behaviorCtrl.isAutoUseAutoSkill;

        if (!isAutoUseSkill)
        {
            return skillID;
        }

        foreach (var id in m_usableSkillIDList)
        {
            if (m_skillIDListIndex >= m_usableSkillIDList.Count)
            {
                m_skillIDListIndex = 0;
            }
            string id2 = m_usableSkillIDList[m_skillIDListIndex];
            ++m_skillIDListIndex;

            skillProp = GetSkillProp(id2);

            SKILL_TYPE type = skillProp.GetEnum<SKILL_TYPE>("skill_type");
            if (type == SKILL_TYPE.STATE_SKILL)
            {
                continue;
            }
            else if (IsBvrSkill(skillProp))
            {
                continue;
            }
            else if (type == SKILL_TYPE.ACTIVE_SKILL)
            {
                continue;
            }
            else if (type == SKILL_TYPE.AUTO_SKILL)
            {
                if (!isAutoUseAutoSkill || !IsCanUseSkill(id2))
                {
                    continue;
                }
            }
            else if(type == SKILL_TYPE.GENERAL_SKILL)
            {
                if (!IsCanUseSkill(id2))
                {
                    continue;
                }
            }
            else
            {
                // A skill_type outside the handled values is logged and skipped, so one bad config
                // row does not stop the search.
                GlobalManager.LogException(new Exception("skill not config the skill attr. skillID:" + id2));                
                continue;
            }
            skillID = id2;
            break;
        }

        return skillID;
    }


    /// <summary>
    /// An id with no skill object is logged and reported as unusable instead of throwing.
    /// </summary>
    public bool IsCanUseSkill(string skillID)
    {
        SkillObject skillObj = GetSkillObject(skillID);
        if (skillObj == null)
        {
            GlobalManager.LogException(new Exception("skill not active, but try to use it.skill id:"+skillID));
            return false;
        }
        return skillObj.IsCanUse();
    }

    /// <summary>
    /// Returns the runtime entry from m_skills: runtime control data layered over the config-table
    /// row. A missing id logs an error and returns null.
    /// </summary>
    public JsonTree GetSkillProp(string skillID)
    {
        JsonTree prop = m_skills.GetSubJsonTree(skillID);
        if (prop == null)
        {
            Debug.LogError("fail to find skill, skillID:" + skillID);
            return null;
        }

        // 设置技能配置表原始数据
        if (prop.prototype == null)
        {
            JsonTree sp = ConfigManager.GetConfig("skill", skillID);
            prop.prototype = sp;
        }
        return prop;
    }

    public JsonTree GetCombatProps()
    {
        return m_cp;
    }

    /// <summary>
    /// m_cp starts from the base n_cp values. The e_cp_p percentages are applied while m_cp holds
    /// only those base values, and only then are the flat e_cp values added.
    /// </summary>
    private void UpdateCombatProps(XEvent e)
    {
        m_cp.Clear();
        JsonTree nakedProps = GetNakedCp();

        //原始百分比加成
        m_cp.AddNumberic(nakedProps);
        m_cp.AddByPercent(m_propCtrl.GetSubJsonTree("e_cp_p"));

        m_cp.AddNumberic(m_propCtrl.GetSubJsonTree("e_cp"));
    }

    public JsonTree GetNakedCp()
    {
        return m_propCtrl.GetSubJsonTree("n_cp");
    }

    public JsonTree GetEcp()
    {
        return m_propCtrl.GetSubJsonTree("e_cp");
    }

    public JsonTree GetEcpPercent()
    {
        return m_propCtrl.GetSubJsonTree("e_cp_p");
    }

    /// <summary>
    /// r.value is truncated to int. A non-positive value returns the current hp with no change and
    /// no flow text. Damage at or above hp clamps hp to 0; for example hp 120 and damage 150 gives
    /// 0.
    /// </summary>
    public int __DamageHP(DamageCalContext r)
    {
        int hp = 0;
        int value = (int) r.value;
        hp = m_propCtrl.GetInt("hp");

        if (value <= 0) return hp;
        if (value >= hp)
        {
            hp = 0;
        }
        else
        {
            hp -= value;
        }

        m_propCtrl.SetInt("hp", hp);

        // The flow id is built from four parts. The first is "flow". The second is "_physical", or
        // "_magical" for any other damage type. The third is "_critical_dmg" or "_dmg", and other
        // result types add nothing. The last is "_to_me" or "_to_enemy". A physical critical hit
        // on the main camp gives "flow_physical_critical_dmg_to_me".
        m_sb.Remove(0, m_sb.Length);
        m_sb.Append("flow");
        if (r.damageType == DAMAGE_TYPE.PHYSICAL_ATTACK)
        {
            m_sb.Append("_physical");
        }
        else
        {
            m_sb.Append("_magical");
        }

        if (r.type == DMG_RESULT.CRITICAL)
        {
            m_sb.Append("_critical_dmg");
        }
        else if (r.type == DMG_RESULT.NORMAL)
        {
            m_sb.Append("_dmg");
        }

        if (isMainPlayer)
        {
            m_sb.Append("_to_me");
        }
        else
        {
            m_sb.Append("_to_enemy");
        }
        // The text shows the full damage value, not the amount of hp actually lost after clamping.
        gameObject.GetAvatarController().FlowTextByID(m_sb.ToString(), "-" + value);
        return hp;
    }

    /// <summary>
    /// Adds hp and caps the result at max_hp; hp 900 plus 200 with max 1000 stores 1000. The new hp
    /// is returned.
    /// </summary>
    public int HealHP(int hp)
    {
        int hpBefore = 0;
        hpBefore = m_propCtrl.GetInt("hp");
        hpBefore += hp;
        if (hpBefore >= GetMaxHP())
        {
            hpBefore = GetMaxHP();
        }

        m_propCtrl.SetInt("hp", hpBefore);
        return hpBefore;
    }

    public int GetMaxHP()
    {
        return GetCombatProps().GetInt("max_hp");
    }

    public int GetHP()
    {
        return m_propCtrl.GetInt("hp");
    }

    public int GetRage()
    {
        return m_propCtrl.GetInt("rage");
    }

    public int GetMaxRage()
    {
        return GetCombatProps().GetInt("max_rage");
    }

    /// <summary>
    /// Does nothing when the "no_restore_hp" flag is set. FillHp sets the same value but ignores
    /// that flag.
    /// </summary>
    public void RestoreHP(bool isFireEvent = true)
    {
        if (m_propCtrl.GetBool("no_restore_hp"))
            return;

        m_propCtrl.SetInt("hp", GetMaxHP(), isFireEvent);
    }

    /// <summary>
    /// Sets rage to 0 unless "no_restore_rage" is set.
    /// </summary>
    public void ResetRage(bool isFireEvent = true)
    {
        if (m_propCtrl.GetBool("no_restore_rage"))
            return;

        m_propCtrl.SetInt("rage", 0, isFireEvent);
    }

    /// <summary>
    /// Sets rage to max_rage without checking any restore flag.
    /// </summary>
    public void FillRage(bool isFireEvent)
    {
        m_propCtrl.SetInt("rage", GetMaxRage(), isFireEvent);
    }

    public void FillHp(bool isFireEvent)
    {
        m_propCtrl.SetInt("hp", GetMaxHP(), isFireEvent);
    }

    public SkillObject GetSkillObject(string skillID)
    {
        SkillObject skillObj;
        if (m_skillObjects.TryGetValue(skillID, out skillObj))
            return skillObj;
        return null;
    }
    //--------------END 对象方法----------------//

    //--------------START Static 方法-----------//
    /// <summary>
    /// 处理伤害事件，当目标能够被伤害时这个方法回执行伤害过程到结束。
    /// <para>详细解释
    /// 1. 参与伤害过程的任何对象都有一个DamageSource属性作为这个对象的ID。
    /// 2. DamageSource是一个JsonTree对象，包括当前对象的各项数据。
    /// 3. 伤害处理的rsult jsont tree结构 {id: DamageSource id, dmg: int(伤害值), type:MISS, NORMAL, CRITICAL }
    /// </para>
    /// 示例：单位a攻击单位b，那么最简单的DamageSource设置应该为：
    /// {
    ///     source:   a.id,  //属性来源单位ID
    ///     att_low:  500,   //攻速下限
    ///     att_high: 600,   //攻速上限
    ///     hit:      10,    //命中
    ///     crt_hit:  10,    //暴击
    ///     str:      100,   //力量
    ///     agi:      100,   //敏捷
    ///     dmg_low:  100,   //物理攻击下限
    ///     dmg_high: 100,   //物理攻击上限
    ///     mag:      10,    //魔法攻击
    ///     static_skillpower_penetrate: 0; //技能穿透
    /// }
    /// </summary>
    /// <param name="target">承受伤害的游戏对象</param>
    /// <param name="dmgCxt">DamageSource定义伤害源</param>
    /// <param name="depth">递归层次，默认为0.在伤害反射、复杂combo中使用</param>
    /// <returns>伤害</returns>
    public static DamageCalResult DoDamage(GameObject target, DamageContext dmgCxt, float depth)
    {
        // A null or dead target returns DamageCalResult.EMPTY without allocating anything.
        DamageCalResult r = DamageCalResult.EMPTY;
        if (target == null || target.IsDead()) return r;

        AvatarController avatarCtrl = target.GetAvatarController();

        // AllocateDamage is paired with FreeDamage below, and the result r is taken before the
        // free. Code added later in this method must not use dmg after FreeDamage.
        DamageObject dmg = DamageObject.AllocateDamage(target, dmgCxt);
        JsonTree prop = dmg.skillProp;

        string dmgFxID = prop.GetString("damage_fx_id");
        if(!string.IsNullOrEmpty(dmgFxID))
        {
            // The hit effect, the freeze flash and the shake effect all play before the damage
            // itself is computed.
            avatarCtrl.AddFX(dmg.source, dmgFxID);
        }
        if (CombatFreezeController.instance.IsCombatFreezeState())
        {
            avatarCtrl.ShowBeHitFlash();
        }
        string shakeFxID = prop.GetString("damage_shake_fx_id");
        if(!string.IsNullOrEmpty(shakeFxID))
        {
            ObjectBuilder.CreateFxEffect(JsonTree.Create("fx_id", shakeFxID));
        }

        r = dmg.DoDamage(depth);

        DamageObject.FreeDamage(dmg);

        return r;
    }

    /// <summary>
    /// 处理治疗事件，当治疗对象是存活状态时会执行治疗处理
    /// </summary>
    /// <param name="heal">治疗对象</param>
    /// <param name="depth">递归深度</param>
    /// <returns>治疗对象</returns>
    public static HealObject DoHeal(HealObject heal, float depth)
    {
        // Returns null for a missing or dead receiver. Otherwise it plays the heal effects in the
        // same order as DoDamage and returns the same heal object after DoHeal.
        GameObject receiver = heal.target;
        if (receiver == null || receiver.IsDead()) return null;

        AvatarController avatarCtrl = receiver.GetAvatarController();

        JsonTree prop = heal.skillProp;

        string fxID = prop.GetString("heal_fx_id"); 
        if(!string.IsNullOrEmpty(fxID))
        {
            avatarCtrl.AddFX(heal.source, fxID);
        }
        if (CombatFreezeController.instance.IsCombatFreezeState())
        {
            avatarCtrl.ShowBeHitFlash();
        }
        string shakeFxID = prop.GetString("heal_shake_fx_id");
        if (!string.IsNullOrEmpty(shakeFxID))
        {
            ObjectBuilder.CreateFxEffect(JsonTree.Create("fx_id", shakeFxID));
        }

        heal.DoHeal(depth);
        return heal;
    }

    /// <summary>
    /// Wraps the context in a new HealObject and returns it. Because the receiver was already
    /// checked here, the inner call's null return is never hit.
    /// </summary>
    public static HealObject DoHeal(GameObject target, HealContext healCxt, float depth)
    {
        if (target == null || target.IsDead()) return null;

        HealObject h = new HealObject(target, healCxt);
        CombatController.DoHeal(h, depth);
        return h;
    }

    /// <summary>
    /// Only ActionSkillObject instances have their cooldowns reset; other skill objects are left as
    /// they are.
    /// </summary>
    public void ResetAllActiveSkillCD()
    {
        foreach (var kv in m_skillObjects)
        {
            if (kv.Value is ActionSkillObject)
                (kv.Value as ActionSkillObject).ResetCD();
        }
    }


    /// <summary>
    /// Rebuilds the skill objects, both id lists and the cursor from the current m_skills. Objects
    /// that UseSkill added for unknown ids are dropped.
    /// </summary>
    public void ReInitSkillObjects()
    {
        InitSkillObjects();
    }

    #region PreLoad
    /// <summary>
    /// Marks in preloads every resource the usable skills may need. For non-state skills this
    /// includes an action name made of res_path, "_s_" and the lowercased execute_action_id, such
    /// as "knight" and "Atk1" giving "knight_s_atk1". It also adds the fx ids and, through
    /// GetPreLoadEffectFxResource, the fx of every listed effect.
    /// </summary>
    public void GetPreLoadSkillFxResource(Dictionary<string, bool> preloads)
    {
        foreach (KeyValuePair<string,object> p in m_skills)
        {
            JsonTree skillProp = GetSkillProp(p.Key);

            if (!skillProp.GetBool("usable", true))
            {
                continue;
            }

            SKILL_TYPE st = skillProp.GetEnum<SKILL_TYPE>("skill_type");
            //技能动作
            if (st != SKILL_TYPE.STATE_SKILL)
            {
                string strActionName = m_propCtrl.GetString("res_path") + "_s_" + skillProp.GetString("execute_action_id").ToLower();
                preloads[strActionName] = true;
            }

            //技能首个IK点发射
            JsonTree prepare_fx = skillProp.GetSubJsonTree("prepare_fx");
            if (prepare_fx != null)
            {
                foreach(KeyValuePair<string,object> p2 in prepare_fx)
                {
                    FxEffect.GetPreLoadResource((p2.Value as JsonTree).GetString("id"), preloads);
                }
            }
            //技能武器IK点发射
            JsonTree execute_fx = (p.Value as JsonTree).GetSubJsonTree("execute_fx");
            if(execute_fx!=null)
            {
                foreach(KeyValuePair<string, object> p2 in execute_fx)
                {
                    FxEffect.GetPreLoadResource((p2.Value as JsonTree).GetString("id"), preloads);
                }
            }
            
            string heal_fx = skillProp.GetString("heal_fx_id");
            string damage_fx = skillProp.GetString("damage_fx_id");

            if (!string.IsNullOrEmpty(heal_fx))
            {
                FxEffect.GetPreLoadResource(heal_fx, preloads);
            }
            if (!string.IsNullOrEmpty(damage_fx))
            {
                FxEffect.GetPreLoadResource(damage_fx, preloads);
            }

            List<string> boom_effects = skillProp.GetStringList("landmine_effect_ids");
            foreach (string e in boom_effects)
            {
                this.GetPreLoadEffectFxResource(preloads, e);
            }

            List<string> target_effects = skillProp.GetStringList("target_effect_id");
            foreach (string e in target_effects)
            {
                this.GetPreLoadEffectFxResource(preloads, e);
            }

            List<string> self_effects = skillProp.GetStringList("self_effect_id");
            foreach (string e in self_effects)
            {
                this.GetPreLoadEffectFxResource(preloads, e);
            }
        }
    }

    /// <summary>
    /// Looks up the effect in the config table. An unknown id is logged and skipped. Otherwise it
    /// adds the effect's start, main, complete and hit fx, then recurses into its attached effects,
    /// asserting that an effect does not list itself.
    /// </summary>
    private void GetPreLoadEffectFxResource(Dictionary<string, bool> preloads, string effectID)
    {
        JsonTree effectProp = ConfigManager.GetConfig("effect", effectID);
        if (effectProp == null)
        {
            GlobalManager.LogException(new Exception("unknown effect id:" + effectID));
            return;
        }

        string start_fx = effectProp.GetString("start_fx_id");
        if (!string.IsNullOrEmpty(start_fx))
        {
            FxEffect.GetPreLoadResource(start_fx, preloads);
        }

        string fx = effectProp.GetString("fx_id");
        if (!string.IsNullOrEmpty(fx))
        {
            FxEffect.GetPreLoadResource(fx, preloads);
        }

        string complete = effectProp.GetString("complete_fx_id");
        if (!string.IsNullOrEmpty(complete))
        {
            FxEffect.GetPreLoadResource(complete, preloads);
        }

        string hit = effectProp.GetString("hit_fx_id");
        if (!string.IsNullOrEmpty(hit))
        {
            FxEffect.GetPreLoadResource(hit, preloads);
        }

        List<string> attachs = effectProp.GetStringList("attach_effect_id");
        foreach (string e in attachs)
        {
            GlobalManager.Assert(e != effectID);
            GetPreLoadEffectFxResource(preloads, e);
        }
    }
    #endregion

    /// <summary>
    /// Adding an attribute twice has no effect, so a single UnForbidSkill call always clears it.
    /// </summary>
    public void ForbidSkill(SKILL_ATTRIBUTE skillAttr)
    {
        if (m_forbidSkillAttr.Contains(skillAttr))
        {
            return;
        }
        m_forbidSkillAttr.Add(skillAttr);
    }

    public void UnForbidSkill(SKILL_ATTRIBUTE skillAttr)
    {
        if (!m_forbidSkillAttr.Contains(skillAttr))
        {
            return;
        }
        m_forbidSkillAttr.Remove(skillAttr);
    }

    public bool IsForbidSkill(SKILL_ATTRIBUTE skillAttr)
    {
        return m_forbidSkillAttr.Contains(skillAttr);
    }

    public SKILL_ATTRIBUTE GetSkillAttributeType(string skillID)
    {
        JsonTree attrProp = GetSkillProp(skillID);
        return attrProp.GetEnum<SKILL_ATTRIBUTE>("skill_attr");
    }

    /// <summary>
    /// Only applies when this actor is the main player's hero. The victim's kill_recover_rage_value
    /// is added and capped at max_rage, so rage 90 plus 20 with max 100 gives 100. A zero or
    /// negative value does nothing and shows no text.
    /// </summary>
    public void KillRecoverRage(GameObject victim)
    {
        if (gameObject.IsMainPlayerHero())
        {
            int maxRage = GetCombatProps().GetInt("max_rage");
            int addRageValue = victim.GetPropController().GetInt("kill_recover_rage_value");

            if (addRageValue > 0)
            {
                int rage = Mathf.Min(maxRage, m_propCtrl.GetInt("rage") + addRageValue);
                m_propCtrl.SetInt("rage", rage);

                gameObject.GetAvatarController().FlowTextByID("flow_kill_recover_rage", string.Format(Localization.Get("s_kill_add_rage"), addRageValue));
            }
        }
    }

    /// <summary>
    /// Adds attack_rage_recover to rage and caps the result at max_rage. No lower bound is applied.
    /// </summary>
    public void AttackRecoverRage()
    {
        int attackRage = GetCombatProps().GetInt("attack_rage_recover");
        int maxRage = GetCombatProps().GetInt("max_rage");
        int rage = m_propCtrl.GetInt("rage") + attackRage;

        // 怒气超出上限
        rage = Mathf.Min(rage, maxRage);
        m_propCtrl.SetInt("rage", rage);
    }

    /// <summary>
    /// The gain is floor(behit_rage_recover_factor × damage / max_hp × max_rage). For example,
    /// factor 0.5, damage 200, max_hp 1000 and max_rage 100 give floor(10.0) = 10, and the total is
    /// capped at max_rage.
    /// </summary>
    public void BeHitRecoverRage(int damageHp)
    {
        int maxRage = GetCombatProps().GetInt("max_rage");
        int maxHp = GetCombatProps().GetInt("max_hp");

        int recoverValue = (int)Mathf.Floor(GetCombatProps().GetFloat("behit_rage_recover_factor") * (damageHp / (float)maxHp) * maxRage);
        int rage = m_propCtrl.GetInt("rage") + recoverValue;

        // 怒气超出上限
        rage = Mathf.Min(rage, maxRage);
        m_propCtrl.SetInt("rage", rage);
    }

    /// <summary>
    /// Only runs while the actor is in combat. Hp gain is the level-based rate times max_hp,
    /// rounded by Convert.ToInt32 to the nearest value with ties going to even: a rate of 0.015
    /// with max_hp 1000 gives 15, and 2.5 rounds to 2. Hp is capped at max, and rage is recovered
    /// the same way using its own rate and max.
    /// </summary>
    public void AutoRecover()
    {
        if (!gameObject.IsInCombatState()) return;

        int level = m_propCtrl.GetInt("level");
        int hp = m_propCtrl.GetInt("hp");
        int maxHp = GetCombatProps().GetInt("max_hp");
        float recover = GetCombatProps().GetFloat("hp_recover_value");
        float factor = DamageObject.GetHpRecoverRate(recover, level);
        int recoverValue = Convert.ToInt32(factor * maxHp);
        if (recoverValue > 0)
        {
            int newHp = Mathf.Min(recoverValue + hp, maxHp);
            m_propCtrl.SetInt("hp", newHp);

            gameObject.GetAvatarController().FlowTextByID("auto_recover_hp", recoverValue.ToString());
        }

        int rage = m_propCtrl.GetInt("rage");
        int maxRage = GetCombatProps().GetInt("max_rage");
        float rageRecover = GetCombatProps().GetFloat("rage_recover_value");
        float rageFactor = DamageObject.GetRageRecoverRate(rageRecover, level);
        int rageRecoverValue = Convert.ToInt32(rageFactor * maxRage);
        if (rageRecoverValue > 0)
        {
            int newRage = Mathf.Min(rageRecoverValue + rage, maxRage);
            m_propCtrl.SetInt("rage", newRage);

            gameObject.GetAvatarController().FlowTextByID("auto_recover_hp", rageRecoverValue.ToString());
        }
    }

    private bool CheckSkillConfig(JsonTree skillProp)
    {
        return true;
    }

    /// <summary>
    /// The index counts every m_skills entry in enumeration order, including unusable ones. It can
    /// therefore differ from GetSkillIndex, which counts only usable skills. An index out of range
    /// returns null.
    /// </summary>
    public JsonTree GetSkillPropByIndex(int index)
    {
        int i = 0;
        foreach (var kv in m_skills)
        {
            if (i == index)
            {
                return GetSkillProp(kv.Key);
            }
            ++i;
        }
        return null;
    }

	/// <summary>
	/// Reads the entry's "id" field to find the skill object; unusable entries have no object, so
	/// they give null.
	/// </summary>
	public SkillObject GetSkillObjectByIndex(int index)
	{
		JsonTree skillPropByIndex = GetSkillPropByIndex (index);
		return GetSkillObject (skillPropByIndex.GetString ("id"));
	}

    /// <summary>
    /// Counts the usable entries, or every entry when includingNotActivated is true.
    /// </summary>
    public int GetSkillCount(bool includingNotActivated)
    {
        int count = 0;
        foreach (var kv in m_skills)
        {
            string skillID = kv.Key;

            JsonTree skillProp = GetSkillProp(skillID);
            if (skillProp.GetBool("usable", true) || includingNotActivated)
            {
                ++count;
            }
        }
        return count;
    }
}
