/*
 * Recomputes combat formulas for two fixed check objects and compares them with the results stored
 * in the "check_result" config. Test enters the battle, creates both objects, then runs the
 * comparisons. The rate helpers in DamageObject are checked within a 0.0001 tolerance. Damage and
 * healing are applied for real through the base class's DoDamage and DoHeal, and the change in the
 * target's HP must fall between the expected value times the formula's round minimum and round
 * maximum.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TestCombatFormula : TestControllerBase
{
    [ContextMenu("Test")]
    void __Test()
    {
        StartCoroutine(Test());
    }

    public override IEnumerator Test()
    {
        yield return StartCoroutine(EnterBatteleState());
        // Must run before TestFormula, which reads m_aHero and m_bHero without checking them.
        yield return StartCoroutine(CreateHeros());
        yield return StartCoroutine(TestFormula());
    }

    IEnumerator CreateHeros()
    {
        // Both check objects are created under aPlayer from fixed config ids. The first becomes
        // the attacker, the second the target.
        Coroutine<GameObject> a = this.StartCoroutine<GameObject>(ObjectBuilder.instance.CreateXObjectAsync(aPlayer, JsonTree.Create("id","check_object_1")));
        yield return a.coroutine;
        m_aHero = a.Value;
        a = this.StartCoroutine<GameObject>(ObjectBuilder.instance.CreateXObjectAsync(aPlayer, JsonTree.Create("id","check_object_2")));
        yield return a.coroutine;
        m_bHero = a.Value;
    }

    IEnumerator TestFormula()
    {

        CombatController aHeroCombatCtrl = m_aHero.GetCombatController();
        CombatController bHeroCombatCtrl = m_bHero.GetCombatController();
        PropController aHeroPropCtrl = m_aHero.GetPropController();
        PropController bHeroPropCtrl = m_bHero.GetPropController();

        // Miss, critical and blood-absorb rates are computed against the target's level. Hp
        // recover, rage recover and heal upgrade use the attacker's own level.
        int aHeroLevel = aHeroPropCtrl.GetInt("level");
        int bHeroLevel = bHeroPropCtrl.GetInt("level");

        JsonTree checkResultCfg = ConfigManager.GetConfig("check_result");
        //检查miss率
        float missRate = DamageObject.GetMissRate(aHeroCombatCtrl.GetCombatProps().GetFloat("miss"), bHeroLevel);
        
        float expectMissRate = checkResultCfg.GetSubJsonTree("miss_rate").GetFloat("value");
        // Allows for floating-point drift: a difference of 0.0001 or more fails.
        XSmartBehaviour.Assert(Mathf.Abs(expectMissRate - missRate) < 0.0001);

        //检查回血率
         float hpRecoverRate = DamageObject.GetHpRecoverRate(aHeroCombatCtrl.GetCombatProps().GetFloat("hp_recover_value"), aHeroLevel);
         float expectHpRecoverRate = checkResultCfg.GetSubJsonTree("hp_recover_rate").GetFloat("value");
         XSmartBehaviour.Assert(Mathf.Abs(expectHpRecoverRate - hpRecoverRate) < 0.0001);
        //检查rage回复
         float rageRecoverRate = DamageObject.GetHpRecoverRate(aHeroCombatCtrl.GetCombatProps().GetFloat("rage_recover_value"), aHeroLevel);
        float expectRageRecoverRate = checkResultCfg.GetSubJsonTree("rage_recover_rate").GetFloat("value");
        XSmartBehaviour.Assert(Mathf.Abs(expectRageRecoverRate - rageRecoverRate) < 0.0001);
        //检查暴击率
        float criticalRate = DamageObject.GetCriticalRate(aHeroCombatCtrl.GetCombatProps().GetFloat("critical_attack"), bHeroLevel);
        {
            float expectValue = checkResultCfg.GetSubJsonTree("critical_rate").GetFloat("value");
            XSmartBehaviour.Assert(Mathf.Abs(criticalRate - expectValue) < 0.0001);
        }
         //检查吸血率
        float bloodAbsorbRate = DamageObject.GetBloodAbsorbRate(aHeroCombatCtrl.GetCombatProps().GetFloat("blood_absorb"), bHeroLevel);
        {
            float expectValue = checkResultCfg.GetSubJsonTree("blood_absorb_rate").GetFloat("value");
            XSmartBehaviour.Assert(Mathf.Abs(bloodAbsorbRate - expectValue) < 0.0001);
        }

        //检查治疗率
        float healUpgradeRate = DamageObject.GetHealUpgradeRate(aHeroCombatCtrl.GetCombatProps().GetFloat("heal_output"), aHeroLevel);
        {
            float expectValue = checkResultCfg.GetSubJsonTree("heal_upgrade_rate").GetFloat("value");
            XSmartBehaviour.Assert(Mathf.Abs(expectValue - healUpgradeRate) < 0.0001);
        }

        // Damage is read as maxHp minus the current HP, so the target must start at full HP.
        GameObjectComponentEx.GetCombatController(m_bHero).RestoreHP(true);
        int maxHp = bHeroCombatCtrl.GetMaxHP();
        //检查物理伤害 e_cp_percent = empty
        JsonTree physicalDamageCfg = checkResultCfg.GetSubJsonTree("physical_damage");
        float physicalDamageExpectValue = physicalDamageCfg.GetFloat("value");
        {
            // depth and skill_added come from the check config, so the expected value matches
            // those exact inputs.
            float depth = physicalDamageCfg.GetFloat("depth");
            float skill_added = physicalDamageCfg.GetFloat("skill_added");
            float physical_damage_round_min = ConfigManager.formula.GetFloat("physical_damage_round_min");
            float physical_damage_round_max = ConfigManager.formula.GetFloat("physical_damage_round_max");
            {
                // Both e_cp entries are left empty, so only skill_damage_add comes from the skill.
                var skillProp = JsonTree.Create("e_cp", JsonTree.Empty,
                                                "e_cp_p", JsonTree.Empty,
                                                "skill_damage_add", skill_added);
                // Repeats the hit until it lands as NORMAL or CRITICAL. Any other result type is
                // tried again without an HP check.
                while (true)
                {
                    var result = DoDamage(m_aHero, m_bHero, depth, DAMAGE_TYPE.PHYSICAL_ATTACK, skillProp);
                    int hp = bHeroCombatCtrl.GetHP();
                    if (result.type == DMG_RESULT.NORMAL)
                    {
                        // For example, with an expected value of 100 and rounds of 0.9 and 1.1, a
                        // normal hit must remove between 90 and 110 HP.
                        XSmartBehaviour.Assert(maxHp - hp >= physicalDamageExpectValue * physical_damage_round_min);
                        XSmartBehaviour.Assert(maxHp - hp <= physicalDamageExpectValue * physical_damage_round_max);
                        break;
                    }
                    else if (result.type == DMG_RESULT.CRITICAL)
                    {
                        // A critical hit uses the same bounds doubled, so 180 to 220 with those
                        // numbers.
                        XSmartBehaviour.Assert(maxHp - hp >= physicalDamageExpectValue * physical_damage_round_min * 2.0f);
                        XSmartBehaviour.Assert(maxHp - hp <= physicalDamageExpectValue * physical_damage_round_max * 2.0f);
                        break;
                    }
                }
            }
        }

        // Resets the target to full HP before the next check, because the HP-loss test assumes it
        // starts from maxHp.
        GameObjectComponentEx.GetCombatController(m_bHero).RestoreHP(true);
        //检查魔法伤害
        JsonTree magicalDamageCfg = checkResultCfg.GetSubJsonTree("magical_damage");
        float magicalDamageExpectValue = magicalDamageCfg.GetFloat("value");
        float magicalDepth = magicalDamageCfg.GetFloat("depth");
        float magicalSkillAdded = magicalDamageCfg.GetFloat("skill_added");
        float magical_damage_round_min = ConfigManager.formula.GetFloat("magical_damage_round_min");
        float magical_damage_round_max = ConfigManager.formula.GetFloat("magical_damage_round_max");
        {
            var skillProp = JsonTree.Create("e_cp", JsonTree.Empty,
                                            "e_cp_p", JsonTree.Empty,
                                            "skill_damage_add", magicalSkillAdded);
            // Magical damage is applied once, and the assertions below do not look at the result
            // type.
            var result = DoDamage(m_aHero, m_bHero, magicalDepth, DAMAGE_TYPE.MAGICAL_ATTACK, skillProp);
        }
        XSmartBehaviour.Assert(maxHp - bHeroCombatCtrl.GetHP() >= magicalDamageExpectValue * magical_damage_round_min);
        XSmartBehaviour.Assert(maxHp - bHeroCombatCtrl.GetHP() <= magicalDamageExpectValue * magical_damage_round_max);

        // Sets the target's HP to 0, so its HP after the heal equals the amount healed.
        GameObjectComponentEx.GetPropController(m_bHero).SetInt("hp", 0, false);
        //检查治疗
        JsonTree healCfg = checkResultCfg.GetSubJsonTree("heal");
        float healDepth = healCfg.GetFloat("depth");
        float healExpectValue = healCfg.GetFloat("value");
        float healSkillAdded = healCfg.GetFloat("skill_added");
        float heal_round_min = ConfigManager.formula.GetFloat("heal_round_min");
        float heal_round_max = ConfigManager.formula.GetFloat("heal_round_max");
        {
            var skillProp = JsonTree.Create("e_cp", JsonTree.Empty,
                                            "e_cp_p", JsonTree.Empty,
                                            "skill_damage_add", healSkillAdded);
            DoHeal(m_aHero, m_bHero, healDepth, skillProp);
        }
        // With an expected heal of 100 and rounds of 0.9 and 1.1, the HP must end between 90 and
        // 110.
        XSmartBehaviour.Assert(GameObjectComponentEx.GetCombatController(m_bHero).GetHP() >= heal_round_min * healExpectValue);
        XSmartBehaviour.Assert(GameObjectComponentEx.GetCombatController(m_bHero).GetHP() <= heal_round_max * healExpectValue);

        Debug.Log("test finish");
        yield break;
    }
}
