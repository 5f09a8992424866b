/*
 * Forbids skills of the configured attributes on the master for the effect's lifetime. It also
 * interrupts a skill being prepared or executed when that skill's attribute is among them.
 */
using UnityEngine;
using System.Collections.Generic;

public class ForbidSkillEffect : XObjectEffect
{
    List<int> m_skillAttrs;

    public ForbidSkillEffect(JsonTree prop)
        : base(prop)
    {

        this.m_skillAttrs = prop.GetIntList("skill_attr");
    }

    public override bool Start()
    {
        base.Start();

        string skillID = string.Empty;
        // Only the SkillExecute and SkillPrepare states carry a skill id; in any other state no
        // interruption is checked. LeanBack runs once for each matching list entry.
        var preState = this.m_master.GetBehaviorController().currentState;

        if (preState.name == "SkillExecute")
        {
            skillID = (preState as XSkillExecuteState).skillID;
        }
        else if (preState.name == "SkillPrepare")
        {
            skillID = (preState as XSkillPrepareState).skillID;
        }

        if (string.IsNullOrEmpty(skillID) == false)
        {
            var skillProp = ConfigManager.GetConfig("skill", skillID);
            var skill_attr = skillProp.GetEnum<SKILL_ATTRIBUTE>("skill_attr");
            foreach (var item in this.m_skillAttrs)
            {
                SKILL_ATTRIBUTE attr = (SKILL_ATTRIBUTE)item;
                if (skill_attr == attr)
                {
                    this.m_master.GetBehaviorController().LeanBack();
                }
            }
        }

        foreach (var item in this.m_skillAttrs)
        {
            this.m_master.GetCombatController().ForbidSkill((SKILL_ATTRIBUTE)item);
        }

        return true;
    }


    /// <summary>
    /// Lifts each listed attribute before the base stop, mirroring the loop in Start.
    /// </summary>
    public override void Stop()
    {
        foreach (var item in this.m_skillAttrs)
        {
            this.m_master.GetCombatController().UnForbidSkill((SKILL_ATTRIBUTE)item);
        }


        base.Stop();
    }

}
