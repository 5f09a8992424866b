/*
 * Keeps a state skill's effects on while HP meets the condition, and takes them off when it stops.
 * Start removes anything still applied and registers an HP listener that captures the condition
 * type and percent read at that moment. Each HP change then calls AddStateEffects or
 * RemoveStateEffect. m_isEffectStart stops a second add before a remove, and makes a remove do
 * nothing when nothing was added. heroEffects keeps each target's effect UIDs, so a remove takes
 * off exactly the effects this skill added.
 */
using UnityEngine;
using System.Collections.Generic;

/*
持续检测HP情况，如果符合条件，就持续施放一个状态性技能，直到条件不符合即结束

hp_condition_type : 1  当前血量高于 hp_condition_percent 
hp_condition_type : -1 当前血量低于 hp_condition_percent 

*/
public class HpConditionStateSkillObject : StateSkillObject
{
    public HpConditionStateSkillObject(CombatController ctrl, string skillID) : base(ctrl, skillID)
	{
	}

    /// <summary>
    /// Registers the HP listener on each Start. The effects are applied only when HP changes;
    /// Start itself only removes effects still applied from before.
    /// </summary>
    public override bool Start(Vector3 refPos)
    {
        RemoveStateEffect();
        m_isEffectStart = false;
        // Both values are read once per Start and captured by the listener.
        float condition = skillProp.GetFloat("hp_condition_type");
        float condition_percent = skillProp.GetFloat("hp_condition_percent");

        gameObject.GetEventController().SetEventListener("property_change.hp", null, (e)=>
            {
                int max_hp = gameObject.GetCombatController().GetMaxHP();
                int hp = gameObject.GetCombatController().GetHP();
                // Example with type 1 and percent 0.5 on max HP 1000: HP 600 gives 0.6 and adds
                // the effects, and HP 400 removes them.
                if (condition == 1f)
                {
                    if ((float)hp / (float)max_hp > condition_percent)
                    {
                        AddStateEffects();
                    }
                    else
                    {
                        RemoveStateEffect();
                    }
                }
                else if (condition == -1f)
                {
                    if ((float)hp / (float)max_hp < condition_percent)
                    {
                        AddStateEffects();
                    }
                    else
                    {
                        RemoveStateEffect();
                    }
                }
                else
                {
                    // For any other type, the effects are on only while the HP ratio exactly
                    // equals the percent.
                    if ((float)hp / (float)max_hp == condition_percent)
                    {
                        AddStateEffects();
                    }
                    else
                    {
                        RemoveStateEffect();
                    }
                }
            }
        );

        return true;
    }

    private bool m_isEffectStart = false;

    Dictionary<GameObject, List<string>> heroEffects = new Dictionary<GameObject, List<string>>();

    private void AddStateEffects()
    {
        if (m_isEffectStart)
            return;

        List<GameObject> targets;
        List<Vector3> grids;
        // Targets are found around Vector3.zero at the moment the condition is first met. Targets
        // that appear later are not added until a remove and a fresh add.
        XSkillExecuteState.FindTarget(gameObject, Vector3.zero, skillProp, out targets, out grids);


		//target info ( hard code!!!!!!) 
		JsonTree target_effect_data = skillProp.GetSubJsonTree("target_effect");

		foreach(GameObject hero in targets)
        {
            // One effect is created per "target_effect" entry per target, each taking its effect
            // ID from that entry's "id".
            foreach (var kv0 in target_effect_data)
            {
                JsonTree data = kv0.Value as JsonTree;

                //create effect
                JsonTree ps = new JsonTree();
                ps.SetObject("sender", gameObject);
                ps.SetString("effect_id", data.GetString("id"));
                ps.SetString("belong_skill_id", m_skillID);
                ps.SetInt("level", skillProp.GetInt("level"));
                ps.SetObject("master", hero);
                // target properties
                ps.SetSubJsonTree("skill_prop", skillProp);
                // sender properties
                ps.SetString("camp", m_combatCtrl.camp);
                ps.SetSubJsonTree("attacker_naked_ncp", m_combatCtrl.GetNakedCp());
                ps.SetInt("attacker_level", skillProp.GetInt("level", 1));
                ps.SetSubJsonTree("effect_ecp", m_combatCtrl.GetEcp());	
                ps.SetSubJsonTree("effect_ecp_p", m_combatCtrl.GetEcpPercent());
                ps.SetBool("not_flow_tip", true);
                ps.SetBool("must_be_hit", true);

                XEffect effect = EffectBuilder.CreateEffect(ps);
                // The UID comes from the target's own EffectController, which is where
                // RemoveStateEffect later removes it.
                string uid = hero.GetEffectController().AddEffect(effect);

                if (heroEffects.ContainsKey(hero) == false)
                    heroEffects.Add(hero, new List<string>());
                heroEffects[hero].Add(uid);
            }
        }

        m_isEffectStart = true;
    }

    private void RemoveStateEffect()
    {
        if (m_isEffectStart == false)
            return;

        foreach (var kv in heroEffects)
        {
            GameObject hero = kv.Key;
            // Effects on null or dead targets are not removed, but their UIDs are dropped by the
            // Clear below.
            if (hero != null 
                && GameObjectEx.IsDead(hero) == false)
            {
                var effectList = kv.Value;
                EffectController ec = hero.GetEffectController();
                foreach (var uid in effectList)
                {
                    ec.RemoveEffect(uid);
                }
            }
        }
        heroEffects.Clear();
        m_isEffectStart = false;
    }


}
