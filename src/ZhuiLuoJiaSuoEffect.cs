/*
 * Links attacker and master: Start launches a start fx from the attacker whose hit calls CreateFx,
 * which launches a second fx toward the master and attaches each attach_effect_id effect to it.
 * Each Update then compares their grid distance along z, and the effect stops as soon as that
 * distance grows or either side is missing or dead. Stop destroys the fx still active and, if the
 * master lives, removes the attached effects by uid.
 */
using System.Collections.Generic;
using UnityEngine;

public class ZhuiLuoJiaSuoEffect : XEffect {
    private GameObject m_master;
    private string m_startFxID;
    private string m_fxID;
    private string m_effectID;
    private float m_dist;
    private List<GameObject> m_fxObjs = new List<GameObject>();
    private List<string> m_effectUIDs = new List<string>();

    public ZhuiLuoJiaSuoEffect( JsonTree prop ) : base( prop ) {
        m_master = prop.GetObject( "master" ) as GameObject;
        m_startFxID = prop.GetString( "start_fx_id" );
        m_fxID = prop.GetString( "fx_id" );
        m_effectID = prop.GetString( "attach_effect_id" );
        m_effectUIDs.Clear();
        m_dist = float.PositiveInfinity;
    }

    public override bool Start() {
        // Stopping here skips base.Start, so the effect ends STOPPED without ever being STARTED.
        if ( m_master.IsNullOrDead() ) {
            Stop();
            return false;
        }

        if ( !string.IsNullOrEmpty( m_startFxID ) ) {
            var prop = new JsonTree();
            prop.SetString( "fx_id", m_startFxID );
            prop.SetObject( "sender", m_attacker );
            prop.SetObject( "src_object", m_attacker );
            prop.SetObject( "target_object", m_attacker );
            prop.SetEventCallback( "on_hit", CreateFx);
            m_fxObjs.Add( ObjectBuilder.CreateFxEffect( prop ) );
        }
        // base.Start runs after the fx launch and sets state to STARTED and m_overTime.
        base.Start();
        return true;
    }

    public override void Update() {
        // Effects not yet started, paused or stopped skip both the base timer and the distance
        // check.
        if ( state != STATE.STARTED )
            return;
        base.Update();

        CheckDist();
    }

    private void CheckDist() {
        if ( m_master == null || m_master.IsDead() || m_attacker == null || m_attacker.IsDead() ) {
            Stop();
            return;
        }
        var gridManager = GridManager.instance;
        int attacker_x, attacker_z;
        gridManager.GetGridXZ( m_attacker, out attacker_x, out attacker_z );

        int master_x, master_z;
        gridManager.GetGridXZ( m_master, out master_x, out master_z );

        // Only the z grid gap counts. m_dist starts at infinity and tracks the last gap: gaps 5,
        // 4, 4, 5 keep the effect through the first three checks and stop it on the fourth.
        var dist = Mathf.Abs( master_z - attacker_z );
        if ( m_dist < dist ) {
            Stop();
        }
        else {
            m_dist = dist;
        }
    }

    public override void Stop() {
        foreach ( var fxObj in m_fxObjs ) {
            // Only fx still active are destroyed; ones that already finished are skipped.
            if ( fxObj != null && fxObj.activeSelf ) {
                ObjectBuilder.DestroyFxEffect( fxObj.GetComponent<FxEffect>() );
            }
        }

        if ( m_master != null && !m_master.IsDead() ) {
            foreach ( var effectUID in m_effectUIDs ) {
                m_master.GetEffectController().RemoveEffect( effectUID );
            }
        }
        base.Stop();
    }

    public override void Resume() {
        base.Resume();
    }

    private void CreateFx( XEvent e) {
        // If fx_id is empty or the master is gone when the start fx hits, the effect stops instead
        // of attaching anything.
        if ( !string.IsNullOrEmpty( m_fxID ) && !m_master.IsNullOrDead()) {
            var prop = JsonTree.AllocateJsonTree();
            prop.SetString( "fx_id", m_fxID );
            prop.SetObject( "sender", m_attacker );
            prop.SetObject( "src_object", m_attacker);
            prop.SetObject( "target_object", m_master );
            m_fxObjs.Add( ObjectBuilder.CreateFxEffect( prop ) );

            var attacker_id = m_prop.GetString( "attacker_id" );
            var attacker_uid = m_prop.GetString( "attacker_uid" );
            var sender = m_prop.GetObject( "sender" ) as GameObject;
            var nakedJson = m_prop.GetSubJsonTree( "attacker_naked_ncp" );
            var camp = m_prop.GetString( "camp" );
            var myLevel = m_prop.GetInt( "attacker_level" );
            var skillJson = m_prop.GetSubJsonTree( "skill_prop" );

            var naked = m_prop.GetSubJsonTree( "attacker_naked_ncp" );
            var ecp = m_prop.GetSubJsonTree( "effect_ecp" );
            var ecpp = m_prop.GetSubJsonTree( "effect_ecp_p" );
            var effectIDList = m_prop.GetStringList( "attach_effect_id" );
            if ( effectIDList != null ) {
                foreach ( var effectID in effectIDList ) {
                    // Each uid is kept so Stop can remove exactly these effects.
                    var uid = EffectBuilder.AddXObjectEffect( m_attacker, m_master, effectID, skillJson, camp, attacker_id, attacker_uid, naked, ecp, ecpp, myLevel );
                    m_effectUIDs.Add( uid );
                }
            }
        }
        else {
            Stop();
        }
    }
}
