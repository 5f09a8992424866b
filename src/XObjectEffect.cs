/*
 * Base class for effects attached to a game object. It copies the attacker and skill context out
 * of the parameter bag at construction. Start runs only when the base start succeeds, then spawns
 * an optional visual fx on the master and shows an optional floating tip. Stop removes that fx if
 * one was created and the master is still alive, then stops the base.
 */
using UnityEngine;

public abstract class XObjectEffect : XEffect {
    protected string m_attackerUID;
    protected string m_attackerID;
    protected GameObject m_master;
    /// <summary>
    /// Stays empty until AddFx creates an fx. Stop uses this to tell whether there is anything to
    /// remove.
    /// </summary>
    private string m_fxUID = string.Empty;
    protected JsonTree m_attackerNakedNcp;
    protected JsonTree m_attackerEcp;
    protected JsonTree m_attackerEcpPercent;
    protected int m_attackerLevel;
    protected JsonTree m_skillProp;
    protected string m_camp;


    public XObjectEffect( JsonTree prop ) : base( prop ) {
        m_master = prop.GetObject( "master" ) as GameObject;

        m_attackerUID = prop.GetString( "attacker_uid" );
        m_attackerID = prop.GetString( "attacker_id" );
        m_attackerNakedNcp = prop.GetSubJsonTree( "attacker_naked_ncp" );
        m_attackerEcp = prop.GetSubJsonTree( "effect_ecp" );
        m_attackerEcpPercent = prop.GetSubJsonTree( "effect_ecp_p" );
        m_attackerLevel = prop.GetInt( "attacker_level" );
        m_skillProp = prop.GetSubJsonTree( "skill_prop" );
        m_camp = prop.GetString( "camp" );
    }

    public override bool Start() {
        // A failed base start skips both the fx and the tip.
        if ( !base.Start() )
            return false;

        AddFx();
        FlowTip();
        return true;
    }

    protected virtual void AddFx() {
        var fxID = m_prop.GetString( "fx_id" );
        if ( !string.IsNullOrEmpty( fxID ) ) {
            m_fxUID = m_master.GetAvatarController().AddFX(m_attacker,  fxID, m_belongSkillID);
            var fxEffect = m_master.GetAvatarController().GetFx(m_fxUID);
            // The fx keeps the same lifetime as the effect.
            fxEffect.keep_time = keep_time;
        }
    }

    public override void Stop() {
        // Skips removal when the master is gone or dead.
        if ( !string.IsNullOrEmpty( m_fxUID ) && !m_master.IsNullOrDead() ) {
            m_master.GetAvatarController().RemoveFX( m_fxUID );
        }
        base.Stop();
    }

    protected virtual void FlowTip() {
        var notNeed = m_prop.GetBool( "not_flow_tip" );
        // The not_flow_tip flag suppresses the tip even when flow_tip is set.
        if ( !notNeed ) {
            var flowTip = m_prop.GetString( "flow_tip" );
            if ( !string.IsNullOrEmpty( flowTip ) ) {
                var flowColor = m_prop.GetString( "flow_color" );
                m_master.GetAvatarController().FlowText( Localization.Get( flowTip ), "flow_buf" , flowColor, 24 );
            }
        }
    }
}
