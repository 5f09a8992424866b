/*
 * Moves the owner toward a target object, stopping at a configured distance, or to a fixed
 * position, and plays the Run animation while it moves. Start picks the mode from the runtime type
 * of the "target" config value. Any other value logs an error and returns to the previous state.
 * Each Update ends the move when the move controller stops reporting MOVING, or when the combat
 * controller can pick a skill at the current grid Z distance to the reference target. Between
 * those checks it switches between running and a timed jump. End stops the movement.
 */
using UnityEngine;

public class XMoveState : XBehaviorState
{
    // 目标位置：
    //	1.怪物移动至指定目标
    //	2.怪物移动至指定固定位置
    private enum STATE
    {
        IDLE,
        JUMP,
    }
    /// <summary>
    /// IDLE while running and JUMP while the jump clip plays. Every Start resets it to IDLE.
    /// </summary>
    private STATE m_state;
    /// <summary>
    /// Only target mode assigns this. In fixed-position mode it keeps whatever value it last had,
    /// and CanJump still compares that value with 8.
    /// </summary>
    private int m_dist;
    private Vector3 m_targetPos;
    /// <summary>
    /// Time at which the current jump ends. CanJump also counts its two-second cooldown from this
    /// value, so it serves as both the jump end and the cooldown start.
    /// </summary>
    private float m_jumpOverTime;

    public XMoveState(string name, BehaviorController ctrl)
        : base(name, ctrl)
    {
    }

    public override void Start(JsonTree cfg)
    {
        base.Start(cfg);
        m_state = STATE.IDLE;

        // 获取起始配置
        object specifyTarget = cfg.GetObject("target");

        // 根据起始配置进行初始化
        if (specifyTarget is GameObject)
        {
            GameObject target = specifyTarget as GameObject;
            m_dist = cfg.GetInt("distance");

            // If the move controller refuses the move, the state is left at once through
            // ResumeLastState and Run is never played.
            if (!m_movCtrl.MoveToFrontLine(target, m_dist))
            {
                OnMoveOver();
                return;
            }
            m_animCtrl.Play("Run");

        }
        else if (specifyTarget is Vector3)
        {
            m_targetPos = (Vector3)specifyTarget;

            if (!m_movCtrl.MoveToFixedPos(m_targetPos))
            {
                OnMoveOver();
                return;
            }
            m_animCtrl.Play("Run");
        }
        else
        {
            Debug.LogError("bad move state paras");
            m_behaviorCtrl.ResumeLastState();
        }
    }

    public override void Restart(JsonTree cfg)
    {
        Start(cfg);
    }

    public override void Update()
    {
        // Any controller state other than MOVING, such as arrival or a stop, ends this state.
        if (m_movCtrl.state != MoveController.STATE.MOVING)
        {
            OnMoveOver();
            return;
        }
        else
        {
            GameObject refTarget = m_behaviorCtrl.refTarget;
            if (refTarget != null)
            {
                int gridZDist = GridManager.instance.GetGridZDistance(gameObject.transform.position, refTarget.transform.position);
                string skid = m_combatCtrl.SelectBvrSkill(gridZDist);
                // A non-null skill id means a skill is usable at this grid distance, so the move
                // yields. The jump handling below still runs in the same frame.
                if (skid != null)
                {
                    OnMoveOver();
                }
            }

            if (m_state == STATE.JUMP)
            {
                if (GetTime() > m_jumpOverTime)
                {
                    EndJump();
                }
            }
            else if (CanJump())
            {
                StartJump();
            }
        }
    }

    private void OnMoveOver()
    {
        m_behaviorCtrl.ResumeLastState();
    }

    public override void End()
    {
        base.End();
        m_movCtrl.StopMove();
    }

    private void StartJump()
    {
        m_state = STATE.JUMP;
        m_animCtrl.Play("Jump");
        // Example: a jump starting at time 10 with a 1.5 s clip ends after 11.5, and CanJump
        // allows the next jump only after 13.5.
        m_jumpOverTime = GetTime() + m_animCtrl.GetAnimationLength("Jump");
    }

    private bool CanJump()
    {
        if (m_state == STATE.JUMP)
        {
            return false;
        }
        if (!m_animCtrl.HaveState("Jump"))
        {
            return false;
        }
        if (GetTime() < m_jumpOverTime + 2.0f)
        {
            return false;
        }
        // Only moves whose configured distance is at least 8 may jump.
        if (m_dist < 8)
        {
            return false;
        }
        return true;
    }

    private void EndJump()
    {
        m_state = STATE.IDLE;
        m_animCtrl.Play("Run");
    }
}
