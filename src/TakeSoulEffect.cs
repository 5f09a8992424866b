/*
 * While active, consumes nearby corpses to feed its master: each corpse found spawns a start fx
 * and a flying fx and is destroyed at once, and when the flying fx hits, the attach effect is
 * added through EffectBuilder and its uid kept. The effect ends when the master finishes an attack
 * with the configured skill id, through the attack_end listener set in Start. Stop removes that
 * listener, destroys fx still active and removes the added effects, so m_fxObjs and m_effectUIDs
 * must collect everything AddEffect creates.
 */
using UnityEngine;
using System.Collections.Generic;

public class TakeSoulEffect : XEffect {
    private GameObject m_master;
    private string m_skillID;
    private List<GameObject> m_fxObjs = new List<GameObject>();
    private List<string> m_effectUIDs = new List<string>();

    public TakeSoulEffect( JsonTree prop ) : base( prop ) {
        m_master = prop.GetObject( "master" ) as GameObject;
        m_skillID = prop.GetString( "skill_id" );
    }

    public override bool Start() {
        base.Start();
        // Start expects a fresh instance; fx left over from an earlier run would fail this assert.
        GlobalManager.Assert( m_fxObjs.Count == 0 );

        if ( m_master == null || m_master.IsDead() ) {
            Stop();
            return false;
        }

        AddEffect();
        m_master.GetEventController().SetEventListener( "attack_end", null, UseSkill );
        return true;
    }


    private void UseSkill( XEvent e ) {
        var skillID = e.ps.GetString( "skill_id" );
        if ( skillID == m_skillID ) {
            Stop();
        }
    }

    private void AddEffect() {
        var stringList = m_prop.GetStringList( "attach_effect_id" );
        if ( stringList.Count == 0 )
            return;

        var effectID = stringList[ 0 ];
        var effectCountLimit = m_prop.GetInt( "effect_count_limit" );
        var effectCount = m_master.GetEffectController().GetEffectCount( effectID );
        // effect_count_limit caps the instances of the attach effect already on the master,
        // counted before any corpse is used.
        if ( effectCount >= effectCountLimit )
            return;

        var fxID = m_prop.GetString( "fx_id" );

        var radius = m_prop.GetIntList( "radius" );
        var effect_once_limit = m_prop.GetInt( "effect_once_limit" );

        // Searches for corpses from the master's position within the two radius values, taking at
        // most effect_once_limit of them.
        var list = GlobalManager.instance.FindXObjectsByLineMode( m_master.GetCombatController().camp, TARGET_CAMP.CORPSE , m_master.GetPosition(), radius[ 0 ], radius[ 1 ], null, effect_once_limit );
        
        foreach(var component in list)
        {
            // effectCount grows per corpse, so pending fx count toward the cap: limit 3 with 1
            // already present uses at most 2 corpses even if 5 are found.
            if ( effectCount >= effectCountLimit)
                return;

            var propStart = JsonTree.AllocateJsonTree();
            propStart.SetString( "fx_id", m_prop.GetString("start_fx_id" ));
            propStart.SetObject( "src_pos", component.GetPosition() );
            propStart.SetObject( "sender", m_attacker );
            ObjectBuilder.CreateFxEffect( propStart );

            var prop = JsonTree.AllocateJsonTree();
            prop.SetString( "fx_id", fxID );
            prop.SetObject( "sender", m_attacker );
            prop.SetObject( "src_pos", component.GetPosition() );
            prop.SetObject( "target_object", m_attacker );
            prop.SetEventCallback("on_hit",( e) => {
                // The hit can land after the master died, so the effect is added only while the
                // master is still alive.
                if (m_master != null && !m_master.IsDead()){

                var attackerId = m_prop.GetString( "attacker_id" );
                var attackerUId = m_prop.GetString( "attacker_uid" );
                var sender = m_prop.GetObject( "sender" ) as GameObject;
                var nakedJson = m_prop.GetSubJsonTree( "attacker_naked_ncp" );
                var camp = m_prop.GetString( "camp" );
                var myLevel = m_prop.GetInt( "attacker_level" );
                var skillJson = m_prop.GetSubJsonTree( "skill_prop" );

                var naked = m_prop.GetSubJsonTree( "attacker_naked_ncp" );
                var ecp = m_prop.GetSubJsonTree( "effect_ecp" );
                var ecpp = m_prop.GetSubJsonTree( "effect_ecp_p" );

                var eff_uid = EffectBuilder.AddXObjectEffect( m_attacker, m_master, effectID, skillJson, camp, attackerId, attackerUId, naked, ecp, ecpp, myLevel );
                m_effectUIDs.Add(eff_uid);
                }
            });
            m_fxObjs.Add( ObjectBuilder.CreateFxEffect( prop ));

            // The corpse is destroyed when the fx is launched, not on hit, so it is gone even if
            // the hit never adds an effect.
            GlobalManager.instance.currentBattleState.DestroyCorpse(component);
            effectCount ++;
        }


    }

    public override void Stop() {
        // Skipped when there is no master, since no listener was set in that case.
        if ( m_master != null )
            m_master.GetEventController().RemoveEventListener( "attack_end", null, UseSkill );
        base.Stop();

        foreach ( var fxObj in m_fxObjs ) {
            if ( fxObj != null && fxObj.activeSelf ) {
                ObjectBuilder.DestroyFxEffect( fxObj.GetComponent<FxEffect>() );
            }
        }
        m_fxObjs.Clear();

        // If the master is dead, its effects are left alone and m_effectUIDs is not cleared.
        if ( m_master != null && !m_master.IsDead() ) {
            foreach ( var effectUID in m_effectUIDs ) {
                m_master.GetEffectController().RemoveEffect( effectUID );
            }
            m_effectUIDs.Clear();
        }
    }
}
