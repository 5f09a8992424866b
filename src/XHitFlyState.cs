/*
 * Throws a unit in an arc to the grid cell distance cells in front of the sender. Start builds a
 * three-point iTween path whose middle point is raised above the midpoint by tan(range) times half
 * the span. Update waits until the unit is close to the landing cell, then applies the hit FX and
 * the configured effects and resumes the last state. End snaps the unit onto the landing cell so
 * it never stops short.
 */
using System.Collections.Generic;
using UnityEngine;

//状态异常 击飞
public class XHitFlyState : XCompatibleState
{
    enum STATE
    {
        START,
        END,
    }

    private JsonTree m_skillProp;
    /// <summary>
    /// Starts as END, so Update does nothing until Start has launched a flight.
    /// </summary>
    private STATE m_state = STATE.END;
    private Vector3 m_targetPos;
    // Set once a landing cell is known; an abandoned start leaves it false, so End does not move
    // the unit.
    private bool m_hasTarget;

    public XHitFlyState(string name, BehaviorController ctrl)
        : base(name, ctrl)
    {

    }

    public override bool CanTransferTo(string next_state, JsonTree ps)
    {
        if ("Happy" == next_state || "CombatOver" == next_state || next_state == "Death")
        {
            return true;
        }
        return false;
    }

    public override void End()
    {
        //保证每次在最后一帧执行伤害时，本身固定在最终点，不会受valid格子影响
        if (m_hasTarget)
        {
            gameObject.SetPosition(m_targetPos);
            m_hasTarget = false;
        }
        base.End();
    }
    
    public override void Start(JsonTree cfg)
    {
        base.Start(cfg);
        m_skillProp = cfg.GetSubJsonTree("skill_prop");

        m_animCtrl.Play ("Idle");

        GameObject sender = cfg.GetObject("sender") as GameObject;

        Vector3 curPos = gameObject.GetPosition();
        // The landing cell is measured from the sender's front, not from the unit's own position.
        Vector3? targetPos = sender.GetFrontGridPosition (cfg.GetInt("distance") );
        if (!targetPos.HasValue)
        {
            // No landing cell means the state is abandoned, and End leaves the unit where it is.
            m_behaviorCtrl.ResumeLastState();
            return;
        }

        // range is the climb angle in degrees, 30 by default.
        float angle = cfg.GetFloat ("range", 30);
        float time = cfg.GetFloat("keep_time");
        
        m_targetPos = targetPos.Value;        
        m_hasTarget = true;
        Vector3 dif_vec = m_targetPos - curPos;
        Vector3 halfVec = dif_vec/2.0f;
        
        // Example: a 4-unit span gives a half span of 2. tan 30° is about 0.577, so the apex is
        // about 1.15 above the midpoint.
        float len = Mathf.Tan(angle*Mathf.Deg2Rad) * halfVec.magnitude ;
        
        Vector3 upVec = Vector3.up * len;
        
        Vector3 topPos = curPos + (halfVec + upVec);
        
        Vector3[] path = new Vector3[3];
        path[0] = curPos;
        path[1] = topPos;
        path[2] = m_targetPos;
        
        // Linear easing over keep_time along start, apex and landing cell.
        iTween.MoveTo(gameObject, iTween.Hash("path", path, "time", time,"easetype", iTween.EaseType.linear));
        
        m_state = STATE.START;
    }

    public override void Update()
    {
        if(m_state != STATE.START)
        {
            return;
        }

        // 0.05 squared distance is about 0.22 units. The iTween path must bring the unit that
        // close, or the landing is never handled.
        float sqr_mag = Vector3.SqrMagnitude(gameObject.GetPosition() - m_targetPos);
        if(sqr_mag < 0.05f)
        {
            OnHitFlyOver();
        }
    }

    private void OnHitFlyOver()
    {
        // Set first so the landing is handled only once.
        m_state = STATE.END;

        string attackerId = state_ps.GetString("attacker_id");
        string attacker_uid = state_ps.GetString("attacker_uid");
        GameObject sender = state_ps.GetObject("sender") as GameObject;
        JsonTree attacker_naked_ncp = state_ps.GetSubJsonTree("attacker_naked_ncp");
        string camp = state_ps.GetString("camp");
        int attackerLevel = state_ps.GetInt("attacker_level");

        JsonTree skill_prop = state_ps.GetSubJsonTree("skill_prop");
        JsonTree attackerNcp = state_ps.GetSubJsonTree("attacker_naked_ncp");
        JsonTree moveableEcp = state_ps.GetSubJsonTree("effect_ecp");
        JsonTree moveableEcpPercent = state_ps.GetSubJsonTree("effect_ecp_p");

        string hit_fx_id = state_ps.GetString("hit_fx_id");
        if(!string.IsNullOrEmpty(hit_fx_id))
        {
            gameObject.GetAvatarController().AddFX(gameObject, hit_fx_id);
        }

        List<string> attachEffectID = state_ps.GetStringList("attach_effect_id");
        // Adds each configured effect from the sender onto this unit, all using the same attacker
        // data.
        foreach (string fx_id in attachEffectID)
        {
            EffectBuilder.AddXObjectEffect(sender, gameObject, fx_id, skill_prop, camp,
                                                              attackerId, attacker_uid, attackerNcp,
                                                              moveableEcp, moveableEcpPercent, attackerLevel, false);        
        }

        // The flight ends by resuming the controller's last state, not through the parent
        // composite.
        m_behaviorCtrl.ResumeLastState();
    }

    public override bool IsCanUseActivateSkill()
    {
        return false;
    }
}
