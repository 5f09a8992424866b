/*
 * Drains a combat value from the master to the attacker in evenly timed ticks, capped at a total
 * limit, and hands everything back when it stops. Start fixes the limit, the tick count and the
 * interval. Each due Update moves one tick's amount between the two sides' e_cp or e_cp_p tables
 * and records it in m_added. Stop returns m_added to each side that is still alive.
 */
using UnityEngine;
using System;

public class StealNumericEffect : XObjectEffect
{
    private JsonTree m_masterEcp;
    private JsonTree m_masterEcpPercent;
    private float m_limit;
    /// <summary>
    /// The total moved so far, so Stop can undo exactly that much.
    /// </summary>
    private float m_added;

    private float m_nextStealTime;
    private int m_count;
    private float m_intervalTime;

    public StealNumericEffect(JsonTree prop)
        : base(prop)
    {
    }

    public override bool Start()
    {
        base.Start();

        if (this.m_master == null || this.m_attacker == null || GameObjectEx.IsDead(this.m_master) || GameObjectEx.IsDead(this.m_attacker))
        {
            return false;    
        }

        this.m_masterEcp = this.m_master.GetCombatController().GetEcp();
        this.m_masterEcpPercent = this.m_master.GetCombatController().GetEcpPercent();

        this.m_added = 0;
        this.m_nextStealTime = 0;

        this.m_count = this.m_prop.GetInt("count");
        this.m_intervalTime = (float)this.keep_time / this.m_count;

        string numericType = this.m_prop.GetString("numeric_type");
        // The limit is a fraction of the master's current combat value: value_added_limit 0.5 on
        // 200 allows 100 in total.
        this.m_limit = this.m_prop.GetFloat("value_added_limit") * this.m_master.GetCombatController().GetCombatProps().GetFloat(numericType);

        return true;
    }


    public override void Update()
    {
        if (this.state != XEffect.STATE.STARTED)
        {
            return;
        }

        if (this.GetTime() >= this.m_nextStealTime)
        {
            // This count check at the next due tick is what ends the effect once all ticks have
            // run.
            if (this.m_master == null || this.m_master.IsDead() || this.m_count <= 0)
            {
                this.Stop();
                return;
            }

            this.m_nextStealTime = this.GetTime() + this.m_intervalTime;
            this.m_count--;

            this.AddValue();
        }
    }

    /// <summary>
    /// With 30 per tick and a limit of 100, the ticks move 30, 30, 30 and 10, after which the limit
    /// is 0 and later ticks move nothing. Unit 2 selects the percent tables.
    /// </summary>
    protected void AddValue()
    {
        bool isUnitPercent = this.m_prop.GetInt("unit") == 2;
        float value = ObjectNumericEffect.GetAddValue(this.m_prop, this.effect_level);

        if (this.m_limit <= 0f)
        {
            return;
        }

        if (value > this.m_limit)
        {
            value = this.m_limit;
        }

        this.m_added += value;
        this.m_limit -= value;

        string numericType = this.m_prop.GetString("numeric_type");

        if (isUnitPercent)
        {
            this.m_masterEcpPercent.AddFloat(numericType, -value);
            this.m_attackerEcpPercent.AddFloat(numericType, value);
        }
        else
        {
            this.m_masterEcp.AddFloat(numericType, -value);
            this.m_attackerEcp.AddFloat(numericType, value);
        }

        // Each tick fires e_cp on both objects, the same event Stop fires after giving the value
        // back.
        this.m_master.GetEventController().FireEvent("e_cp", JsonTree.Empty);
        this.m_attacker.GetEventController().FireEvent("e_cp", JsonTree.Empty);

        var v = ConfigManager.GetConfig("effect_flow_tip", numericType);

        if (!this.m_prop.GetBool("not_flow_tip"))
        {
            this.m_master.GetAvatarController().FlowBuffText(numericType, false);
            this.m_attacker.GetAvatarController().FlowBuffText(numericType, true);
        }
    }

    /// <summary>
    /// Returns m_added only to sides still alive. The whole body is wrapped so an exception is
    /// logged instead of escaping Stop.
    /// </summary>
    public override void Stop()
    {
        try
        {
            base.Stop();

            string numericType = this.m_prop.GetString("numeric_type");
            bool isUnitPercent = this.m_prop.GetInt("unit") == 2;

            if (!GameObjectEx.IsNullOrDead(this.m_master))
            {
                if (isUnitPercent)
                {
                    this.m_masterEcpPercent.AddFloat(numericType, this.m_added);
                }
                else
                {
                    this.m_masterEcp.AddFloat(numericType, this.m_added);
                }

                this.m_master.GetEventController().FireEvent("e_cp", JsonTree.Empty);
            }

            if (!GameObjectEx.IsNullOrDead(this.m_attacker))
            {
                if (isUnitPercent)
                {
                    this.m_attackerEcpPercent.AddFloat(numericType, -this.m_added);
                }
                else
                {
                    this.m_attackerEcp.AddFloat(numericType, -this.m_added);
                }

                this.m_attacker.GetEventController().FireEvent("e_cp", JsonTree.Empty);
            }
        }
        catch(Exception e)
        {
            GlobalManager.LogException(e);
        }
    }
}
