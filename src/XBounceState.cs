/*
 * Bounces a unit up and back down as a sub-state of a composite state. Start adds the optional FX,
 * plays Idle and tweens the unit up by height along its own up axis. Update then walks UP,
 * FLOATING and DOWN by comparing GetTime with stored end times. When DOWN ends, the state removes
 * itself through its parent composite. End removes the FX and puts the unit back at the position
 * saved when the rise began.
 */
using UnityEngine;

public class XBounceState : XCompatibleState
{
    enum STATE
    {
        UP,
        FLOATING,
        DOWN,
    }

    /// <summary>
    /// Only Update reads this to pick which end time to check. It advances UP to FLOATING to DOWN.
    /// </summary>
    private STATE m_state;
    /// <summary>
    /// Saved before the rise. The descent tween and End both return the unit here.
    /// </summary>
    private Vector3 m_oldPos;
    private float m_upOverTime;
    private float m_floatingOverTime;
    private float m_downOverTime;
    /// <summary>
    /// Stays empty when no fx_id is configured, so End removes an FX only if Start added one.
    /// </summary>
    private string m_fx_uid = string.Empty;

    public float keep_time
    {
        get { return state_ps.GetFloat("keep_time"); }
    }

    public string fx_id
    {
        get { return state_ps.GetString("fx_id"); }
    }

    //浮空时间
    public float floating_time
    {
        get { return state_ps.GetFloat("floating_time"); }
    }

    public float height
    {
        get { return state_ps.GetFloat("height"); }
    }
 
    public XBounceState(string name, BehaviorController ctrl)
        : base(name, ctrl)
    {

    }

    public override void Start(JsonTree cfg)
    {
        base.Start(cfg);

        if (!string.IsNullOrEmpty(fx_id))
        {
            m_fx_uid = m_avatarCtrl.AddFX(gameObject, fx_id);
        }
        m_animCtrl.Play("Idle");
        StartUpward();
    }

    public void StartUpward()
    {
        Vector3 pos = gameObject.transform.position;
        m_oldPos = pos;
        pos += gameObject.transform.up * height;

        // keep_time is split 3/5 for the rise and 2/5 for the fall. The float between them lasts
        // floating_time and is not part of keep_time. Example: keep_time 5 gives a 3 s rise and a
        // 2 s fall.
        float t = keep_time * 3.0f / 5.0f;

        iTween.MoveTo(gameObject, iTween.Hash("position", pos, "time", t, "easetype", iTween.EaseType.linear));

        m_state = STATE.UP;
        // Set to the tween's end, so Update switches to FLOATING once the linear move has had its
        // full time.
        m_upOverTime = GetTime() + t;
    }

    public void StartFloating()
    {
        m_state = STATE.FLOATING;
        m_floatingOverTime = GetTime() + floating_time;
    }

    public void StartDown()
    {
        float t = keep_time * 2.0f / 5.0f;
        iTween.MoveTo(gameObject, iTween.Hash("position", m_oldPos, "time", t, "easetype", iTween.EaseType.linear));

        m_state = STATE.DOWN;
        m_downOverTime = GetTime() + t;
    }

    public override void End()
    {
        if(m_fx_uid != string.Empty)
        {
            m_avatarCtrl.RemoveFX(m_fx_uid);
        }
        
        // Snaps back even if End comes mid-rise or mid-float, so an interrupted bounce never
        // leaves the unit in the air.
        gameObject.SetPosition(m_oldPos);
        base.End();
    }

    public override void Update()
    {
        switch (m_state)
        {
            case STATE.UP:
                {
                    if (GetTime() > m_upOverTime)
                    {
                        StartFloating();
                    }
                    break;
                }
            case STATE.FLOATING:
                {
                    if (GetTime() > m_floatingOverTime)
                    {
                        StartDown();
                    }
                    break;
                }
            case STATE.DOWN:
                {
                    if (GetTime() > m_downOverTime)
                    {
                        // Removal goes through the parent. If no sub-states remain, the parent
                        // resumes the controller's last state.
                        m_parentState.RemoveCompatibleState( name);
                    }
                    break;
                }
        }
    }

    public override bool CanTransferTo(string next_state, JsonTree ps)
    {
        // Only Happy, CombatOver or Death may replace the bounce.
        if ("Happy" == next_state || "CombatOver" == next_state || next_state == ("Death"))
        {
            return true;
        }
        return false;
    }

    public override bool IsCanUseActivateSkill()
    {
        return false;
    }
}
