/*
 * Hides a unit inside its first target for keep_time. Start pauses and hides the unit, plays the
 * start FX and adds the configured effects with the target. Each Update then moves the unit onto
 * the target's position. The target dying, the time running out or End all lead to
 * OnHiddenComplete. That method shows the unit again, returns it to its formation cell, removes
 * the recorded effects, resumes animation and schedules a return to the last state.
 */
using System.Collections.Generic;
using UnityEngine;

public class XTongXinYiTiState : XBehaviorState
{
    enum STATE
    {
        HIDDEN,
        END,
    }

    private float m_overTime;
    private List <string> m_effectUIDs = new List<string> ();
    private GameObject m_target;
    private STATE m_state;
    private string m_hiddenCompleteFxID;

    private string m_hiddenStartFxID;
    private GameObject m_sender;

    public XTongXinYiTiState(string name, BehaviorController ctrl)
        : base(name, ctrl)
    {

    }

    public override void Start(JsonTree cfg)
    {
        base.Start(cfg);

        // Pausing and hiding are undone in OnHiddenComplete, which every exit path reaches.
        m_animCtrl.Pause();
        m_avatarCtrl.SetVisible(false);

        m_hiddenStartFxID = cfg.GetString("fx_id");
        m_hiddenCompleteFxID = cfg.GetString("complete_fx_id");

        m_sender = cfg.GetObject("sender") as GameObject;
        // Clears uids left from an earlier use of this instance.
        m_effectUIDs.Clear ();
        List<GameObject> targets = cfg.GetObject("targets") as List<GameObject>;
        // Only the first target is used. A null, empty or dead first target finishes at once.
        if (targets != null && targets.Count > 0 && !targets[0].IsNullOrDead ())
        {
            m_target = targets[0];
        }
        else
        {
            OnHiddenComplete(XEvent.Empty);
            return;
        }

        GlobalManager.Assert(m_target != gameObject);

        if(!string.IsNullOrEmpty(m_hiddenStartFxID))
        {
            JsonTree jt = ConfigManager.GetConfig("fx", m_hiddenStartFxID);
            // The FX config's type picks the path: "attach" attaches the FX to the unit, and any
            // other type spawns a separate effect at the unit's position.
            if (jt.GetString("type") == "attach")
            {
                gameObject.GetAvatarController().AddFX(m_sender, m_hiddenStartFxID);
            }
            else
            {
                JsonTree fx_ps = JsonTree.AllocateJsonTree();
                fx_ps.SetString("fx_id", m_hiddenStartFxID);
                fx_ps.SetObject("src_pos", gameObject.GetPosition());
                fx_ps.SetObject("sender", m_sender);
                ObjectBuilder.CreateFxEffect(fx_ps);
            }
        }

        // The target's death ends the state immediately. The listener is removed again in
        // OnHiddenComplete.
        m_target.GetEventController().SetEventListener("die", null, OnHiddenComplete);

        AddEffects();

        m_overTime = GetTime() + cfg.GetFloat("keep_time");
        m_state = STATE.HIDDEN;
    }

    public override void Update()
    {
        if(m_state == STATE.END)
        {
            return;
        }

        if(GetTime() > m_overTime)
        {
            OnHiddenComplete(XEvent.Empty);
            return;
        }

        if (m_target != null && !m_target.IsDead())
        {
            // Keeps the hidden unit on top of the target every frame.
            gameObject.SetPosition(m_target.GetPosition());
        }
        else
        {
            OnHiddenComplete(XEvent.Empty);
        }
    }

    public override void End()
    {
        // Runs OnHiddenComplete only if it has not run yet, for example after a timeout.
        base.End();

        // End also runs the full cleanup unless it has already run, for example after a timeout.
        if (m_state != STATE.END)
        {
            OnHiddenComplete(XEvent.Empty);
        }
    }

    public void OnHiddenComplete(XEvent e)
    {
        // Marked first so End and Update do not run the cleanup again.
        m_state = STATE.END;
        
        if (m_target != null)
        {
            m_target.GetEventController().RemoveEventListener("die", null, OnHiddenComplete);
        }
        
        // ResumeLastState is handed to the animation controller as a callback at 1.0, not called
        // here.
        m_animCtrl.AddAnimationEvent(1.0f, (XEvent xe) =>
            {
                m_behaviorCtrl.ResumeLastState();
            });

        // Puts the unit back on the grid center of its formation slot, wherever the target was.
        int idx = GlobalManager.instance.GetCurrentFormationController(gameObject).FindPositionInFormation(gameObject);
        gameObject.SetPosition(GridManager.instance.GetGridCenter(idx));

        m_avatarCtrl.SetVisible(true);

        if (!string.IsNullOrEmpty(m_hiddenCompleteFxID))
        {
            gameObject.GetAvatarController().AddFX( m_sender, m_hiddenCompleteFxID);
        }

        foreach (string uid in m_effectUIDs)
        {
            gameObject.GetEffectController().RemoveEffect(uid);
        }

        m_animCtrl.Resume();
    }

    void AddEffects()
    {
        string attackerId = state_ps.GetString("attacker_id");
        string attacker_uid = state_ps.GetString("attacker_uid");
        GameObject sender = state_ps.GetObject("sender") as GameObject;
        string camp = state_ps.GetString("camp");
        int attackerLevel = state_ps.GetInt("attacker_level");

        JsonTree skill_prop = state_ps.GetSubJsonTree("skill_prop");
        JsonTree attacker_naked_ncp = state_ps.GetSubJsonTree("attacker_naked_ncp");
        JsonTree effect_ecp = state_ps.GetSubJsonTree("effect_ecp");
        JsonTree effect_ecp_p = state_ps.GetSubJsonTree("effect_ecp_p");

        List<string> attachEffectID = state_ps.GetStringList("attach_effect_id");
        if (attachEffectID.Count > 0)
        {
            foreach (string fx_id in attachEffectID)
            {
                string effectUID = EffectBuilder.AddXObjectEffect(m_sender, m_target, fx_id, skill_prop, camp,
                                                                  attackerId, attacker_uid, attacker_naked_ncp,
                                                                  effect_ecp, effect_ecp_p, attackerLevel, false);
                m_effectUIDs.Add(effectUID);
            }
        }
    }

    public override bool IsTrackable()
    {
        return false;
    }

    public override bool IsCanPauseAnimation()
    {
        return false;
    }

    public override bool IsCanUseActivateSkill()
    {
        return false;
    }

    /// <summary>
    /// Any state may replace this one, and End then runs the cleanup.
    /// </summary>
    public override bool CanTransferTo(string new_state, JsonTree ps)
    {
        return true;
    }
}
