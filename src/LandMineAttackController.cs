/*
 * Runs a landmine attack. StartAttack reads the mine's settings from the skill properties and
 * schedules a fixed number of pulses spread over the keep time, and each pulse passes every object
 * found in range around the start position to DoDamage. DoDamage damages or heals each object
 * depending on its camp and adds the results to m_damageVal and m_healVal. SmartUpdate, once
 * StartSmartUpdate has begun it, adds the configured effects to objects that enter range and
 * removes them from objects that leave. m_lastTargets holds the effects for objects in range, and
 * AttackEnd marks the state END, strips those effects and destroys the mine's game object.
 */
using System.Collections.Generic;
using UnityEngine;

public class LandMineAttackController : AttackController
{
    public LandMineAttackController()
    {
        m_waitInterval = 0.5f;
    }

    /// <summary>
    /// Maps each object currently in range to the non-empty effect IDs that EffectBuilder returned
    /// for it. SmartUpdate and RemoveAllEffect use these IDs to remove the same effects later.
    /// </summary>
    private Dictionary<GameObject, List<string>> m_lastTargets = new Dictionary<GameObject, List<string>>();
    private List<string> m_landmineEffectIDs;
    /// <summary>
    /// Only the first two entries are read, as the two range arguments of FindXObjectsByLineMode,
    /// so the list needs at least two entries.
    /// </summary>
    private List<int> m_landmineRange;
    private float m_landmineKeepTime;
    private int m_landmineAttackCount;
    private float m_landmineDepth;
    private TARGET_CAMP m_landmineCamp;
    protected int m_damageVal;
    protected int m_healVal;

    public override void StartAttack()
    {
        // Resets the tracked targets and both totals so nothing from an earlier run is carried
        // into this one.
        m_lastTargets.Clear();
        m_damageVal = 0;
        m_healVal = 0;

        var skillProp = attackCxt.skillProp;
        var executeType = skillProp.GetString("execute_type");

        var attackerNakedNcp = attackCxt.attackerNakedNcp;
        var targets = attackCxt.targets;
        var attacker = attackCxt.attacker;

        m_landmineRange = skillProp.GetIntList("landmine_range");
        m_landmineKeepTime = skillProp.GetFloat("landmine_keep_time");
        m_landmineAttackCount = skillProp.GetInt("landmine_attack_count");
        m_landmineDepth = skillProp.GetFloat("landmine_depth");
        m_landmineEffectIDs = skillProp.GetStringList("landmine_effect_ids");
        m_landmineCamp = skillProp.GetEnum<TARGET_CAMP>("landmine_camp");

        // The pulse closures capture this position once, so pulses keep hitting around the start
        // point even if the mine moves. SmartUpdate reads the position again on each call.
        var curPostion = GameObjectEx.GetPosition(gameObject);

        // Pulses fire at 0, T/N, 2T/N and so on. For example, keep time 3 and count 3 give pulses
        // at 0, 1 and 2 seconds. With a count of 0 the loop never runs, so the division result
        // goes unused.
        var internal_time = m_landmineKeepTime / m_landmineAttackCount;
        for (int current = 0; current < m_landmineAttackCount; current++)
        {
            DelayCall(internal_time * current, e =>
            {
                var tg = GlobalManager.instance.FindXObjectsByLineMode(attackCxt.camp, m_landmineCamp, curPostion, m_landmineRange[0], m_landmineRange[1]);
                foreach (var currentTarget in tg)
                {
                    DoDamage(currentTarget, m_landmineDepth);
                }
            });
        }

        StartSmartUpdate();
    }

    override protected void SmartUpdate()
    {
        // After AttackEnd sets END, this return stops the update from adding new effects once they
        // have been removed.
        if (m_state == STATE.END)
        {
            return;
        }

        base.SmartUpdate();

        var skillProp = attackCxt.skillProp;

        // With no effect IDs configured, target tracking is skipped and m_lastTargets stays empty.
        if (m_landmineEffectIDs.Count > 0)
        {
            var curPostion = GameObjectEx.GetPosition(gameObject);

            var tg = GlobalManager.instance.FindXObjectsByLineMode(attackCxt.camp, m_landmineCamp, curPostion, m_landmineRange[0], m_landmineRange[1]);
            var newTargets = new Dictionary<GameObject, List<string>>();
            foreach (var currentTarget in tg)
            {
                // A newly entered object gets each configured effect once, and only non-empty
                // returned IDs are kept for later removal.
                if (!m_lastTargets.ContainsKey(currentTarget))
                {
                    newTargets.Add(currentTarget, new List<string>());
                    foreach (var effectID in m_landmineEffectIDs)
                    {
                        var ef = EffectBuilder.AddXObjectEffect(attackCxt.attacker, currentTarget, attackCxt, effectID);
                        if (!string.IsNullOrEmpty(ef))
                        {
                            newTargets[currentTarget].Add(ef);
                        }
                    }
                }
                else
                {
                    // The entry moves out of m_lastTargets, so after this loop m_lastTargets holds
                    // only objects that left range.
                    newTargets.Add(currentTarget, m_lastTargets[currentTarget]);
                    m_lastTargets.Remove(currentTarget);
                }
            }

            foreach (var targetList in m_lastTargets)
            {
                var effectList = targetList.Value;
                var tgg = targetList.Key;
                foreach (var effectItem in effectList)
                {
                    // Effects are removed only from objects that still exist and are alive.
                    if (tgg != null && !GameObjectEx.IsDead(tgg))
                    {
                        tgg.GetEffectController().RemoveEffect(effectItem);
                    }
                }
            }
            // Objects still in range keep their existing effects, because their lists were carried
            // over unchanged.
            m_lastTargets = newTargets;
        }
    }

    protected virtual void DoDamage(GameObject go, float depth)
    {
        //技能的所有属性(由天赋修正后的)
        var skillProp = attackCxt.skillProp;

        //攻击者
        var attacker = attackCxt.attacker;

        //攻击者的属性(不含buff修正的值)
        var nakedProp = attackCxt.attackerNakedNcp;

        //攻击者等级
        var attackerLevel = attackCxt.attackerLevel;

        var damageType = skillProp.GetEnum<DAMAGE_TYPE>("damage_type");

        // Pure damage types skip objects in the attacker's own camp, and zero results are not
        // added to the total.
        if (damageType == DAMAGE_TYPE.MAGICAL_ATTACK || damageType == DAMAGE_TYPE.PHYSICAL_ATTACK)
        {
            if (go.GetCombatController().camp == attackCxt.camp)
            {
                return;
            }

            var result = CombatController.DoDamage(go, attackCxt.GetDamageContext(), depth);
            if (result.value != 0)
            {
                m_damageVal += (int)result.value;
            }
        }
        else if (damageType == DAMAGE_TYPE.HEAL)
        {
            if (go.GetCombatController().camp != attackCxt.camp)
            {
                return;
            }

            var result = CombatController.DoHeal(go, attackCxt.GetHealContext(), depth);
            m_healVal += result.cureValue;

        }
        else if (damageType == DAMAGE_TYPE.PHYSICAL_AND_HEAL ||
                 damageType == DAMAGE_TYPE.MAGICAL_AND_HEAL)
        {
            if (go.GetCombatController().camp != attackCxt.camp)
            {
                var result = CombatController.DoDamage(go, attackCxt.GetDamageContext(), depth);
                if (result.value != 0)
                {
                    m_damageVal += (int)result.value;
                }

            }
            else
            {
                var result = CombatController.DoHeal(go, attackCxt.GetHealContext(), depth);
                m_healVal += result.cureValue;
            }
        }
    }

    protected override void AttackEnd()
    {
        // END is set first so that any later SmartUpdate call returns early instead of re-adding
        // effects.
        m_state = STATE.END;

        RemoveAllEffect();
        OnDisable();
        UnityEngine.Object.Destroy(gameObject);
    }

    /// <summary>
    /// Uses the same removal rule as SmartUpdate, but leaves the map itself unchanged.
    /// </summary>
    protected void RemoveAllEffect()
    {
        foreach (var targetList in m_lastTargets)
        {
            var effectList = targetList.Value;
            var tgg = targetList.Key;
            foreach (var effectItem in effectList)
            {
                if (tgg != null && !GameObjectEx.IsDead(tgg))
                {
                    tgg.GetEffectController().RemoveEffect(effectItem);
                }
            }
        }
    }

    #region Debug
    /// <summary>
    /// Draws a yellow sphere of radius 0.5 at the mine in the editor, plus unit rays along its
    /// forward (blue), up (green) and right (red) axes.
    /// </summary>
    void OnDrawGizmos()
    {
        Gizmos.color = XColorTable.NameToColor("yellow");
        Gizmos.DrawSphere(this.transform.position, 0.5f);

        Gizmos.color = Color.blue;
        Gizmos.DrawRay(this.transform.position, this.transform.forward * 1.0f);

        Gizmos.color = Color.green;
        Gizmos.DrawRay(this.transform.position, this.transform.up * 1.0f);

        Gizmos.color = Color.red;
        Gizmos.DrawRay(this.transform.position, this.transform.right * 1.0f);
    }
    #endregion
}
