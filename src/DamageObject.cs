/*
 * Resolves one hit against one target. AllocateDamage takes a pooled DamageObject and fills it
 * from a DamageContext, caching the attacker's property trees and the target's controllers.
 * DoDamage skips null, dead or isWudi targets, then uses a fixed value, the physical formula or
 * the magical formula, and applies the outcome: events, rage, HP, verify log, lean-back and death.
 * The static rate helpers turn a raw stat and a level into a rate using constants from
 * ConfigManager.formula, most as value / (value + f1 + level^f4 * f2) * f3. Callers return the
 * object with FreeDamage.
 */
using System;
using UnityEngine;

public class DamageObject : IResetable
{
    public GameObject target { get; private set; }

    public JsonTree skillProp { get; private set; }
    public DAMAGE_TYPE damageType { get;private set; }


    private GameObject gameObject;
    private JsonTree m_attacker_naked_ncp;
    private JsonTree m_effect_cp;
    private JsonTree m_effect_cp_p;
    private int m_attackerLevel;
    private string m_attackerUID;
    private string m_attackerID;
    /// <summary>
    /// Fixed damage used in place of the formulas; -1, set by Reset and FillDamageContext, or any
    /// value of zero or less means the formulas are used.
    /// </summary>
    private int m_directDmgValue;
    private PropController m_t_psCtrl;
    private CombatController m_t_combatCtrl;

    static SimplePool<DamageObject> s_dmgPool = new SimplePool<DamageObject>();
    /// <summary>
    /// Init overwrites every field DoDamage reads, so state left in a reused object does not leak
    /// into the new hit; the caller hands the object to FreeDamage when done and must not use it
    /// afterwards.
    /// </summary>
    public static DamageObject AllocateDamage(GameObject target,DamageContext dmgCxt)
    {
        DamageObject obj = s_dmgPool.Allocate();
 
        obj.Init(target, dmgCxt);

        return obj;
    }

    public static void FreeDamage(DamageObject dmg)
    {
        s_dmgPool.Free(dmg);
    }

    /// <summary>
    /// Restores the attacker fields to empty and puts m_directDmgValue back at -1; target,
    /// skillProp, damageType and leanBackRate are left as they are until the next Init overwrites
    /// them.
    /// </summary>
    public virtual void Reset()
    {
        gameObject = null;
        m_attacker_naked_ncp = null;
        m_effect_cp = null;
        m_effect_cp_p = null;
        m_attackerLevel = 0;
        m_t_psCtrl = null;
        m_t_psCtrl = null;
        m_attackerID = string.Empty;
        m_attackerUID = string.Empty;
        m_directDmgValue = -1;
    }

    public DamageObject()
    {
    }

    public GameObject source
    {
        get
        {
            return gameObject;
        }
    }

    public int skillLevel
    {
        get
        {
            // The skill level is 1 when the skill properties have no level entry.
            return skillProp.GetInt("level", 1);
        }
    }

    public float leanBackRate
    {
        get;
        private set;
    }

    void Init(GameObject target, DamageContext dmgCxt)
    {
        gameObject = dmgCxt.attacker;
        this.target = target;
        skillProp = dmgCxt.skillProp;
        damageType = dmgCxt.damageType;

        leanBackRate = 0f;

        //attacker
        m_attackerUID = dmgCxt.attackerUID;
        m_attackerID = dmgCxt.attackerID;
        m_attacker_naked_ncp = dmgCxt.attackerNcp;
        m_effect_cp = dmgCxt.attackerEcp;
        m_effect_cp_p = dmgCxt.attackerEcpPercent;
        m_attackerLevel = dmgCxt.attackerLevel;

        // The target's controllers are cached at creation, so target must be non-null here even
        // though DoDamage checks for null later.
        m_t_psCtrl = target.GetPropController();
        m_t_combatCtrl = target.GetCombatController();

        m_directDmgValue = dmgCxt.directDmgValue;
        JsonTree targetCp = m_t_combatCtrl.GetCombatProps();
        // lean_back is a percentage resistance. For example, lean_back 30 gives 1 - 30/100 = 0.7,
        // a 70% chance per landed hit; a value of 100 or more gives 0 or less, which LeanBack
        // treats as never.
        leanBackRate = 1f - targetCp.GetFloat("lean_back")/100f;
    }

    public void DoDamage()
    {
        DoDamage(1f);
    }

    /// <summary>
    /// depth scales the attacker's attack before skill_damage_add is added, and DoDamage() passes
    /// 1. The method returns EMPTY with no side effects for a null, dead or isWudi target.
    /// Otherwise it returns a value copy of the computed context, which goes back to its pool
    /// before returning.
    /// </summary>
    public DamageCalResult DoDamage(float depth)
    {
        var result = DamageCalResult.EMPTY;
        if (target == null || target.IsDead())
        {
            return result;
        }

        if (target.GetBehaviorController().isWudi)
        {
            target.GetAvatarController().FlowTextByID("flow_wudi");
            return result;
        }

        DamageCalContext cxt ;
        // A positive fixed value skips the miss, defense, critical and blood absorb steps
        // entirely.
        if ( m_directDmgValue > 0 )
        {
            var c = DamageCalContext.Allocate();
            c.value = m_directDmgValue;
            c.damageType = damageType;
            cxt = c;
        }else if ( damageType == DAMAGE_TYPE.PHYSICAL_ATTACK || damageType == DAMAGE_TYPE.PHYSICAL_AND_HEAL )
        {
            cxt = DoPhysicalDamage(target, depth);
        }
        else
        {
            cxt = DoMagicalDamage(target, depth);
        }

        // A miss only shows flow text: no events, rage, HP loss, log entry or lean-back, though
        // the context is still freed below.
        if ( (int)cxt.type == (int)DMG_RESULT.MISS)
        {
            target.GetAvatarController().FlowTextByID("flow_miss");
        }
        else
        {

            // damage_modify fires before any HP change and carries the pooled context object
            // itself, so a listener that changes cxt.value changes the rage, HP loss and verify
            // log below.
            target.GetEventController().FireEvent(XEvent.Create("damage_modify", 
                "damage_result", cxt,
                "attacker",source));

            target.GetCombatController().BeHitRecoverRage((int)cxt.value);
            target.GetBehaviorController().OnDamage(this);
            target.GetEventController().FireEvent("be_damage", JsonTree.Create(
                "attacker", source));

            // A result of 0 is treated as the kill, and OnDeath runs after lean-back has been
            // attempted.
            int hp = target.GetCombatController().__DamageHP(cxt);
            CombatVerifyMgr.instance.PushCombatDamage(m_attackerUID, target.GetPropController().GetString("uid"), cxt.damageType, cxt.value);

            LeanBack();

            if ( hp == 0)
            {
                OnDeath();
            }
        }

        result = new DamageCalResult(cxt);
        DamageCalContext.Free(cxt);
        return result;
    }


    /// <summary>
    /// Effective attacker stats are built in a fresh tree whose prototype is the naked n_cp. The
    /// skill's and the attacker's e_cp_p percentages are summed and applied with AddByPercent
    /// first, and only then are the flat e_cp values from both added. The pooled trees are freed
    /// before returning.
    /// </summary>
    DamageCalContext DoPhysicalDamage(GameObject target, float depth)
    {
        JsonTree formula = ConfigManager.formula;

        DamageCalContext dmgCxt = DamageCalContext.Allocate();

        dmgCxt.value = 0f;
        dmgCxt.damageType = DAMAGE_TYPE.PHYSICAL_ATTACK;

        
        float realDamage = 0f;

        JsonTree attckerCp = JsonTree.AllocateJsonTree();
        attckerCp.prototype = m_attacker_naked_ncp;

        JsonTree extraProp = JsonTree.AllocateJsonTree();
        extraProp.AddNumberic(skillProp.GetSubJsonTree("e_cp_p"));
        extraProp.AddNumberic(m_effect_cp_p);

        attckerCp.AddByPercent(extraProp);
        JsonTree.FreeJsonTree(extraProp);

        attckerCp.AddNumberic(skillProp.GetSubJsonTree("e_cp"));
        attckerCp.AddNumberic(m_effect_cp);

        extraProp = null;

        JsonTree targetCp = m_t_combatCtrl.GetCombatProps();
        // level_t is the attacker's level and level_s the target's; the target level feeds the
        // miss, critical and blood absorb curves, and the attacker level feeds the defense term.
        int level_t = m_attackerLevel;
        int level_s =  m_t_psCtrl.GetInt("level");

        float miss_s = attckerCp.GetFloat("miss");
        float missRate = GetMissRate(miss_s, level_s);

        // The miss rate comes from the attacker's miss stat and the target's level; a rate of 0
        // never misses and a rate of 1 or more always misses.
        if ( missRate > 0f && missRate >= GlobalManager.combatRandom.value)
        {
            dmgCxt.type = DMG_RESULT.MISS;
            return dmgCxt;
        }

        float physical_damage_factor_1 = formula.GetFloat("physical_damage_factor_1");
        float physical_damage_factor_2 = formula.GetFloat("physical_damage_factor_2");
        float physical_damage_round_min = formula.GetFloat("physical_damage_round_min");
        float physical_damage_round_max = formula.GetFloat("physical_damage_round_max");

        float p_defense = targetCp.GetFloat("physical_defense");
        float attack = attckerCp.GetFloat("attack");
        float physicalThrough = attckerCp.GetFloat("physical_through");
        float skill_damage_add = attckerCp.GetFloat("skill_damage_add");
        float attack_factor = attack * depth + skill_damage_add;
        // For example, p_defense 100, physical_through 0.2, factor_1 100, factor_2 10 and attacker
        // level 10 give 1 - 100*0.8/(100+100+100) ≈ 0.733. With attack 500, depth 1,
        // skill_damage_add 50 and a roll of 1.0, that is 550*0.733 ≈ 403 before the critical step.
        // The rate is clamped at 0, so defense can zero the hit but never make it negative.
        float total_p_defense_rate = Mathf.Max(1f - p_defense*( 1 - physicalThrough )/(p_defense + physical_damage_factor_1 + level_t * physical_damage_factor_2), 0f);
        realDamage = (attack_factor) * (total_p_defense_rate) * GlobalManager.combatRandom.Range(physical_damage_round_min, physical_damage_round_max);

        
        //critical
        float criticalRate = 1f;

        float critical = GetCriticalRate(attckerCp.GetFloat("critical_attack"), level_s);

        // A critical doubles the damage; the floor of 1 is applied after the multiplier, so every
        // physical hit that doesn't miss deals at least 1.
        if ( critical > 0f && critical >= GlobalManager.combatRandom.value )
        {
            criticalRate = 2f;
            dmgCxt.type = DMG_RESULT.CRITICAL;
        }else
        {
            dmgCxt.type = DMG_RESULT.NORMAL;
        }

        realDamage *= criticalRate;

        realDamage = Mathf.Max(realDamage, 1f);

        // The attacker is healed by the truncated absorbRate times the final, post-critical
        // damage; rate 0.1 on 403.3 heals 40. This is skipped when the attacker is null or dead,
        // and logged as a heal from the attacker to itself.
        float bloodAbsorb = attckerCp.GetFloat("blood_absorb");
        
        float absorbRate = GetBloodAbsorbRate(bloodAbsorb, level_s);

        int bloodAbsorbed = (int)(absorbRate*realDamage);
        if (bloodAbsorbed > 0 && gameObject != null && !gameObject.IsDead())
        {
            gameObject.GetCombatController().HealHP(bloodAbsorbed);
            gameObject.GetAvatarController().FlowTextByID("flow_absorb_blood", "+" + bloodAbsorbed);
            string uid = gameObject.GetPropController().GetString("uid");
            CombatVerifyMgr.instance.PushCombatHeal(uid, uid, bloodAbsorbed);
        }

        dmgCxt.value = realDamage;
        JsonTree.FreeJsonTree(attckerCp);

        return dmgCxt;
    }


    /// <summary>
    /// Stats are assembled as in DoPhysicalDamage, but here there is no miss roll, no blood absorb
    /// and no critical multiplier; magical_defense is reduced by magical_through, read into
    /// physicalThrough.
    /// </summary>
    DamageCalContext DoMagicalDamage(GameObject target, float depth)
    {
        DamageCalContext dmgCxt = DamageCalContext.Allocate();
        dmgCxt.value = 0f;
        dmgCxt.damageType = DAMAGE_TYPE.MAGICAL_ATTACK;

        float realDamage = 0f;

        JsonTree attckerCp = JsonTree.AllocateJsonTree();
        attckerCp.prototype = m_attacker_naked_ncp;

        JsonTree extraProp = JsonTree.AllocateJsonTree();
        extraProp.AddNumberic(skillProp.GetSubJsonTree("e_cp_p"));
        extraProp.AddNumberic(m_effect_cp_p);
        attckerCp.AddByPercent(extraProp);
        JsonTree.FreeJsonTree(extraProp);
        extraProp = null;

        attckerCp.AddNumberic(skillProp.GetSubJsonTree("e_cp"));
        attckerCp.AddNumberic(m_effect_cp);

        JsonTree targetCp = m_t_combatCtrl.GetCombatProps();
        int level_t = m_attackerLevel;
        int level_s = m_t_psCtrl.GetInt("level");

        //damage factor
        JsonTree formula = ConfigManager.formula;

        float magical_damage_factor_1 = formula.GetFloat("magical_damage_factor_1");
        float magical_damage_factor_2 = formula.GetFloat("magical_damage_factor_2");
        float magical_damage_round_min = formula.GetFloat("magical_damage_round_min");
        float magical_damage_round_max = formula.GetFloat("magical_damage_round_max");
        float critical_attack_factor_1 = formula.GetFloat("critical_attack_factor_1");
        float critical_attack_factor_2 = formula.GetFloat("critical_attack_factor_2");
        float critical_attack_percent = formula.GetFloat("critical_attack_percent");

        float m_defense = targetCp.GetFloat("magical_defense");
        float attack = attckerCp.GetFloat("attack");
        float physicalThrough = attckerCp.GetFloat("magical_through");
        float skill_damage_add = attckerCp.GetFloat("skill_damage_add");

        float attack_factor= attack * depth + skill_damage_add;
        float total_m_defense_rate = Mathf.Max(1f - m_defense * (1-physicalThrough) / (m_defense + magical_damage_factor_1 + level_t * magical_damage_factor_2), 0f);

        float round_damage = GlobalManager.combatRandom.Range(magical_damage_round_min, magical_damage_round_max);
        realDamage = (attack_factor) * (total_m_defense_rate) * round_damage;

        // The floor of 1 is applied before the hit is labelled, and the critical label below does
        // not change the value.
        realDamage = Mathf.Max(realDamage, 1f);

        #region critical

        // Critical is only a label here: a random damage roll above 1.1 marks the hit CRITICAL.
        // With a range of 0.9 to 1.2, rolls above 1.1 get the label, and the damage is not raised.
        if ( round_damage > 1.1f )
        {
            dmgCxt.type = DMG_RESULT.CRITICAL;
        }
        else
        {
            dmgCxt.type = DMG_RESULT.NORMAL;
        }
        #endregion

        JsonTree.FreeJsonTree(attckerCp);

        dmgCxt.value = realDamage;

        return dmgCxt;
    }

    /// <summary>
    /// The attacker gains kill rage only while it is still alive; the target's behavior controller
    /// is told of the death even when the attacker is null.
    /// </summary>
    void OnDeath()
    {
        if ( gameObject != null && !gameObject.IsDead())
        {
            gameObject.GetCombatController().KillRecoverRage(target);
        }
        target.GetBehaviorController().OnDeath(gameObject);
    }

    void LeanBack()
    {
        var behaviorCtrl = target.GetBehaviorController();
        // The roll happens only when the target is outside an active skill state and isBati is
        // false; a leanBackRate of 0 or less never triggers it.
        if (!target.GetActiveSkillController().IsActiveSkillState() && 
            !behaviorCtrl.isBati && leanBackRate > 0f && leanBackRate >= GlobalManager.combatRandom.value )
        {
            target.GetBehaviorController().LeanBack();
        }
    }

    public static DamageContext GetDamageContext(AttackContext attackCxt)
    {
        DamageContext cxt;
        FillDamageContext(attackCxt, out cxt);
        return cxt;
    }

    /// <summary>
    /// directDmgValue is set to -1, so damage built from an AttackContext always goes through the
    /// formulas.
    /// </summary>
    static void FillDamageContext(AttackContext attackCxt, out DamageContext dmgCxt)
    {
        dmgCxt.attackerUID = attackCxt.attackerUID;
        dmgCxt.attackerID = attackCxt.attackerID;
        dmgCxt.attacker = attackCxt.attacker;
        dmgCxt.attackerLevel = attackCxt.attackerLevel;
        dmgCxt.attackerNcp = attackCxt.attackerNakedNcp;
        dmgCxt.attackerEcp = attackCxt.effectEcp;
        dmgCxt.attackerEcpPercent = attackCxt.effectEcpPercent;
        dmgCxt.skillProp = attackCxt.skillProp;
        dmgCxt.damageType = attackCxt.damageType;
        dmgCxt.camp = attackCxt.camp;
        dmgCxt.directDmgValue = -1;
    }

    /// <summary>
    /// For example, miss 50, factors 50, 1, 0.5 and 1, and level 20 give 50/(50+50+20*1)*0.5 ≈
    /// 0.208. With positive factors, the rate rises toward factor_3 as the stat grows and falls as
    /// the level grows.
    /// </summary>
    public static float GetMissRate( float s_miss, float t_level)
    {
        JsonTree formula = ConfigManager.formula;

        float miss_factor_1 = formula.GetFloat("miss_factor_1");
        float miss_factor_2 = formula.GetFloat("miss_factor_2");
        float miss_factor_3 = formula.GetFloat("miss_factor_3");
        float miss_factor_4 = formula.GetFloat("miss_factor_4");

        float rate1 = s_miss / (s_miss + miss_factor_1 + Mathf.Pow(t_level, miss_factor_4) * miss_factor_2);
        float rate = rate1 * miss_factor_3;

        return rate;
    }


    /// <summary>
    /// Same curve as GetMissRate, using the critical_attack factors; DoPhysicalDamage compares the
    /// result against a random value.
    /// </summary>
    public static float GetCriticalRate(float criticalVal, int t_level)
    {
        JsonTree formula = ConfigManager.formula;

        float critical_attack_factor_1 = formula.GetFloat("critical_attack_factor_1");
        float critical_attack_factor_2 = formula.GetFloat("critical_attack_factor_2");
        float critical_attack_factor_3 = formula.GetFloat("critical_attack_factor_3");
        float critical_attack_factor_4 = formula.GetFloat("critical_attack_factor_4");

        float rate1 = criticalVal / (criticalVal + critical_attack_factor_1 + Mathf.Pow(t_level, critical_attack_factor_4) * critical_attack_factor_2);
        float rate = rate1 * critical_attack_factor_3;

        return rate;
    }

    /// <summary>
    /// Same curve again, using the blood_absorb factors; DoPhysicalDamage multiplies the final
    /// damage by this rate.
    /// </summary>
    public static float GetBloodAbsorbRate(float bloodAbsorbValue, int t_level)
    {
        JsonTree formula = ConfigManager.formula;

        float fblood_absorb_factor_1 = formula.GetFloat("blood_absorb_factor_1");
        float fblood_absorb_factor_2 = formula.GetFloat("blood_absorb_factor_2");
        float fblood_absorb_factor_3 = formula.GetFloat("blood_absorb_factor_3");
        float fblood_absorb_factor_4 = formula.GetFloat("blood_absorb_factor_4");

        float rate1 = bloodAbsorbValue / (bloodAbsorbValue + fblood_absorb_factor_1  + Mathf.Pow(t_level, fblood_absorb_factor_4) * fblood_absorb_factor_2);
        float rate = rate1 * fblood_absorb_factor_3;

        return rate;
    }

    /// <summary>
    /// Same curve shape, using the hp_auto_recover factors.
    /// </summary>
    public static float GetHpRecoverRate(float hpRecoverValue, int s_level)
    {
        JsonTree formula = ConfigManager.formula;

        float fhp_auto_recover_factor_1 = formula.GetFloat("hp_auto_recover_factor_1");
        float fhp_auto_recover_factor_2 = formula.GetFloat("hp_auto_recover_factor_2");
        float fhp_auto_recover_factor_3 = formula.GetFloat("hp_auto_recover_factor_3");
        float fhp_auto_recover_factor_4 = formula.GetFloat("hp_auto_recover_factor_4");

        float rate1 = hpRecoverValue / (hpRecoverValue + fhp_auto_recover_factor_1 + Mathf.Pow(s_level, fhp_auto_recover_factor_4) * fhp_auto_recover_factor_2);
        float rate = rate1 * fhp_auto_recover_factor_3;
        return rate;
    }

    /// <summary>
    /// Same curve shape, using the rage_auto_recover factors.
    /// </summary>
    public static float GetRageRecoverRate(float rageRecoverVal, int s_level)
    {
        JsonTree formula = ConfigManager.formula;

        float rage_auto_recover_factor_1 = formula.GetFloat("rage_auto_recover_factor_1");
        float rage_auto_recover_factor_2 = formula.GetFloat("rage_auto_recover_factor_2");
        float rage_auto_recover_factor_3 = formula.GetFloat("rage_auto_recover_factor_3");
        float rage_auto_recover_factor_4 = formula.GetFloat("rage_auto_recover_factor_4");

        float rate1 = rageRecoverVal / (rageRecoverVal + rage_auto_recover_factor_1 + Mathf.Pow(s_level, rage_auto_recover_factor_4) * rage_auto_recover_factor_2);
        return rate1*rage_auto_recover_factor_3;
    }

    /// <summary>
    /// Returns a cooldown, attack_speed_cd_max minus a saturating bonus. For example, cd_max 2,
    /// factor_1 100, factor_2 1 and speed 100 give 2 - 100/200*1 = 1.5; with positive factors the
    /// subtracted term approaches factor_2 as speed grows.
    /// </summary>
    public static float GetAttackSpeed(float attackSpeedValue)
    {
        JsonTree formula = ConfigManager.formula;

        float attack_speed_factor_1 = formula.GetFloat("attack_speed_factor_1");
        float attack_speed_factor_2 = formula.GetFloat("attack_speed_factor_2");
        float attack_speed_cd_max = formula.GetFloat("attack_speed_cd_max");

        float rate1 = attackSpeedValue / (attackSpeedValue + attack_speed_factor_1) * attack_speed_factor_2;
        return attack_speed_cd_max - rate1;
    }

    /// <summary>
    /// The same curve with the heal factors, written in two steps: the denominator first, then the
    /// ratio.
    /// </summary>
    public static float GetHealUpgradeRate(float s_healOutput, int s_level)
    {
        JsonTree formula = ConfigManager.formula;

        float heal_factor_1 = formula.GetFloat("heal_factor_1");
        float heal_factor_2 = formula.GetFloat("heal_factor_2");
        float heal_factor_3 = formula.GetFloat("heal_factor_3");
        float heal_factor_4 = formula.GetFloat("heal_factor_4");

        float rate1 = s_healOutput + heal_factor_1 + Mathf.Pow( s_level, heal_factor_4 )* heal_factor_2;
        float rate2 = s_healOutput / rate1;
        float rate = rate2*heal_factor_3; 

        return rate;
    }
}
