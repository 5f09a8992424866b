/*
 * Adds a level-scaled value to the e_cp or e_cp_p table under the effect prop's "prop" subtree on
 * start, and subtracts it on stop. Each change is reported to CombatVerifyMgr with the attacker's
 * uid. Its static GetAddValue is the level formula that ObjectNumericEffect and StealNumericEffect
 * also use.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SkillNumericEffect : XEffect
{
    protected JsonTree m_skillEffectAdd;
    protected JsonTree m_skillEffecAddPercent;

    public SkillNumericEffect(JsonTree prop)
        : base(prop)
    {
        JsonTree p = prop.GetSubJsonTree("prop");
        this.m_skillEffectAdd = p.GetSubJsonTree("e_cp");
        this.m_skillEffecAddPercent = p.GetSubJsonTree("e_cp_p");

        // Missing tables are logged, not thrown, so construction still completes.
        if (this.m_skillEffecAddPercent == null || this.m_skillEffectAdd == null)
        {
            GlobalManager.LogException(new Exception("skill effect e_cp or e_cp_p error."));
        }
    }

    protected virtual void AddValue(bool add)
    {
        string numericType = this.m_prop.GetString("numeric_type");
        bool isDebuff = (m_prop.GetInt("buff_type", 1) == 2);
        bool isUnitPercent = this.m_prop.GetEnum<UNIT>("unit") == UNIT.PERCENT;
        float value = GetAddValue(this.m_prop, this.effect_level);

        if (!add)
        {
            value = -value;
        }

        if (isDebuff)
        {
            value = -value;
        }

        string atkerUid = this.m_attacker.GetPropController().GetString("uid");
        if (isUnitPercent)
        {
            this.m_skillEffecAddPercent.AddFloat(numericType, value);
            CombatVerifyMgr.instance.PushCombatSkillNumericEffect(this.effectID, atkerUid, "e_cp_p." + numericType, value);
        }
        else
        {
            this.m_skillEffectAdd.AddFloat(numericType, value);
            CombatVerifyMgr.instance.PushCombatSkillNumericEffect(this.effectID, atkerUid, "e_cp." + numericType, value);
        }
    }
 

    public override bool Start()
    {
        base.Start();

        this.AddValue(true);

        return true;
    }

    public override void Stop()
    {
        // Reverses the value only while STARTED, so a Stop in any other state subtracts nothing.
        if (this.state != XEffect.STATE.STARTED)
        {
            return;
        }

        this.AddValue(false);

        base.Stop();
    }

    /// <summary>
    /// True when the list has at least two entries and the level is at least the first one. The
    /// caller applies the upper bound through Mathf.Min.
    /// </summary>
    static protected bool IsLevelInRange(JsonTree prop, string name, int level)
    {
        List<int> range = prop.GetIntList(name);

        if (range.Count < 2)
        {
            return false;
        }

        return level >= range[0];
    }
        
    // 为了兼容过去的角色卡片计算
    public static float GetSkillEffectValue(JsonTree effectProp, int level)
    {
        return GetAddValue(effectProp, level);
    }

    /// <summary>
    /// Returns the base value plus, for each tier from 1 to 9 in order, grow × the levels that tier
    /// covers. With base 10, tier 1 [1,10] grow 2 and tier 2 [11,20] grow 3, level 15 gives 10 +
    /// 2×10 + 3×5 = 45 and level 5 gives 10 + 2×5 = 20. The loop stops at the first tier whose list
    /// isn't two entries or whose start exceeds the level.
    /// </summary>
    public static float GetAddValue(JsonTree effectProp, int skillLevel)
    {
        float value = effectProp.GetFloat("base_value_added");
        float cpAdded = value;

        for (int i = 1; i < 10; ++i)
        {
            string skillRangeName = "value_added_range_" + i;
            string incrementName = "value_added_range_" + i + "_grow";
            List<int> range = effectProp.GetIntList(skillRangeName);
            if (range.Count != 2)
            {
                break;
            }

            if (IsLevelInRange(effectProp, skillRangeName, skillLevel))
            {
                int level = Mathf.Min(skillLevel, range[1]) - range[0] + 1;
                cpAdded += (effectProp.GetFloat(incrementName) * level);    
            }
            else
            {
                break;
            }
        }

        return cpAdded;
    }

}
