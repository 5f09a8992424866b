/*
 * Holds three unit effects built from a JSON prop, each acting on its master unit.
 * DamageGenerateEffect pulses damage and/or healing on the units around the master a set number of
 * times. The other two register a "damage_modify" listener on the master in Start and remove it in
 * Stop, using the same method. While the effect runs, each listener shrinks the value of the
 * DamageCalContext passed with the event in place. DamagePercentDecreaseEffect cuts it by a
 * percent. DamageToHpEffect absorbs part of it into a pool and heals the master for a share of
 * what it absorbed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Fires m_count pulses spaced over keep_time. Each pulse looks up the units around the master and
/// damages or heals them according to damage_type. It stops once the count runs out or the master
/// is gone or dead at pulse time.
/// </summary>
public class DamageGenerateEffect : XObjectEffect
{
    protected string m_fxID;
    /// <summary>
    /// Pulses still to fire; decremented once per pulse.
    /// </summary>
    protected int m_count;
    protected float m_intervalTime;
    protected float m_depth;
    /// <summary>
    /// The "radius" list is read as two entries, [0] and [1], which are passed to
    /// FindXObjectsByLineMode, so it needs at least two values.
    /// </summary>
    protected List<int> m_range;
    protected DAMAGE_TYPE m_damageType;

    /// <summary>
    /// Starts at 0, so the first pulse comes on the first started Update.
    /// </summary>
    private float m_nextTime;
    public DamageGenerateEffect(JsonTree prop)
        : base(prop)
    {
        // Depth defaults to 1 and is handed unchanged to every DoDamage and DoHeal call.
        m_depth = m_prop.GetFloat("depth", 1);
        m_count = m_prop.GetInt("count");
        m_fxID = m_prop.GetString("fx_id");
        m_range = m_prop.GetIntList("radius");
        m_damageType = m_prop.GetEnum<DAMAGE_TYPE>("damage_type");
        m_nextTime = 0;
        // Spreads the pulses evenly, e.g. keep_time 3 and count 3 give an interval of 1, so pulses
        // fall at times 0, 1 and 2.
        m_intervalTime = keep_time / m_count;
    }

    protected Vector3 pos
    {
        get
        {
            // Read on each use, so every pulse is centred on wherever the master stands at that
            // moment.
            return m_master.GetPosition();
        }
    }

    public override void Update()
    {
        if (state != STATE.STARTED)
        {
            return;
        }

        if (GetTime() >= m_nextTime)
        {
            // The master is checked only when a pulse is due; between pulses a dead master is not
            // noticed.
            if (m_master == null || m_master.IsDead())
            {
                Stop();
                return;
            }
            // The next pulse is timed from now, not from the previous schedule, so a late frame
            // pushes every later pulse back.
            m_nextTime = GetTime() + m_intervalTime;
            --m_count;
            // Units of both camps are returned; the camp checks below decide who is damaged and
            // who is healed.
            List<GameObject> units = GlobalManager.instance.FindXObjectsByLineMode(m_master.GetCombatController().camp, TARGET_CAMP.ENEMY_AND_SELF_TREAM, pos, m_range[0], m_range[1]);

            // The hit effect is spawned once per pulse at the master's position, not once per
            // unit.
            string hitFxId = m_prop.GetString("hit_fx_id");
            if (!string.IsNullOrEmpty(hitFxId))
            {
                var ps = JsonTree.AllocateJsonTree();
                ps.SetString("fx_id", hitFxId);
                ps.SetObject("src_pos", pos);
                ps.SetObject("sender", m_attacker);
                ObjectBuilder.CreateFxEffect(ps);
            }

            // Attack types damage only units outside the effect's camp.
            if (m_damageType == DAMAGE_TYPE.MAGICAL_ATTACK || m_damageType == DAMAGE_TYPE.PHYSICAL_ATTACK)
            {
                foreach (var go in units)
                {
                    if(go.GetCombatController().camp != m_camp)
                       DoDamage(go);
                }
            }
            else if (m_damageType == DAMAGE_TYPE.HEAL)
            {
                // HEAL heals only units of the effect's own camp.
                foreach (var go in units)
                {
                    if (go.GetCombatController().camp == m_camp)
                        DoHeal(go);
                }
            }
            else if (m_damageType == DAMAGE_TYPE.PHYSICAL_AND_HEAL || m_damageType == DAMAGE_TYPE.MAGICAL_AND_HEAL)
            {
                // Mixed types damage enemies and heal allies in the same pulse. With NONE no unit
                // is touched, but the pulse still counts down.
                foreach (var go in units)
                {
                    var cc = go.GetCombatController();
                    if (cc.camp != m_camp)
                        DoDamage(go);
                    else
                        DoHeal(go);
                }
            }
        }

        // Checked on every started Update, so the effect stops right after its last pulse.
        if (m_count <= 0)
        {
            Stop();
        }
    }

    /// <summary>
    /// Builds the heal from the attacker values the effect holds. Unlike DoDamage, it sets no
    /// damage type.
    /// </summary>
    private void DoHeal(GameObject go)
    {
        HealContext cxt = new HealContext();
        cxt.attackerUID = m_attackerUID;
        cxt.attackerID = m_attackerID;
        cxt.attacker = m_attacker;
        cxt.attackerLevel = m_attackerLevel;
        cxt.attackerNcp = m_attackerNakedNcp;
        cxt.camp = m_camp;
        cxt.attackerEcp = m_attackerEcp;
        cxt.attackerEcpPercent = m_attackerEcpPercent;
        cxt.skillProp = m_skillProp;
        CombatController.DoHeal(go, cxt, m_depth);
    }

    private void DoDamage(GameObject go)
    {
        DamageContext cxt = new DamageContext();
        cxt.attackerUID = m_attackerUID;
        cxt.attackerID = m_attackerID;
        cxt.attacker = m_attacker;
        cxt.attackerLevel = m_attackerLevel;
        cxt.attackerNcp = m_attackerNakedNcp;
        cxt.camp = m_camp;
        cxt.damageType = m_damageType;
        cxt.attackerEcp = m_attackerEcp;
        cxt.attackerEcpPercent = m_attackerEcpPercent;
        cxt.skillProp = m_skillProp;
        cxt.directDmgValue = -1;
        CombatController.DoDamage(go, cxt, m_depth);
    }
}

public class DamagePercentDecreaseEffect : XObjectEffect
{
    protected float m_decreasePercent;
    public DamagePercentDecreaseEffect(JsonTree prop)
        : base(prop)
    {
        // The percent is worked out once, at the effect's level, when the effect is built.
        m_decreasePercent = ObjectNumericEffect.GetAddValue(m_prop, effect_level);
    }

    public override bool Start()
    {
        base.Start();
        m_master.GetEventController().SetEventListener("damage_modify", null, DoDamageDecrease);
        return true;
    }

    public void DoDamageDecrease(XEvent xev)
    {
        DamageCalContext dmgcntx = xev.ps.GetObject("damage_result") as DamageCalContext;
        // Only "physical_decrease_damage" and "magical_decrease_damage" act, and each applies only
        // to its own damage type.
        string type = m_prop.GetString("numeric_type");
        if (type != "physical_decrease_damage" && type != "magical_decrease_damage")
        {
            return;
        }
        if (type == "physical_decrease_damage" && dmgcntx.damageType != DAMAGE_TYPE.PHYSICAL_ATTACK)
        {
            return;
        }
        if (type == "magical_decrease_damage" && dmgcntx.damageType != DAMAGE_TYPE.MAGICAL_ATTACK)
        {
            return;
        }
        // Clamp caps the factor at 1 so a negative percent never raises damage; a percent above 1
        // gives a factor of 0, e.g. 1.5 turns 100 damage into 0.
        dmgcntx.value *= Mathf.Clamp(1 - m_decreasePercent, 0, 1);

        // Below 1 the hit is only reduced and shown as absorbed. At 1 or more it drops to 0 and is
        // shown as blocked. For example, 0.3 turns 100 into 70 (absorb), and 1 turns 100 into 0
        // (block).
        if (m_decreasePercent < 1)
        {
            if (type == "physical_decrease_damage")
            {
                   (m_master.GetAvatarController()).FlowTextByID("flow_absorb_physical_dmg");
            }
            else
                   (m_master.GetAvatarController()).FlowTextByID("flow_absorb_magic_dmg");
        }
        else
        {
            if (type == "physical_decrease_damage")
            {
                   (m_master.GetAvatarController()).FlowTextByID("flow_block_physical_dmg");
            }
            else
                   (m_master.GetAvatarController()).FlowTextByID("flow_block_magic_dmg");
        }
    }
    public override void Stop()
    {
        base.Stop();
        m_master.GetEventController().RemoveEventListener("damage_modify", null, DoDamageDecrease);
    }
}

/// <summary>
/// Absorbs damage into a pool of m_decreaseValue and heals the master for m_percent of each
/// absorbed amount. A limited pool shrinks with each hit and ends the effect once it is empty.
/// </summary>
public class DamageToHpEffect : XObjectEffect
{
    private float m_decreaseValue;
    private float m_percent;
    private bool m_isDecreaseDamageLimit;
    private XEventHandler m_handler;

    public DamageToHpEffect(JsonTree prop)
        : base(prop)
    {
        m_decreaseValue = ObjectNumericEffect.GetAddValue(m_prop, effect_level);
        // Defaults to a limited pool; when false, up to m_decreaseValue is taken from every hit
        // without the pool ever shrinking.
        m_isDecreaseDamageLimit = m_prop.GetBool("is_decrease_damage_limit", true);
        m_percent = m_prop.GetFloat("percent");
    }

    public override bool Start()
    {
        base.Start();
        m_master.GetEventController().SetEventListener("damage_modify", null, DoDamageDecrease);
        return true;
    }

    public void DoDamageDecrease(XEvent xev)
    {
        // A pool that is empty or not positive leaves the damage as it is.
        if (m_decreaseValue <= 0)
            return;
        DamageCalContext dmgcntx = (DamageCalContext)xev.ps.GetObject("damage_result");
        // "damage_to_hp" takes any damage type, while the physical and magical variants act only
        // on their own type.
        string type = m_prop.GetString("numeric_type");
        if (type == "physical_damage_to_hp" && dmgcntx.damageType != DAMAGE_TYPE.PHYSICAL_ATTACK)
        {
            return;
        }
        if (type == "magical_damage_to_hp" && dmgcntx.damageType != DAMAGE_TYPE.MAGICAL_ATTACK)
        {
            return;
        }
        if (type != "damage_to_hp" && type != "physical_damage_to_hp" && type != "magical_damage_to_hp")
        {
            return;
        }

        float decreaseAmount = 0;
        int addHp = 0;
        // Pool 50 with percent 0.5: a hit of 30 becomes 0, heals 15 and leaves 20 in the pool; a
        // following hit of 40 becomes 20, heals 10 and empties the pool.
        if (dmgcntx.value < m_decreaseValue)
        {
            decreaseAmount = dmgcntx.value;
            // Convert.ToInt32 rounds to the nearest whole number, with halves going to the even
            // one, so 12.5 gives 12.
            addHp = Convert.ToInt32(dmgcntx.value * m_percent);
            dmgcntx.value = 0;
        }
        else
        {
            decreaseAmount = m_decreaseValue;
            dmgcntx.value = dmgcntx.value - m_decreaseValue;
            addHp = Convert.ToInt32(m_decreaseValue * m_percent);
        }
        if (addHp > 0)
        {
            // The heal is written to the combat verification record before the HP is added and the
            // floating text is shown.
            CombatVerifyMgr.instance.PushCombatHeal(m_attackerUID, m_attackerUID, addHp);
            m_master.GetCombatController().HealHP(addHp);

            m_master.GetAvatarController().FlowTextByID("flow_damage_to_hp", "+" + addHp.ToString());
        }

        if (m_isDecreaseDamageLimit)
        {
            m_decreaseValue -= decreaseAmount;
            if (m_decreaseValue < 0.0f)
            {
                m_decreaseValue = 0.0f;
            }
        }
    }

    public override void Stop()
    {
        base.Stop();
        m_master.GetEventController().RemoveEventListener("damage_modify", null, DoDamageDecrease);
    }

    public override void Update()
    {
        if (state != STATE.STARTED)
        {
            return;
        }

        // Ends the effect on the first started Update after a limited pool has run dry.
        if (m_isDecreaseDamageLimit && m_decreaseValue <= 0)
        {
            Stop();
            return;
        }
        base.Update();
    }

}
