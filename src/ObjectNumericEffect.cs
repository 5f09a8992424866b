/*
 * Applies a numeric buff or debuff to the master on start and takes it back on stop, unless the
 * prop marks it forever. The amount comes from SkillNumericEffect's level-tier formula. Hp and
 * rage are written straight into the master's props, while every other type goes into the master's
 * e_cp or e_cp_p table and fires an event. Each change is also pushed to CombatVerifyMgr.
 */
using UnityEngine;

public class ObjectNumericEffect : XObjectEffect
{
    /// <summary>
    /// The tables returned by the master's GetEcp and GetEcpPercent at Start; AddValue writes into
    /// them.
    /// </summary>
    protected JsonTree m_effect_add;
    protected JsonTree m_effect_add_percent;

    public ObjectNumericEffect(JsonTree prop)
        : base(prop)
    {

    }

    public override bool Start()
    {
        // A missing or dead master rejects the effect before base Start runs, so nothing is
        // applied.
        if (this.m_master == null || GameObjectEx.IsDead(this.m_master))
        {
            return false;    
        }

        base.Start();
        this.m_effect_add = this.m_master.GetCombatController().GetEcp();
        this.m_effect_add_percent = this.m_master.GetCombatController().GetEcpPercent();

        this.AddValue(true);
        

        return true;
    }

    protected override void FlowTip()
    {
        if (this.m_prop.GetBool("not_flow_tip"))
        {
            return;
        }

        string numericType = this.m_prop.GetString("numeric_type");
        if (numericType == "blood_absorb")
        {
            GlobalManager.Assert(numericType == "blood_absorb");
        }

        if (m_prop.GetInt("buff_type", 1) == 2)
        {
            this.m_master.GetAvatarController().FlowBuffText(numericType, false);
        }
        else
        {
            this.m_master.GetAvatarController().FlowBuffText(numericType, true);
        }
    }

    protected void AddValue(bool add)
    {
        string numericType = this.m_prop.GetString("numeric_type");
        bool isDebuff = (m_prop.GetInt("buff_type", 1) == 2);
        bool isUnitPercent = this.m_prop.GetEnum<UNIT>("unit") == UNIT.PERCENT;
        float value = GetAddValue(this.m_prop, this.effect_level);

        //!isUnitPercent 向SkillNumeric靠近,常驻buff时有特殊处理
        float baseAdded = m_prop.GetFloat("base_percent_added");
        if (!isUnitPercent && baseAdded > 0f)
        {
            value += this.m_attackerNakedNcp.GetFloat(numericType) * baseAdded;
        }

        // Sign rules: applying gives +value, removing flips it, and a debuff (buff_type 2) flips
        // it again. A debuff of 50 therefore applies -50, and its removal gives +50.
        if (!add)
        {
            value = -value;
        }

        if (isDebuff)
        {
            value = -value;
        }

        // Hp and rage are applied once and never taken back on removal. A percent unit scales the
        // current value: 800 with 0.1 gives 880, or 720 as a debuff. The result is clamped at 0.
        if (numericType == "hp" || numericType == "rage")
        {
            // 常驻，服务器不加回来
            if (!add)
            {
                return;
            }

            float val = this.m_master.GetPropController().GetFloat(numericType);
            if (isUnitPercent)
            {
                val += val * value;
            }
            else
            {
                val += value;
            }

            this.m_master.GetPropController().SetFloat(numericType, Mathf.Max(0, val));
            CombatVerifyMgr.instance.PushCombatNumericEffect(this.effectID, this.m_attackerUID, this.m_master.GetPropController().GetString("uid"), numericType, Mathf.Max(0, val));
        }
        else
        {
            if (isUnitPercent)
            {
                // The verify push reports the value clamped at 0, so negative changes are pushed
                // as 0, while the table receives the signed value.
                CombatVerifyMgr.instance.PushCombatNumericEffect(this.effectID, this.m_attackerUID, this.m_master.GetPropController().GetString("uid"), "e_cp_p." + numericType, Mathf.Max(0f, value));
                this.m_effect_add_percent.AddFloat(numericType, value);
            }
            else
            {
                CombatVerifyMgr.instance.PushCombatNumericEffect(this.effectID, this.m_attackerUID, this.m_master.GetPropController().GetString("uid"), "e_cp." + numericType, Mathf.Max(0f, value));
                this.m_effect_add.AddFloat(numericType, value);
            }

            if (isUnitPercent)
            {
                this.m_master.GetEventController().FireEvent("e_cp_p." + numericType, JsonTree.Empty);
            }
            else
            {
                this.m_master.GetEventController().FireEvent("e_cp." + numericType, JsonTree.Empty);
            }
        }
    }    

    public override void Stop()
    {
        base.Stop();

        if (!this.m_prop.GetBool("forever"))
        {
            this.AddValue(false);
        }
    }

    public static float GetAddValue(JsonTree prop, int skillLevel)
    {
        return SkillNumericEffect.GetAddValue(prop, skillLevel);
    }
}
