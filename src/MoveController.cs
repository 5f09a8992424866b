/*
 * Moves a unit over the ground each frame toward either a fixed point or a grid cell near an
 * enemy, and reports how the move ended through a state value. MoveToFixedPos and MoveToFrontLine
 * set the mode and target and set MOVING; OnFrameUpdate then steps the position, follows terrain
 * height, turns the unit, and in enemy-seeking mode re-finds the enemy and a free cell every
 * frame. The cell headed for is marked with GridManager's want-go, cleared when the target cell
 * changes or StopMove runs. OnStart wires the property-change events and the combat freeze
 * listener.
 */
using UnityEngine;
using System;

/// <summary>
/// 怪物的一些行为
/// </summary>
[AddComponentMenu("Object/MoveController")]
public class MoveController : XObjectBehaviour {
    private enum MoveMode
    {
        SEEK_ENEMY, //追逐最近的敌人        
        POSITION,   //走到指定位置                
    }

    /// <summary>
    /// OnFrameUpdate acts only in MOVING; every other value is an end state that callers read
    /// through state or IsReachTarget.
    /// </summary>
    public enum STATE
    {
        IDLE,
        MOVING,
        REACH, //到达目标        
        FAIL_NO_ENEMY, //目标无敌人
        FAIL_NO_GRID_TO_GO, //没有格子可走
        FAIL_NO_PATH, //寻路失败
    }

    private STATE m_state = STATE.IDLE;
    private MoveMode m_moveMode;

    //部队中心
    private GameObject m_target;
    /// <summary>
    /// Grid distance handed to FindEmptyGridToGo; m_view_dist is the alert radius used for the
    /// per-frame enemy search.
    /// </summary>
    private int m_dist;
    private float m_view_dist;
    //最终位置
    private Vector3 m_targetPos = Vector3.zero;

    private EventController m_eventCtrl;
    /// <summary>
    /// "move_speed" is a percentage of base speed, default 100; 150 gives 1.5 x 6 = 9 units per
    /// second. Props are read on every access, so changes apply the next frame.
    /// </summary>
    private float m_speed {
        get{
            return this.GetCombatController().GetCombatProps().GetFloat("move_speed", 100) / 100.0f * m_baseSpeed;
        }
    }

    private Transform m_cachedTransform;

    /// <summary>
    /// Point tested for arrival and drawn by the gizmos.
    /// </summary>
    private Vector3 m_realTargetPos;

    /// <summary>
    /// -1 means no cell is reserved.
    /// </summary>
    private int m_target_grid_id = -1;

    //找路
    private UnityEngine.NavMeshPath m_navPath = new UnityEngine.NavMeshPath();
    private UnityEngine.NavMeshPath m_tempPath = new UnityEngine.NavMeshPath();

    private float m_baseSpeed = 6.0f; //怪物走资速度
    protected override void OnStart()
    {
        base.OnStart();
        var propCtrl = gameObject.GetPropController();
        var behaviorCtrl = gameObject.GetBehaviorController();
        m_eventCtrl = gameObject.GetEventController();
        m_eventCtrl.SetEventListener("property_change.n_cp.move_speed", this, delegate(XEvent e){
            SyncSpeed(e);
        });
        m_eventCtrl.SetEventListener("property_change.e_cp.move_speed", this, delegate(XEvent e){
            SyncSpeed(e);
        });
        m_eventCtrl.SetEventListener("property_change.e_cp_p.move_speed", this, delegate(XEvent e){
            SyncSpeed(e);
        });

        // If the unit has just been barred from moving, the move is cancelled and its cell
        // reservation released.
        m_eventCtrl.SetEventListener("property_change.no_move", this, delegate(XEvent e){
            if(behaviorCtrl.isNoMove)
            {
                StopMove();
            }
        });

        m_state = STATE.IDLE;
        m_target_grid_id = -1;
        m_targetPos = Vector3.zero;
        m_target = null;

        this.m_cachedTransform = transform;

        // Freeze changes pause or resume this component; OnFrameUpdate does nothing while paused.
        CombatFreezeController.instance.SetListener(this, delegate(XEvent e){
            if(CombatFreezeController.IsShouldBeFreeze(this.gameObject))
            {
                this.Pause();
            }else{
                this.Resume();
            }
        });
    }


    public override void Pause(){
        base.Pause();
    }

    public override void Resume(){
        base.Resume();
    }

    //停止移动
    public void StopMove()
    {
        // The reservation is released before state is cleared, then GridManager records where the
        // unit now stands.
        if(m_target_grid_id != -1){
            GridManager.instance.ClearWantGo(this.gameObject,  m_target_grid_id);
            m_target_grid_id = -1;
        }
        m_state = STATE.IDLE;
        m_targetPos = Vector3.zero;
        m_target = null;
        GridManager.instance.SetStandPos(this.gameObject);
    }

    public bool MoveToFixedPos(Vector3 pos)
    {
        m_moveMode = MoveMode.POSITION;
        return __Move(pos);
    }

    public bool MoveToFrontLine(GameObject go, int dist)
    {
        m_target = go;
        m_moveMode = MoveMode.SEEK_ENEMY;
        m_dist = dist;        
        // Any result other than FOUND, including ALREADY, returns false without starting a move.
        var retA = GridManager.instance.FindEmptyGridToGo(gameObject, m_target, m_dist);   
        if(retA.result != FIND_GRID_RESULT.FOUND)
        {
            return false;
        }
        var grid_id = retA.grid_id;
        if(!__MoveToGrid(grid_id))
        {
            return false;
        }
        // Alert radius is read only after the move started.
        m_view_dist = gameObject.GetBehaviorController().behaviorCfg.GetFloat("alert_radius");
        return true;
    }



    private bool __Move(Vector3 targetPos)
    {
        LateInit();
        m_targetPos = targetPos;
        m_realTargetPos = targetPos;
        m_state = STATE.MOVING; 
        return true;     
    }

    private bool __MoveToGrid(int grid_id)
    {
        // Switching to a different cell releases the old reservation so a unit holds at most one
        // want-go mark.
        if(m_target_grid_id != grid_id)
        {
            GridManager.instance.ClearWantGo(gameObject, m_target_grid_id);
        }
        m_target_grid_id = grid_id;

        var tarPos = GridManager.instance.GetGridCenter(m_target_grid_id);
        if(!__Move(tarPos))
        {
            return false;            
        }
        GridManager.instance.SetWantGo(gameObject, m_target_grid_id);
        return true;
    }

    public bool IsReachTarget(){
        return m_state == STATE.REACH;
    }

    public STATE state{
        get{
            return m_state;
        }
    }

    private bool IsNearTargetPos()
    {
        // Horizontal distance only; within 0.1 units counts as arrived, whatever the height
        // difference.
        var sqrDist = GridManager.SqrDistanceXZ(m_realTargetPos, m_cachedTransform.position);
        return sqrDist < 0.01f;
    }

    public void FastMove(Vector2 pos)
    {
    }

    /// <summary>
    /// The step is taken first, then the outcome checked. Seek mode ends with FAIL_NO_ENEMY, REACH
    /// on ALREADY, FAIL_NO_GRID_TO_GO on NO_SPACE, or retargets when the free cell changes;
    /// position mode ends only on arrival.
    /// </summary>
    protected override void OnFrameUpdate () {
        if(m_state != STATE.MOVING)
        {
            return ;
        } 

        if(IsPaused())
        {
            return;
        }

        __RefreshMove();

        if(m_moveMode == MoveMode.SEEK_ENEMY)
        {
            // Re-queried each frame, so the chased enemy can change mid-move.
            m_target = GlobalManager.instance.currentBattleState.FindEnemy(this.gameObject, m_view_dist);
            if(m_target == null)
            {
                m_state = STATE.FAIL_NO_ENEMY;
            }
            else{
                var ret2 = GridManager.instance.FindEmptyGridToGo(gameObject, m_target, m_dist);
                if(ret2.result == FIND_GRID_RESULT.ALREADY)
                {
                    m_state = STATE.REACH;
                }
                else if(ret2.result == FIND_GRID_RESULT.NO_SPACE)
                {
                    m_state = STATE.FAIL_NO_GRID_TO_GO;
                }
                else{
                    var target_grid_id = ret2.grid_id;
                    if(m_target_grid_id != target_grid_id){
                        if(!__MoveToGrid(target_grid_id))
                        {
                            m_state = STATE.FAIL_NO_PATH;
                        }
                    }
                }
            }
        }
        else if(m_moveMode == MoveMode.POSITION)
        {
            if(IsNearTargetPos())
            {
                m_state = STATE.REACH;
            }
        }
    }

    private void __RefreshMove()
    {
        // MoveTowards never overshoots the target; terrain height is blended halfway with the
        // current y, so current 0 and ground 1 give 0.5, smoothing vertical steps.
        var nextPos = Vector3.MoveTowards(m_cachedTransform.position, m_targetPos, Time.deltaTime * m_speed);
        nextPos.y = GlobalManager.GetHeight(nextPos.x, nextPos.z);
        nextPos.y = Mathf.Lerp(m_cachedTransform.position.y, nextPos.y, 0.5f);
        m_cachedTransform.position = nextPos;
                
        //转向
        if(m_targetPos != nextPos)
        {  
            var dirVec = m_targetPos - nextPos;
            dirVec.y = 0;                
                
            var targetDir = dirVec.normalized;
            if(targetDir != Vector3.zero)
            {
                // Slerp with Time.deltaTime turns a frame-rate-sized fraction of the remaining
                // angle each frame, about one thirtieth at 30 fps.
                m_cachedTransform.forward = Vector3.Slerp(m_cachedTransform.forward, targetDir, Time.deltaTime);                
            }
        }
    }

    private void LateInit()
    {
    }

    private void SyncSpeed(XEvent e)
    {
    }

    

    private void OnDrawGizmos() {
        // Drawn only while moving with a target; black when the target is the main player hero,
        // red otherwise.
        if(m_state != STATE.MOVING || m_target == null)
        {
            return ;
        }
        if(m_target.IsMainPlayerHero())
        {
            Gizmos.color = Color.black;
            Gizmos.DrawSphere(m_realTargetPos, 0.1f);
        }else{
            Gizmos.color = Color.red;
            Gizmos.DrawSphere(m_realTargetPos, 0.1f);
        }
    }

    /// <summary>
    /// Query only: no reservation, target or state change.
    /// </summary>
    public FIND_GRID_RESULT CanMoveForward(GameObject target, int dist)
    {
        LateInit();
        return GridManager.instance.FindEmptyGridToGo(gameObject, target, dist).result;
    }       
}
