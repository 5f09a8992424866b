/*
 * Heals the master in evenly spaced ticks over the effect's keep time, and stops early if the
 * master is missing or dead.
 */
using UnityEngine;

public class HealEffect : XObjectEffect
{
    private int m_count;
    private float m_intervalTime;
    private float m_depth;
    private float m_nextTime;



    public HealEffect(JsonTree prop)
        : base(prop)
    {
        this.m_count = prop.GetInt("count");
        this.m_depth = prop.GetFloat("depth", 1f);
        this.m_nextTime = 0f;
        // Tick spacing: keep_time 10 with count 5 gives 2, so heals land at times 0, 2, 4, 6 and
        // 8. The fifth tick brings the count to 0 and stops the effect.
        this.m_intervalTime = (float)this.keep_time / this.m_count;
    }

    public override void Update()
    {
        if (this.state != XEffect.STATE.STARTED)
        {
            return;
        }

        if (this.GetTime() >= this.m_nextTime)
        {
            // A missing or dead master ends the effect without a final heal.
            if (this.m_master == null || this.m_master.IsDead())
            {
                this.Stop();
                return;
            }

            this.m_nextTime = this.GetTime() + this.m_intervalTime;
            this.m_count--;

            HealContext healContext;

            healContext.attackerUID = this.m_attackerUID;
            healContext.attackerID = this.m_attackerID;
            healContext.attacker = this.m_attacker;
            healContext.attackerLevel = this.m_attackerLevel;
            healContext.attackerNcp = this.m_attackerNakedNcp;
            healContext.camp = this.m_camp;
            healContext.attackerEcp = this.m_attackerEcp;
            healContext.attackerEcpPercent = this.m_attackerEcpPercent;
            healContext.skillProp = this.m_skillProp;

            CombatController.DoHeal(this.m_master, healContext, this.m_depth);
        }

        if (this.m_count <= 0)
        {
            this.Stop();
        }
    }

}
