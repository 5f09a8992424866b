/*
 * Reflects damage: while active it listens for its master's be_damage events and, for each living
 * attacker, deals damage back with the master set as attacker and m_depth passed to
 * CombatController.DoDamage.
 */
using UnityEngine;

public class ThornEffect : XObjectEffect {
    private float m_depth;
    private DAMAGE_TYPE m_damageType;


    public ThornEffect( JsonTree prop ) : base( prop ) {
        m_depth = prop.GetFloat( "depth" );
        m_damageType = prop.GetEnum<DAMAGE_TYPE>( "skill_attr" );
    }

    public override bool Start() {
        base.Start();

        m_master.GetEventController().SetEventListener( "be_damage", null, DoDamage );
        return true;
    }

    public override void Stop() {
        base.Stop();
        m_master.GetEventController().RemoveEventListener( "be_damage", null, DoDamage );
    }

    protected virtual void DoDamage( XEvent e ) {
        var attacker = e.ps.GetObject( "attacker" ) as GameObject;
        if ( attacker != null && !attacker.IsDead() ) {
            // cxt is a struct local declared without new, so C# requires every field to be
            // assigned before it is passed; a new DamageContext field must be set here too.
            DamageContext cxt;
            cxt.attackerUID = m_attackerUID;
            cxt.attackerID = m_attackerID;
            cxt.attacker = m_master;
            cxt.attackerLevel = m_attackerLevel;
            cxt.attackerNcp = m_attackerNakedNcp;
            cxt.camp = m_camp;
            cxt.damageType = m_damageType;
            cxt.attackerEcp = m_attackerEcp;
            cxt.attackerEcpPercent = m_attackerEcpPercent;
            cxt.skillProp = m_skillProp;
            cxt.directDmgValue = -1;
            CombatController.DoDamage( attacker, cxt, m_depth );
        }
    }
}
