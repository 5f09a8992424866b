/*
 * Moves the master to the grid cell in front of its first target and turns it to face that target,
 * with an optional start fx at the old position and an fx_id fx played from Stop at wherever the
 * master is then.
 */
using System.Collections.Generic;
using UnityEngine;

public class TeleportEffect : XObjectEffect {
    public TeleportEffect( JsonTree prop ) : base( prop ) {
    }

    public override bool Start() {
        base.Start();

        var startFxID = m_prop.GetString( "start_fx_id" );
        if ( !string.IsNullOrEmpty( startFxID ) ) {
            var fxProp = JsonTree.AllocateJsonTree();
            fxProp.SetString( "fx_id", startFxID );
            fxProp.SetObject( "src_pos", m_master.GetPosition() );
            fxProp.SetObject( "sender", m_master );
            fxProp.SetString( "belong_skill_id", m_skillProp.GetString("id") );
            ObjectBuilder.CreateFxEffect( fxProp );
        }

        var targets = m_prop.GetObject( "targets" ) as List<GameObject>;
        // Without a target, or without a front cell, Start stops and returns false; the start fx
        // has already been spawned by then.
        if ( targets == null || targets.Count == 0 ) {
            Stop();
            return false;
        }
        var target = targets[ 0 ];

        var pos = target.GetFrontGridPosition( 1 );
        if ( !pos.HasValue ) {
            Stop();
            return false;
        }

        m_master.SetPosition( pos.Value );
        if ( target != null ) {
            m_master.LookAt( target );
        }

        return true;
    }

    public override void Stop() {
        base.Stop();

        // Stop runs on failure too, so this fx can play at the unmoved position.
        var fxID = m_prop.GetString( "fx_id" );
        if ( !string.IsNullOrEmpty( fxID ) ) {
            var fxProp = JsonTree.AllocateJsonTree();
            fxProp.SetString( "fx_id", fxID );
            fxProp.SetObject( "src_pos", m_master.GetPosition() );
            fxProp.SetObject( "sender", m_master );
            ObjectBuilder.CreateFxEffect( fxProp );
        }
    }
}
