/*
 * Extends DamageDecreaseEffect so that, when stopped before m_overTime, it adds each
 * attach_effect_id effect to the master, built with the master, sender, attack context, camp,
 * attacker level and skill prop. A stop after expiry adds nothing.
 */
using UnityEngine;

public class ZengHenZhiDunEffect : DamageDecreaseEffect {
    public ZengHenZhiDunEffect( JsonTree cfg ) : base( cfg ) {
    }

    public override void Stop() {
        base.Stop();
        var curTime = GetTime();
        // Stopped at time 3 with m_overTime 5, the effects are added; stopped at 5.1 after expiry,
        // they are not.
        if ( curTime < m_overTime ) {
            var str_list = m_prop.GetStringList( "attach_effect_id" );
            var naked = m_prop.GetSubJsonTree( "attacker_naked_ncp" );
            var camp = m_prop.GetString( "camp" );
            var myLevel = m_prop.GetInt( "attacker_level" );
            var skillProp = m_prop.GetSubJsonTree( "skill_prop" );

            foreach ( var item in str_list ) {
                var prop = new JsonTree();
                prop.SetObject( "master", m_master );
                prop.SetObject( "sender", m_attacker );
                prop.SetObject( "attack_cxt", m_prop.GetObject( "attack_cxt" ) );

                prop.SetString( "camp", camp );
                prop.SetInt( "attacker_level", myLevel );
                prop.SetString( "effect_id", item );
                prop.SetSubJsonTree( "skill_prop", skillProp );

                var effect = EffectBuilder.CreateEffect( prop );
                m_master.GetEffectController().AddEffect( effect );
            }
        }
    }
}
