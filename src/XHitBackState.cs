/*
 * Knocks a unit some grid cells along its own facing axis as a sub-state. Start picks the rear or
 * front cell from the attacker's and the unit's forward vectors and tweens there over keep_time.
 * Update removes the state through its parent once that time has passed.
 */
using System.Collections;
using UnityEngine;

//状态异常　击退
public class XHitBackState : XCompatibleState
{
    private int m_distance;
    private float m_time;
    private float m_backOverTime;

    public XHitBackState(string name, BehaviorController ctrl)
        : base(name, ctrl)
    {

    }

    public override void Start(JsonTree cfg)
    {
        base.Start(cfg);

        m_animCtrl.Play("Idle");

        m_distance = cfg.GetInt("distance");
        m_time = cfg.GetFloat("keep_time");

        Vector3 pos = gameObject.GetPosition();

        GameObject attacker = cfg.GetObject("sender") as GameObject;
        // Example: the unit faces -z and the attacker faces +z toward it. dot is -1, so the rear
        // cell is used, which pushes the unit away from the attacker.
        float dot = Vector3.Dot(attacker.transform.forward, gameObject.transform.forward);

        Vector3? end_pos;
        if (dot < 0)
        {
            end_pos = gameObject.GetRearGridPosition (m_distance);
        }
        else
        {
            end_pos = gameObject.GetFrontGridPosition (m_distance);
        }
        
        // With no cell found, nothing moves and m_backOverTime keeps its previous value, which is
        // 0 on first use. Update then ends the state as soon as GetTime passes it.
        if(end_pos.HasValue)
        {
            Hashtable args = iTween.Hash("position", end_pos.Value, "time", m_time);
            iTween.MoveTo(gameObject, args);

            m_backOverTime = GetTime() + m_time;
        }
    }

    public override void Update()
    {
        if (GetTime() > m_backOverTime)
        {
            OnHitBackComplete();
        }
    }

    public void OnHitBackComplete()
    {
        m_parentState.RemoveCompatibleState(name);
    }

    public override bool CanTransferTo(string next_state, JsonTree ps)
    {
        if ("Happy" == next_state || "CombatOver" == next_state || next_state == "Death")
        {
            return true;
        }
        return false;
    }

    public override bool IsCanUseActivateSkill()
    {
        return false;
    }

    /// <summary>
    /// Unlike the other status states here, a knocked-back unit stays trackable.
    /// </summary>
    public override bool IsTrackable()
    {

        return true;
    }
}
