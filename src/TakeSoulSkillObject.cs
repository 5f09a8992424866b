/*
 * Action skill gated on a per-caster cap and on nearby corpses. The constructor loads the "effect"
 * config named by "condition_effect_id". IsCanUse blocks the skill when that config lists no
 * attach effect, or when the caster already has effect_count_limit of the first one. It also
 * blocks the skill when FindXObjectsByLineMode finds no corpse with the config's "radius" values
 * and effect_once_limit. After that, it defers to the base checks.
 */
using UnityEngine;
using System.Collections.Generic;


public class TakeSoulSkillObject : ActionSkillObject
{

    bool conditionOK = false;

    bool boundaryConditonOk;


    public TakeSoulSkillObject(CombatController ctrl, string skillID) : base(ctrl, skillID)
	{
        string configID = skillProp.GetString("condition_effect_id");
        m_effectCfg = ConfigManager.GetConfig("effect", configID);
	}   

    JsonTree m_effectCfg;

    public override bool IsCanUse()
    {
        List<string> attach_effect_ids = m_effectCfg.GetStringList("attach_effect_id");
        // With no attach effect configured, the skill is never usable.
        if (attach_effect_ids.Count == 0)
            return false;
        string attach_effect_id = attach_effect_ids[0];

        int limit = m_effectCfg.GetInt("effect_count_limit");
        int count = gameObject.GetEffectController().GetEffectCount(attach_effect_id);
        // Example: with a limit of 3 and 3 copies already on the caster, the skill is blocked.
        if (count >= limit)
            return false;

        // The first two entries of "radius" are passed as the two distance arguments below.
        List<int> open_list = m_effectCfg.GetIntList("radius");
        int effect_once_limit = m_effectCfg.GetInt("effect_once_limit"); //target num limit
        List<GameObject> targets =  GlobalManager.instance.FindXObjectsByLineMode(   gameObject.GetCombatController().camp, 
                                                                                    TARGET_CAMP.CORPSE,
                                                                                    gameObject.GetPosition(), 
                                                                                    open_list[0], 
                                                                                    open_list[1],
                                                                                    null,
                                                                                    effect_once_limit);

        if (targets.Count == 0)
            return false;

        return base.IsCanUse();
    }
}
