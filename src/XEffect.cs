/*
 * Base class for effects: reads sender, skill id, effect id and type from the prop tree and gives
 * each instance a local uid. State moves from IDLE to STARTED in Start, between STARTED and PAUSE
 * through Pause and Resume, and to STOPPED in Stop; Update calls Stop once the keep time has run
 * out.
 */
using UnityEngine;

public class XEffect : XPauseable {
    public enum STATE {
        IDLE,
        PAUSE,
        STARTED,
        STOPPED,
    }

    protected GameObject m_attacker;
    protected string m_belongSkillID;
    protected JsonTree m_prop;
    protected float m_overTime;
    public string uid;
    private string m_effectID;
    private string m_effectType;

    public XEffect( JsonTree prop ) {
        m_prop = prop;
        m_attacker = m_prop.GetObject( "sender" ) as GameObject;
        m_belongSkillID = m_prop.GetString( "belong_skill_id" );

        m_effectID = m_prop.GetString( "effect_id" );
        m_effectType = m_prop.GetString( "effect_type" );
        if ( effect_level == 0 ) {
            Debug.LogWarning( "effect skill level == 0" );
        }

        uid = LocalUIDGenerator.NextUID();
        state = STATE.IDLE;
    }

    public GameObject sender { get { return m_attacker; } }

    public string effectID { get { return m_effectID; } }

    public string effectType { get { return m_effectType; } }

    public STATE state { get; private set; }

    public virtual bool Start() {
        Init();
        // keep_time 2.5 started at time 10 gives m_overTime 12.5, so the first Update after 12.5
        // stops it; keep_time 0 never stops on its own.
        m_overTime = GetTime() + keep_time;
        GlobalManager.Assert( state != STATE.STARTED );
        state = STATE.STARTED;
        return true;
    }

    public virtual void Stop() {
        state = STATE.STOPPED;
    }

    public virtual void Update() {
        // Update must not be called after Stop; a paused or idle effect returns without checking
        // time.
        GlobalManager.Assert( state != STATE.STOPPED );
        if ( state != STATE.STARTED )
            return;

        var curTime = GetTime();
        if ( IsNeedSelfDestroy() && curTime > m_overTime ) {
            Stop();
        }
    }

    public override bool IsPause() {
        return state == STATE.PAUSE;
    }

    public override void Pause() {
        // Pausing happens only when the effect is not stopped and CombatFreezeController says the
        // attacker's skill should freeze.
        if ( !IsShouldBePause() )
            return;
        base.Pause();
        state = STATE.PAUSE;
    }

    public override void Resume() {
        if ( !IsPause() )
            return;
        base.Resume();
        state = STATE.STARTED;
    }

    public int effect_level {
        get {
            // A missing level defaults to 1, so the constructor warning fires only when level is
            // set to 0.
            return m_prop.GetInt( "level", 1 );
        }
    }

    public float keep_time {
        get {
            return m_prop.GetFloat( "keep_time" );
        }
    }

    public bool IsNeedSelfDestroy() {
        return keep_time != 0.0f;
    }

    public bool IsShouldBePause() {
        if ( state == STATE.STOPPED )
            return false;

        return CombatFreezeController.IsShouldBeFreeze( m_attacker, m_belongSkillID );
    }

    public bool mustBeHit {
        get {
            return m_prop.GetBool( "must_be_hit" );
        }
    }
}
