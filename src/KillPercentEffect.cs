/*
 * Kills the master outright when its health fraction is below the configured percent, then stops
 * on its first update in every case.
 */
using UnityEngine;

public class KillPercentEffect : XObjectEffect
{
    public float kill_percent
    {
        get
        {
            return this.m_prop.GetFloat("percent");
        }
    }

    public KillPercentEffect(JsonTree prop)
        : base(prop)
    {

    }

    /// <summary>
    /// Skips the base Start entirely, so nothing is set up beyond what the constructor did.
    /// </summary>
    public override bool Start()
    {
        // do nothing, only execute once
        return true;
    }

    public override void Update()
    {
        base.Update();
        // The kill needs a live attacker; without one the effect just stops.
        if (GameObjectEx.IsNullOrDead(this.m_attacker) == false)
        {
            CombatController cc = this.m_master.GetCombatController();

            // HP 150 of 1000 is 0.15, which is below a percent of 0.2, so a direct hit of 150, the
            // whole current HP, is dealt.
            if (((float)cc.GetHP() / (float)cc.GetMaxHP()) < this.kill_percent)
            {
                int dmgValue = cc.GetHP();

                DamageContext damageContext;
                damageContext.attackerUID = this.m_attackerUID;
                damageContext.attackerID = this.m_attackerID;
                damageContext.attacker = this.m_attacker;
                damageContext.attackerLevel = this.m_attackerLevel;
                damageContext.attackerNcp = this.m_attackerNakedNcp;
                damageContext.camp = this.m_camp;
                damageContext.damageType = this.m_skillProp.GetEnum<DAMAGE_TYPE>("damage_type");
                damageContext.attackerEcp = this.m_attackerEcp;
                damageContext.attackerEcpPercent = this.m_attackerEcpPercent;
                damageContext.skillProp = this.m_skillProp;
                damageContext.directDmgValue = dmgValue;

                CombatController.DoDamage(this.m_master, damageContext, 1.0f);
                this.FlowTip();
            }
        }

        this.Stop();
    }
}
