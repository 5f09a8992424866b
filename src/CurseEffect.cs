/*
 * Deals damage to the master in count equal ticks spread over keep_time, then stops itself. The
 * constructor derives the tick interval. Each Update fires a tick once the effect time reaches
 * m_nextTime, building a DamageContext from the attacker data captured on this effect and passing
 * depth as the scale to DoDamage.
 */
using UnityEngine;


//[DAMAGE_EFFECT]
///@file  CurseEffect.cs
///@brief 诅咒
///@class CurseEffect
///@brief  诅咒
/// 间断性受到伤害的效果
public class CurseEffect : XObjectEffect
{
    protected int m_count;
    protected float m_intervalTime;
    protected float m_depth;

    protected float m_nextTime;
    protected string m_fxID;

    public CurseEffect(JsonTree prop)
        : base(prop)
    {
        m_count = prop.GetInt("count");
        // For example, a keep_time of 6 with a count of 3 gives a tick every 2 seconds.
        m_intervalTime = keep_time / m_count;
        m_depth = prop.GetFloat("depth", 1.0f);
        // Starting at 0 lets the first tick fire on the first Update whose time has reached 0.
        m_nextTime = 0;
    }

    public override bool Start()
    {
        base.Start();

        return true;
    }

    public override void Update()
    {
        if (state != STATE.STARTED)
        {
            return;
        }

        float ct = GetTime();
        if (ct >= m_nextTime)
        {
            //有可能在扣血时，死亡了，所以加入判断if(isDead)
            if (m_master == null || m_master.IsDead())
            {
                Stop();
                return;
            }

            m_nextTime = ct + m_intervalTime;
            m_count--;

            DamageContext context;
            context.attackerUID = m_attackerUID;
            context.attackerID = m_attackerID;
            context.attacker = m_attacker;
            context.attackerLevel = m_attackerLevel;
            context.attackerNcp = m_attackerNakedNcp;
            context.camp = m_camp;
            context.damageType = m_prop.GetEnum<DAMAGE_TYPE>("damage_type");
            context.attackerEcp = m_attackerEcp;
            context.attackerEcpPercent = m_attackerEcpPercent;
            context.skillProp = m_skillProp;
            context.directDmgValue = -1;
            CombatController.DoDamage(m_master, context, m_depth);

        }

        // This is checked on every Update, so the effect stops on the same frame as its last tick.
        if (m_count <= 0) // 这里是需要删特效的
        {
            Stop();
        }
    }

    public override void Stop()
    {
        base.Stop();
    }

}
