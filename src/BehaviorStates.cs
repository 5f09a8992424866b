/*
 * Holds the base class for behavior states, the Alert and AlertWait pair that forms a combat
 * object's main decision loop, and a trigger that wakes a sleeping object. On each update,
 * XAlertState either casts a skill or moves toward the reference target. When it does neither, it
 * falls back to AlertWait, which waits a short random time and returns to Alert.
 */
using UnityEngine;

public class SleepAlerter: MonoBehaviour {
    public GameObject alerter_object { get; set;}
    /// <summary>
    /// Ignores colliders not tagged XObject. When an enemy of alerter_object enters, it puts that
    /// object into Alert and destroys this trigger object so it does not fire again.
    /// </summary>
    void OnTriggerEnter(Collider col)
    {
        if (col.gameObject.tag != "XObject") {
            return;
        }
        if (col.gameObject.GetCombatController().IsEnemy(alerter_object))
        {
            alerter_object.GetBehaviorController().GotoState("Alert");
            Destroy(gameObject);
        }
    }
}

public class XAlertState : XBehaviorState {
	public XAlertState(string name, BehaviorController ctrl) : base(name, ctrl){}

	public override void Start (JsonTree cfg) {
		base.Start (cfg);
		m_animCtrl.Play("Idle");
		GridManager.instance.SetStandPos(gameObject);
		m_propCtrl.SetBool("show_name", false, true);
		m_behaviorCtrl.RefreshEnemy(false);
	}

	public override void Update() {
		// With no target, or with auto-find off, the state waits in AlertWait instead of acting.
		if (m_behaviorCtrl.refTarget == null || (!m_behaviorCtrl.autoFindEnemy)){
			m_behaviorCtrl.GotoState("AlertWait");
			return;
		}

		// The grid Z distance to the target drives SelectBvrSkill. A cast that returns a
		// SkillObject ends this update.
		int r = GridManager.instance.GetGridZDistance(gameObject.transform.position, m_behaviorCtrl.refTarget.transform.position);
		JsonTree skill_param;
		string skill_id = m_combatCtrl.SelectBvrSkill(r, out skill_param);
		if (skill_id != null) {
			SkillObject so = m_combatCtrl.UseSkill(m_behaviorCtrl.refTarget, skill_id);
			if (so != null) {
                return;
            }
        }

        int row = gameObject.GetPropController().GetInt("formation_row");
		bool inDist = true;
		bool canMove = (!m_behaviorCtrl.isNoMove);
		// When CanMoveForward finds a grid and moving is allowed, skill_dist_ready is cleared and
		// the object advances. If a grid is found but moving is off, the skill attempt below is
		// skipped and the object goes to AlertWait.
		inDist = m_movCtrl.CanMoveForward(m_behaviorCtrl.refTarget, row) == FIND_GRID_RESULT.FOUND;
		if (inDist) {
			if (canMove) {
				m_behaviorCtrl.skill_dist_ready = false;
				m_behaviorCtrl.MoveToFrontLine(m_behaviorCtrl.refTarget, row);
				return;
			}
		}
		// Only when no forward grid is found is skill_dist_ready set and a regular skill tried on
		// the target.
		if (!inDist) {
			m_behaviorCtrl.skill_dist_ready = true;
			JsonTree skill_out_param;
			string skill = m_combatCtrl.SelectSkill(m_behaviorCtrl.refTarget,  out skill_out_param);
			if (skill != null) {
				SkillObject so = m_combatCtrl.UseSkill(m_behaviorCtrl.refTarget, skill);
				if (so != null) {
					return;
				}
			}
		}
		m_behaviorCtrl.GotoState("AlertWait");
	}
}
		
public class XAlertWaitState : XBehaviorState {
	public XAlertWaitState(string name, BehaviorController ctrl) : base(name, ctrl){}
		
	private bool m_autoFindEnemy;
	private bool m_autoUseSkill;

	private float m_timeOver;
	public override void Start (JsonTree cfg) {
		base.Start (cfg);
		// Waits a random 0.4 to 0.8 seconds of GetTime before Update sends the object back to
		// Alert.
		m_timeOver = GetTime() +  Random.Range(0.4f, 0.8f);
	}
	public override void Update() {
		if (GetTime() > m_timeOver) {
			m_behaviorCtrl.GotoState("Alert");
		}
	}

	public override void OnEvent(JsonTree e) {
	}
}

public class XBehaviorState : IState {

	/// <summary>
	/// Caches the owner's controllers once, at construction. The components must therefore already
	/// be on the GameObject when BehaviorController.OnStart builds the states; the GetComponent
	/// lookups give null otherwise.
	/// </summary>
	public XBehaviorState(string name, BehaviorController ctrl) { 
		this.name = name;
		m_behaviorCtrl = ctrl;
		gameObject = ctrl.gameObject;
		m_movCtrl = gameObject.GetMoveController();
		m_animCtrl = gameObject.GetComponent<AnimationController>();
		m_combatCtrl = gameObject.GetComponent<CombatController>();
        m_propCtrl = gameObject.GetPropController();
        m_avatarCtrl = gameObject.GetAvatarController();
        m_effectCtrl = gameObject.GetComponent<EffectController>();
        m_eventCtrl = gameObject.GetComponent<EventController>();
	}

	public override void Start (JsonTree cfg) {
		base.Start(cfg);
	}

	/// <summary>
	/// These three capability checks default to true, and subclasses override them to false.
	/// </summary>
	public virtual bool IsTrackable() {
		return true;
	}

	public virtual bool IsCanUseActivateSkill() {
		return true;
	}

	public virtual bool IsCanPauseAnimation() {
		return true;
	}

	protected BehaviorController m_behaviorCtrl;
	protected MoveController m_movCtrl;
	protected AnimationController m_animCtrl;
	protected CombatController m_combatCtrl;
	protected AvatarController m_avatarCtrl;
	protected EffectController m_effectCtrl;
    protected PropController m_propCtrl;
    protected EventController m_eventCtrl;
    protected GameObject gameObject;
}
