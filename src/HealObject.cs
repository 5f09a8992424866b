/*
 * Computes and applies one heal from a healer to a target. The constructor copies the healer data
 * out of a HealContext and caches the target's controllers. DoHeal skips null, dead or
 * can_not_be_heal targets and assembles the healer's effective stats the same way DamageObject
 * does. It then applies the heal formula, heals the target, logs the heal with CombatVerifyMgr and
 * shows the amount. Unlike DamageObject it is built with new rather than taken from a pool.
 */
using System;
using UnityEngine;

public class HealObject
{
    GameObject gameObject;
    public GameObject target { get; set; }
    public JsonTree skillProp { get; set; }

    JsonTree m_attacker_naked_ncp;
    JsonTree m_effect_cp;
    JsonTree m_effect_cp_p;
    public GameObject source
    {
        get
        {
            return gameObject;
        }
    }

    int m_attackerLevel;
    /// <summary>
    /// Amount of the last DoHeal; it stays 0 when the target was skipped.
    /// </summary>
    public int cureValue { get; set; }
    PropController m_t_psCtrl;
    CombatController m_t_combatCtrl;
    string m_attackerUID;

    public HealObject(GameObject target, HealContext healCxt)
    {
        this.gameObject = healCxt.attacker;
        this.target = target;
        this.skillProp = healCxt.skillProp;
        m_attacker_naked_ncp = healCxt.attackerNcp;
        m_effect_cp = healCxt.attackerEcp;
        m_effect_cp_p = healCxt.attackerEcpPercent;
        m_attackerLevel = healCxt.attackerLevel;
        m_attackerUID = healCxt.attackerUID;

        cureValue = 0;
        // The target's controllers are fetched here, so target must be non-null at construction
        // even though DoHeal checks for null later.
        m_t_psCtrl = target.GetPropController();
        m_t_combatCtrl = target.GetCombatController();
    }

    public void DoHeal()
    {
        DoHeal(1f);
    }

    public void DoHeal( float depth )
    {
        if (target == null || target.IsDead())
        {
            return;
        }

        if (target.GetPropController().GetBool("can_not_be_heal"))
        {
            target.GetAvatarController().FlowTextByID("flow_can_not_be_heal");
            return;
        }

        // The skill's and healer's e_cp_p percentages are applied first, then the flat e_cp
        // bonuses are added; extraProp is freed only after both steps.
        JsonTree attackerCp = JsonTree.AllocateJsonTree();
        attackerCp.prototype = m_attacker_naked_ncp;

        JsonTree extraProp = JsonTree.AllocateJsonTree();
        extraProp.AddNumberic(skillProp.GetSubJsonTree("e_cp_p"));
        extraProp.AddNumberic(m_effect_cp_p);
        attackerCp.AddByPercent(extraProp);

        attackerCp.AddNumberic(skillProp.GetSubJsonTree("e_cp"));
        attackerCp.AddNumberic(m_effect_cp);

        JsonTree.FreeJsonTree(extraProp);
        extraProp = null;

        JsonTree targetCp = m_t_combatCtrl.GetCombatProps();
        JsonTree targetEcp = m_t_psCtrl.GetSubJsonTree("e_cp");
        JsonTree targetEcp_p = m_t_psCtrl.GetSubJsonTree("e_cp_p");

        int level_attacker = m_attackerLevel;
        int level_target = m_t_psCtrl.GetInt("level");

        JsonTree formula = ConfigManager.formula;
        float heal_factor_1 = formula.GetFloat("heal_factor_1");
        float heal_factor_2 = formula.GetFloat("heal_factor_2");
        float heal_factor_3 = formula.GetFloat("heal_factor_3");
        float heal_factor_4 = formula.GetFloat("heal_factor_4");
        float heal_round_min = formula.GetFloat("heal_round_min");
        float heal_round_max = formula.GetFloat("heal_round_max");

        float healOutput = attackerCp.GetFloat("heal_output");
        float healInput = targetCp.GetFloat("heal_input");

        float attack = attackerCp.GetFloat("attack");
        float skill_heal_add = attackerCp.GetFloat("skill_heal_add");

        float attack_factor = attack * depth + skill_heal_add;
        // For example, heal_output 100, heal_input 0.2, factors 100, 1, 0.5 and 1, and healer
        // level 10 give 100*1.2/(100+100+10) ≈ 0.571. Then 1 + 0.571*0.5 ≈ 1.286, and with attack
        // 400, depth 1, skill_heal_add 0 and a roll of 1.0, cureValue is (int)(400*1.286) = 514.
        var healthFactor = healOutput * (1 + healInput) / (healOutput + heal_factor_1 + Mathf.Pow(level_attacker, heal_factor_4) * heal_factor_2);

        var totalHealOutput = 1 + healthFactor * heal_factor_3;
        var realHeal = Mathf.Max(totalHealOutput, 0f);
        // The cast truncates toward zero, and unlike damage there is no floor of 1.
        cureValue = (int)(attack_factor * (realHeal) * GlobalManager.combatRandom.Range(heal_round_min, heal_round_max));

        m_t_combatCtrl.HealHP(cureValue);
        CombatVerifyMgr.instance.PushCombatHeal(m_attackerUID, target.GetPropController().GetString("uid"), cureValue);

        JsonTree.FreeJsonTree(attackerCp);
        target.GetAvatarController().FlowTextByID("flow_cure", "+" + cureValue);
    }

    public static HealContext GetHealContext(AttackContext attackCxt)
    {
        HealContext cxt;
        FillHealContext(attackCxt, out cxt);
        return cxt;
    }

    /// <summary>
    /// Every HealContext field is assigned, as the out parameter requires, from the matching
    /// AttackContext field.
    /// </summary>
    public static void FillHealContext(AttackContext attackCxt, out HealContext healCxt)
    {
        healCxt.attackerUID = attackCxt.attackerUID;
        healCxt.attackerID = attackCxt.attackerID;
        healCxt.attacker = attackCxt.attacker;
        healCxt.attackerLevel = attackCxt.attackerLevel;
        healCxt.attackerNcp = attackCxt.attackerNakedNcp;
        healCxt.attackerEcp = attackCxt.effectEcp;
        healCxt.attackerEcpPercent = attackCxt.effectEcpPercent;
        healCxt.skillProp = attackCxt.skillProp;
        healCxt.camp = attackCxt.camp;
    }
}
