/*
 * Tracks whether combat is frozen because one or more casters, keyed by uid, have entered a
 * freeze, and answers whether a given object should stop acting. OnStart registers the single
 * instance and listens for battle pause, resume and start events. Battle start and OnStart both
 * empty the caster set through Init. Enter and leave notifications add or remove a uid, switch the
 * state when the first caster arrives or the set becomes empty, and fire start or end events.
 * Those notifications and pause/resume all fire the shared change event that SetListener
 * subscribes to.
 */
using UnityEngine;
using System.Collections.Generic;
public class CombatFreezeController : XActorBehaviour
{
    enum STATE
    {
        IDLE,
        FREEZE_STATE,
    };

    /// <summary>
    /// Set in OnStart, so the static accessors return null until a controller has started, and a
    /// later-started controller replaces it.
    /// </summary>
    static CombatFreezeController s_instance;

    STATE m_state;
    /// <summary>
    /// Uids of the casters currently holding the freeze; only the keys are read, and the bool value
    /// is always true.
    /// </summary>
    private Dictionary<string,bool> m_freezeCasterUIDs = new Dictionary<string,bool>();

    protected override void OnStart()
    {
        base.OnStart();
        
        s_instance = this;

        GlobalManager.instance.eventService.SetEventListener("battle_pause", this, (XEvent e) =>
        {
            Pause();
            FireCombatFreezeStateChange();
        });
        GlobalManager.instance.eventService.SetEventListener("battle_resume", this, (XEvent e) =>
        {
            Resume();
            FireCombatFreezeStateChange();
        });
        
        GlobalManager.instance.eventService.SetEventListener("battle_start", this, (XEvent e) =>
        {
            Init();
        });
        Init();
    }

    void Init()
    {
        // Clearing here drops any casters left over from a previous battle, so a new battle starts
        // in IDLE with no freeze holders.
        m_freezeCasterUIDs.Clear();
        m_state = STATE.IDLE;
    }

    public static CombatFreezeController instance
    {
        get
        {
            return s_instance;
        }
    }

    public void NotifyEnterCombatFreezeState(string uid)
    {
        // A repeated uid is logged and not added again, so one caster counts once no matter how
        // many times it enters.
        if ( !m_freezeCasterUIDs.ContainsKey(uid) )
        {
            m_freezeCasterUIDs.Add(uid, true);
        }
        else
        {
            GlobalManager.LogException(new System.Exception("use active skill multi times uid:" + uid));
        }

        // Only the first caster switches to FREEZE_STATE and fires freeze_combat_state_start;
        // later casters only join the set, which is why the assert expects exactly one uid at this
        // moment.
        if ( m_state != STATE.FREEZE_STATE )
        {
            GlobalManager.Assert( m_freezeCasterUIDs.Count == 1 );
            m_state = STATE.FREEZE_STATE;
            GlobalManager.instance.eventService.FireEvent(XEvent.Create("freeze_combat_state_start"));
        }
        FireCombatFreezeStateChange();
    }

    public void NotifyLeaveCombatFreezeState(string uid)
    {
        if ( m_freezeCasterUIDs.ContainsKey(uid) )
        {
            m_freezeCasterUIDs.Remove(uid);
        }
        else
        {
            GlobalManager.LogException(new System.Exception("use active skill multi times uid:" + uid));
        }

        // IDLE and freeze_combat_state_end come only once the set is empty; an unknown uid is
        // logged and this count check still runs.
        if ( m_freezeCasterUIDs.Count == 0)
        {
            m_state = STATE.IDLE;
            GlobalManager.instance.eventService.FireEvent(XEvent.Create("freeze_combat_state_end"));
        }
        FireCombatFreezeStateChange();
    }

    public bool IsCombatFreezeState()
    {
        return m_state == STATE.FREEZE_STATE;
    }

    /// <summary>
    /// A battle pause freezes everything. During a freeze a null sender is frozen, and any other
    /// sender's active skill controller decides using skillID. Outside both cases nothing is
    /// frozen.
    /// </summary>
    public static bool IsShouldBeFreeze( GameObject m_sender, string skillID = null )
    {
        if ( GlobalManager.instance.currentBattleState.IsPause())
        {
            return true;
        }

        if ( instance.IsCombatFreezeState() )
        {
            if( m_sender == null )
            {
                return true;
            }
            else
            {
                return m_sender.GetActiveSkillController().IsShouldBeFreeze(skillID);
            }
        }

        return false;
    }

    public void SetListener(MonoBehaviour behaviour, CsCallbackFunc cb)
    {
        GlobalManager.instance.eventService.SetEventListener("combat_freeze_state_change", behaviour, cb);
    }

    void FireCombatFreezeStateChange()
    {
        GlobalManager.instance.eventService.FireEvent(XEvent.Create("combat_freeze_state_change"));
    }
}
