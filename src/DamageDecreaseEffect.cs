/*
 * Reduces the physical or magical damage taken by the master, chosen by numeric_type, by listening
 * to the damage_modify event for the effect's lifetime. The constructor fixes the reduction amount
 * from the level-scaled config value. In limited mode that amount works as a pool that each hit
 * drains; in unlimited mode every matching hit is cut by the full amount. Each reduced hit shows
 * absorb or block floating text.
 */
using UnityEngine;

///@file  DamageDecreaseEffect.cs
///@brief 永久递减st方伤害,属性：减免伤害不上限（是否为无限减免伤害） 减伤值 减免类型（魔法或者物理）
///@class DamageDecreaseEffect
///@brief DamageDecreaseEffect
///
public class DamageDecreaseEffect : XObjectEffect
{
    protected float m_decreaseValue = 0;
    protected bool m_isDecreaseHasNotLimit = false;
    public DamageDecreaseEffect(JsonTree prop)
        : base(prop)
    {
        const bool c_isDecreaseHasNotLimit = true;
        m_decreaseValue = ObjectNumericEffect.GetAddValue(m_prop, effect_level);
        // A true is_decrease_has_not_limit selects unlimited mode, in which the amount is never
        // reduced.
        m_isDecreaseHasNotLimit = (m_prop.GetBool("is_decrease_has_not_limit") == c_isDecreaseHasNotLimit);
    }

    public override bool Start()
    {
        base.Start();
        m_master.GetEventController().SetEventListener("damage_modify", null, DoDamageDecrease);
        
        return true;
    }
    public void DoDamageDecrease(XEvent xev)
    {
        // Once a limited pool is drained to 0, later hits pass through untouched while the
        // listener stays registered.
        if (m_decreaseValue <= 0f)
        {
            return;
        }
        DamageCalContext context = xev.ps.GetObject("damage_result") as DamageCalContext;
        string numericType = m_prop.GetString("numeric_type");
        if ((numericType == "physical_decrease_damage" && context.damageType == DAMAGE_TYPE.PHYSICAL_ATTACK)
            || (numericType == "magical_decrease_damage" && context.damageType == DAMAGE_TYPE.MAGICAL_ATTACK))
        {
            float absorbValue = 0f;
            // Example with a pool of 50: a hit of 30 is absorbed fully and leaves 20 in the pool.
            // A later hit of 30 is cut to 10, and the pool falls to 0.
            if (context.value < m_decreaseValue)
            {
                absorbValue = context.value;
                context.value = 0f;
            }
            else
            {
                absorbValue = m_decreaseValue;
                context.value = context.value - m_decreaseValue;
            }
            if (!m_isDecreaseHasNotLimit)
            {
                m_decreaseValue -= absorbValue;
                if (m_decreaseValue < 0f)
                {
                    m_decreaseValue = 0f;
                }
            }
            if (!m_isDecreaseHasNotLimit)
            {
                if (numericType == "physical_decrease_damage")
                {
                    m_master.GetAvatarController().FlowTextByID("flow_absorb_physical_dmg", string.Empty);
                }
                else
                {
                    m_master.GetAvatarController().FlowTextByID("flow_absorb_magic_dmg", string.Empty);
                }
            }
            else
            {
                if (numericType == "physical_decrease_damage")
                {
                    m_master.GetAvatarController().FlowTextByID("flow_block_physical_dmg", string.Empty);
                }
                else
                {
                    m_master.GetAvatarController().FlowTextByID("flow_block_magic_dmg", string.Empty);
                }
            }
        }       
    }
    public override void Stop()
    {
        base.Stop();
        // Removes the same handler that Start registered, so damage no longer passes through this
        // effect.
        m_master.GetEventController().RemoveEventListener("damage_modify", null, DoDamageDecrease);
    }
    public override void Update()
    {
        if (state != XEffect.STATE.STARTED)
        {
            return;
        }
        if (m_isDecreaseHasNotLimit && m_decreaseValue <= 0f)
        {
            Stop();
            return;
        }

        base.Update();
    }
}
