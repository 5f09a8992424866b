/*
 * State skill that, on Start, puts a "forever" effect on every target found, one for each
 * "target_effect" entry. Each effect carries the caster's id, uid, camp and combat properties. The
 * effects are not tracked by this class, so nothing here removes them. The shown Start returns
 * true in every case.
 */
using UnityEngine;
using System.Collections.Generic;

public class StateSkillObject : SkillObject
{
    public StateSkillObject(CombatController ctrl, string skillID) : base(ctrl, skillID)
	{}

    public override bool Start (Vector3 refPos)
	{
		//propserty
		string attacker_id = m_propCtrl.GetString("id");
		string attacker_uid = m_propCtrl.GetString("uid");

		//find target
		List<GameObject> targets;
		List<Vector3> grids;
		// Targets are searched around Vector3.zero, and the grids result is not used.
		XSkillExecuteState.FindTarget(gameObject, Vector3.zero, skillProp, out targets, out grids);


		//target info ( hard code!!!!!!) 
		JsonTree target_effect_data = skillProp.GetSubJsonTree("target_effect");

		// For example, 3 targets and 2 "target_effect" entries create 6 effects.
		foreach(GameObject target in targets)
		{
			foreach(var kv in target_effect_data)
			{
				JsonTree data = kv.Value as JsonTree;

				//create effect
				JsonTree ps = new JsonTree();
				ps.SetObject("sender", gameObject);
				ps.SetString("effect_id", data.GetString("id"));
				ps.SetString("belong_skill_id", m_skillID);
				ps.SetInt("level", skillProp.GetInt("level"));
				ps.SetObject("master", target);
				ps.SetString("attacker_id", attacker_id);
				ps.SetString("attacker_uid", attacker_uid);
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
				ps.SetBool("forever", true);
				XEffect effect = EffectBuilder.CreateEffect(ps);
                target.GetEffectController().AddEffect(effect);
			}
		}





		return true;
	}
}
