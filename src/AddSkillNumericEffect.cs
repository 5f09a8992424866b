/*
 * Attaches a sub-effect to one of the master's skills when started and removes it on stop, unless
 * the config marks it forever. Start stops itself and fails for a missing or dead master.
 * Otherwise AddEffect(true) records the skill ID and the UID returned by the skill object, and
 * AddEffect(false) needs that UID to remove the same sub-effect.
 */
using UnityEngine;

/// [PERMANENT_EFFECT]
///@file  AddSkillNumericsEffect.cs
///@brief 永久增加技能的某个属性的效果
///
public class AddSkillNumericEffect : XObjectEffect
{
    float oldValue;
    string m_skillID;
    string m_effectUID = string.Empty;

    public AddSkillNumericEffect(JsonTree prop)
        : base(prop)
    {

    }

    public override bool Start()
    {
        base.Start();

        if (m_master == null || m_master.IsDead())
        {
            Stop();
            return false;
        }

        AddEffect(true);

        return true;
    }


    void AddEffect(bool change)
    {
        if (change)
        {
            m_skillID = m_prop.GetString("skill_id");
            SkillObject obj = m_master.GetCombatController().GetSkillObject(m_skillID);
            m_effectUID = obj.AddEffect(m_attacker,m_belongSkillID, m_skillProp.GetInt("level"),m_prop.GetString("effect_id"));

        }
        else
        {
            SkillObject obj = m_master.GetCombatController().GetSkillObject(m_skillID);
            obj.RemoveEffect(m_effectUID);
        }
    }

    public override void Stop()
    {
        // m_skillID is set only once AddEffect(true) has run, so the null check skips removal when
        // Start bailed out early.
        if (m_master != null && !m_master.IsDead() && m_skillID!= null && !m_prop.GetBool("forever"))
        {
            AddEffect(false);
        }

        base.Stop();
    }
}
