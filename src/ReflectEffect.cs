/*
 * While active, turns damage the master takes back onto whoever dealt it. On each damage_modify
 * event it scales the incoming damage by depth, deals that amount to a living attacker and sets
 * the incoming damage to zero.
 */
using UnityEngine;
using System;

public class ReflectEffect : XObjectEffect
{
    private float m_depth;
    private DAMAGE_TYPE m_damageType;

    public ReflectEffect(JsonTree prop)
        : base(prop)
    {
        this.m_depth = prop.GetFloat("depth");
        this.m_damageType = prop.GetEnum<DAMAGE_TYPE>("skill_attr");
    }

    public override bool Start()
    {
        base.Start();
        this.m_master.GetEventController().SetEventListener("damage_modify", null, this.DoDamage);

        return true;
    }

    public override void Stop()
    {
        base.Stop();
        this.m_master.GetEventController().RemoveEventListener("damage_modify", null, this.DoDamage);
    }

    protected virtual void DoDamage(XEvent e)
    {
        DamageCalContext dcc = e.ps.GetObject("damage_result") as DamageCalContext;
        // Convert.ToInt32 rounds to the nearest integer with ties to even, so 130 × 0.25 = 32.5
        // becomes 32.
        int dmgValue = System.Convert.ToInt32(dcc.value * this.m_depth);
        GameObject attacker = e.ps.GetObject("attacker") as GameObject;

        if (attacker != null && attacker.IsDead() == false)
        {
            DamageCalContext any = DamageCalContext.Allocate();
            any.value = dmgValue;
            any.damageType = this.m_damageType;

            DamageContext damageCasterContext;
            damageCasterContext.attackerUID = m_attackerUID;
            damageCasterContext.attackerID = this.m_attackerID;
            damageCasterContext.attacker = this.m_attacker;
            damageCasterContext.attackerLevel = m_attackerLevel;
            damageCasterContext.attackerNcp = m_attackerNakedNcp;
            damageCasterContext.camp = m_camp;
            damageCasterContext.damageType = this.m_damageType;
            damageCasterContext.attackerEcp = m_attackerEcp;
            damageCasterContext.attackerEcpPercent = m_attackerEcpPercent;
            damageCasterContext.skillProp = m_skillProp;
            damageCasterContext.directDmgValue = dmgValue;
            CombatController.DoDamage(attacker, damageCasterContext, 1.0f);

            DamageCalContext.Free(any);
        }

        // The incoming damage is zeroed even when the attacker is null or dead, so the master is
        // spared either way. The flow text shows the reflected amount.
        dcc.value = 0;

        this.m_master.GetAvatarController().FlowTextByID("flow_reflect_dmg", dmgValue.ToString());
    }
}
