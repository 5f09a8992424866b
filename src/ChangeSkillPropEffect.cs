/*
 * Overwrites one numeric field of a master's skill config with a level-scaled value while the
 * effect runs, and writes the saved prior value back on stop. Start stops at once for a missing or
 * dead master. ChangeSkillProp(true) saves the old value in oldValue before writing, and
 * ChangeSkillProp(false) restores it, but Stop skips the restore if the master is dead by then.
 */
using UnityEngine;

/// [STATIC_EFFECT]
///@file  ChangeSkillPropEffect.cs
///@brief ChangeSkillPropEffect 修改技能的属性值
///

public class ChangeSkillPropEffect : XObjectEffect
{
    float oldValue;

    public ChangeSkillPropEffect(JsonTree prop)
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

        ChangeSkillProp(true);

        return true;
    }


    void ChangeSkillProp(bool change)
    {
        if (change)
        {
            float addvalue = ObjectNumericEffect.GetAddValue(m_prop, effect_level);
            JsonTree skillProp = m_master.GetCombatController().GetSkillProp(m_prop.GetString("skill_id"));

            if (skillProp != null)
            {
                string numeric_type = m_prop.GetString("numeric_type");

                oldValue = skillProp.GetFloat(numeric_type);
                // The field is replaced, not incremented: with an old value of 10 and addvalue 3,
                // the skill reads 3 until it is restored.
                skillProp.SetFloat(numeric_type, addvalue);
            }
            else
            {
                Debug.LogError("fail to find skill " + m_prop.GetString("skill_id"));
            }
        }
        else
        {
             //恢复默认属性
            JsonTree skillProp = m_master.GetCombatController().GetSkillProp(m_prop.GetString("skill_id"));
            string numeric_type = m_prop.GetString("numeric_type");

            if (skillProp != null)
            {
                skillProp.SetFloat(numeric_type, oldValue);
            }
            else
            {
                Debug.LogError("fail to find skill " + m_prop.GetString("skill_id"));
            }

        }
    }

    public override void Stop()
    {
        if ((m_master != null && !m_master.IsDead()))
        {
            ChangeSkillProp(false);
        }

        base.Stop();
    }

}
