/*
 * Nightmare builds on the dizzy stun with damage over time. Ticks are spread evenly over
 * keep_time, and the first one lands on the first Update. Damage to the unit from anyone other
 * than the sender ends the state early through the be_damage listener. Once STUN_FINISH is set, no
 * more ticks run and the dizzy update stops too.
 */
using UnityEngine;

//状态异常　梦魇
public class XNightmareState : XDizzyState
{
    protected int m_count;
    protected float m_intervalTime;
    protected float m_depth;
    protected float m_lastTime;
    
    public XNightmareState(string name, BehaviorController ctrl)
        : base(name, ctrl)
    {

    }

    public override void Start(JsonTree cfg)
    {
        base.Start(cfg);

        m_count = cfg.GetInt("count");
        // Example: keep_time 3 and count 3 give one tick per second. With count 0 the float
        // division gives infinity, but no tick runs because of the m_count check.
        m_intervalTime = keep_time / m_count;
        m_depth = cfg.GetFloat("depth", 1.0f);
        // Zero makes the first tick fire on the first Update.
        m_lastTime = 0;
        gameObject.GetEventController().SetEventListener("be_damage", null, DoAwake);
    }

    private void DoAwake(XEvent xev)
    {
        GameObject attacker = xev.ps.GetObject ("attacker") as GameObject;
        GameObject sender = state_ps.GetObject ("sender") as GameObject;

        // Damage from the sender, including these ticks, does not wake the unit.
        if (attacker == sender)
        {
            return;
        }

        m_state = STATE.STUN_FINISH;
        m_behaviorCtrl.ResumeLastState();
    }

    public override void Update()
    {
        if (m_state == STATE.STUN_FINISH)
        {
            return;
        }

        // Each tick pushes the next one an interval ahead and uses up one count.
        if (GetTime() >= m_lastTime && m_count > 0)
        {
            m_lastTime = GetTime() + m_intervalTime;
            m_count--;
            DamageContext e;
            e.attackerUID = state_ps.GetString("attacker_uid");
            e.attackerID = state_ps.GetString("attacker_id");
            e.attacker = state_ps.GetObject("sender") as GameObject;
            e.attackerLevel = state_ps.GetInt("attacker_level");
            e.attackerNcp = state_ps.GetSubJsonTree("attacker_naked_ncp");
            e.camp = state_ps.GetString("camp");
            e.damageType = state_ps.GetEnum<DAMAGE_TYPE>("damage_type");
            e.attackerEcp = state_ps.GetSubJsonTree("effect_ecp");
            e.attackerEcpPercent = state_ps.GetSubJsonTree("effect_ecp_p");
            e.skillProp = state_ps.GetSubJsonTree("skill_prop");
            e.directDmgValue = -1;

            CombatController.DoDamage(gameObject, e, m_depth);
        }

        // Runs the dizzy animation and timer, which resume the last state when keep_time ends.
        base.Update();
    }
}
