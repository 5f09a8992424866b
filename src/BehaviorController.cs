/*
 * Drives one combat object's behavior through a finite state machine of XBehaviorState objects.
 * OnStart reads the behavior config named by the object's behavior_id property and registers the
 * states; the movement and knock-back states are added only when the config allows moving. It then
 * hooks freeze events to Pause and Resume and enters Idle. Think advances the machine only while
 * not paused, but OnFrameUpdate forwards every frame. States call back here for the reference
 * target, the auto flags, GotoState and ResumeLastState. Outside code requests transitions through
 * shortcuts such as MoveTo, OnHitBack and OnDeath.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

[AddComponentMenu("Object/BehaviorController")]
public class BehaviorController : XObjectBehaviour, IEnumerable<KeyValuePair<string, XBehaviorState>> {
	public bool autoFindEnemy { get {return m_autoFindEnemy;} }
	/// <summary>
	/// Refreshes the target lazily when it is null or no longer trackable. If auto-find is off,
	/// RefreshEnemy returns early, so the stale or null value is returned as it is.
	/// </summary>
	public GameObject refTarget {
		get {
			if (m_refTarget == null || (!m_refTarget.IsTrackable())) {
				RefreshEnemy(false);
			}
			return m_refTarget;
		}
	}
	/// <summary>
	/// Searches for an enemy within the config's alert_radius around this object. isForce lets a
	/// caller search even when auto-find is disabled.
	/// </summary>
	public void RefreshEnemy(bool isForce) {
		if (!m_autoFindEnemy && !isForce) {
			return;
		}
		float r = behaviorCfg.GetFloat("alert_radius");
		m_refTarget = GlobalManager.instance.currentBattleState.FindEnemy(gameObject, r);
	}
	public bool skill_dist_ready { get; set; }
	public JsonTree behaviorCfg { get; private set; }

	public bool isAutoUseSkill { get {return m_autoUseSkill;} }
	public bool isAutoUseActiveSkill {get {return m_autoUseActiveSkill;}}
	public bool isAutoUseAutoSkill {get {return m_autoUseAutoSkill;}}
	public bool isNoMove {get {return m_noMove;}}
	public bool isBati {get{return m_bati;}}
	public bool isWudi {get{return m_wudi;}}
	public FSM<XBehaviorState> fsm { get { return m_fsm; } }

	private bool m_autoFindEnemy = false;
	private bool m_autoUseActiveSkill = false;
	private bool m_autoUseAutoSkill = false;
	private bool m_autoUseSkill = false;
	private bool m_noMove = false;
	private bool m_bati = false;
	private bool m_wudi = false;
	private GameObject m_refTarget;

	private EventController m_eventCtrl ;
	private PropController m_psCtrl;
	private FSM<XBehaviorState> m_fsm = new FSM<XBehaviorState>();

	IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator();}

	protected override void OnStart()
	{
		base.OnStart();
		// The config must be loaded here, before the no_move check below, because that check reads
		// behaviorCfg.
		string behavior_id = gameObject.GetPropController().GetString("behavior_id");
		SetBehaviorID(behavior_id);
		m_bati = false;
		m_wudi = false;

		m_fsm.AddState(new XIdleState("Idle", this));

		m_fsm.AddState(new XAlertState("Alert", this));
		m_fsm.AddState(new XAlertWaitState("AlertWait", this));
		m_fsm.AddState(new XSkillExecuteState("SkillExecute", this));
		m_fsm.AddState(new XSkillPrepareState("SkillPrepare", this));

		// The states registered here stay fixed for the object's lifetime. A later SetNoMove
		// changes only the flag, not which states exist.
		if (behaviorCfg.GetBool("no_move") == false) 
		{
			m_fsm.AddState(new XLeanBackState("LeanBack", this));
			m_fsm.AddState(new XMoveState("Move", this));
			AddCompatibleState(new XHitBackState("HitBack", this));
			AddCompatibleState(new XHitFlyState("HitFly", this));
			AddCompatibleState(new XBounceState("Bounce", this));
			m_fsm.AddState(new XChargeState("Charge", this));
            m_fsm.AddState(new XLeanBackAndDizzyState("LeanBackAndDizzy", this));
		}

		AddCompatibleState(new XFrozenState("Frozen", this));
		AddCompatibleState(new XDizzyState("Dizzy", this));
        AddCompatibleState(new XNightmareState("Nightmare", this));
		m_fsm.AddState(new XDeathState("Death", this));
		m_fsm.AddState(new XReliveState("Relive", this));
		m_fsm.AddState(new XHappyState("Happy", this));
		m_fsm.AddState(new XSleepState("Sleep", this));
		m_fsm.AddState(new XCombatOverState("CombatOver", this));
		m_fsm.AddState(new XHiddenState("Hidden", this));
		m_fsm.AddState(new XTongXinYiTiState("TongXinYiTi", this));

		m_fsm.SetDefaultState("Alert");

        m_psCtrl = gameObject.GetPropController();
        m_eventCtrl = gameObject.GetEventController();
        // A freeze event pauses this controller unless the object is already dead.
        m_eventCtrl.SetEventListener("freeze", this, (XEvent xev) => { if ( !gameObject.IsDead()) { Pause();} });
		// Pauses or resumes depending on whether CombatFreezeController says this object should be
		// frozen right now.
		CombatFreezeController.instance.SetListener (this, (XEvent e) => {
			if (CombatFreezeController.IsShouldBeFreeze(gameObject, null)) {
				Pause();
			} else {
				Resume();
			}
		});

		// Alert is set as the default state, but the machine is entered in Idle.
		m_fsm.GotoState("Idle");
	}

	/// <summary>
	/// Runs per-frame state work whether or not the controller is paused; only Think checks
	/// IsPaused.
	/// </summary>
	protected override void OnFrameUpdate()
	{
		m_fsm.OnFrameUpdate();
	}

	public void Think() {
		if (IsPaused()) {
			return;
		}
		m_fsm.Update();
	}

	/// <summary>
	/// Registers an XCompositeState under the state's own name and the real state under that name
	/// with a leading underscore. For example, GotoState("HitBack") reaches the composite, while
	/// the XHitBackState is stored as "_HitBack". The composite must be built before the rename, or
	/// it would take the underscored name.
	/// </summary>
	private void AddCompatibleState(XCompatibleState state) {
		m_fsm.AddState(new XCompositeState(state.name, this));
		state.name = "_" + state.name;
		m_fsm.AddState(state); 
	}

	public bool GotoState(string name, bool restartSame,  bool pauseCurrent, JsonTree cfg = null) {
		return m_fsm.GotoState(name, restartSame, pauseCurrent, cfg);
	}

	/// <summary>
	/// Passes false for both restartSame and pauseCurrent.
	/// </summary>
	public bool GotoState(string name, JsonTree cfg = null) {
		return GotoState(name, false, false, cfg);
	}

	public XBehaviorState currentState { get{return m_fsm.current;} }
	public string currentStateName { get {return m_fsm.current == null ? "empty" :m_fsm.current.name;} }
	public string nextStateName { get {return m_fsm.nextState == null ? "empty" : m_fsm.nextState.name;} }
	public void ResumeLastState() {
		m_fsm.ResumeLastState();
	}

	public void MoveTo(Vector3 pos) {
		JsonTree param = new JsonTree();
		param.SetObject("target", pos);
		GotoState("Move", param);
	}

	/// <summary>
	/// Moves toward a GameObject rather than a point. XAlertState passes the formation row as the
	/// distance.
	/// </summary>
	public void MoveToFrontLine(GameObject go, float distance) {
		JsonTree param = new JsonTree();
		param.SetObject("target", go);
		param.SetFloat("distance", distance);
        param.SetString("name", "moveto");
		GotoState("Move", param);
	}

	public void SetAutoUseActiveSkill(bool b) {
		m_autoUseActiveSkill = b;
	}

	public void SetAutoUseAutoSkill(bool b) {
		m_autoUseAutoSkill = b;
	}

	public void SetAutoUseSkill(bool b) {
		m_autoUseSkill = b;
	}

	public void SetAutoBattle(bool b) {
		m_autoFindEnemy = b;
	}

	/// <summary>
	/// Also fires a no_move property-change event, so listeners on the PropController see the new
	/// value.
	/// </summary>
	public void SetNoMove(bool b) {
		m_noMove = b;
        m_psCtrl.FirePropertyChangeEvent("no_move");
	}

	public void SetBati(bool b) {
		m_bati = b;
	}

	public void SetWudi(bool b) {
		m_wudi = b;
	}

	public void Alert() {
		GotoState("Alert");
	}

	public void Idle() {
		GotoState("Idle");
	}

	public void LeanBack() {
		GotoState("LeanBack");
	}

	public void OnHitBack(float distance, float time) {
		JsonTree param = new JsonTree();
		param.SetFloat("distance", distance);
		param.SetFloat("time", time);
		GotoState("HitBack", param);
	}

	public void OnDeath(GameObject killer) {
		GotoState("Death", JsonTree.Create("killer", killer));
	}

	public void OnFrozen(JsonTree cfg) {
		// Unlike the other shortcuts, this passes pauseCurrent as true.
		GotoState("Frozen", false, true, cfg);
	}

	/// <summary>
	/// If the config is missing, it logs and returns without touching the flags, which leaves
	/// behaviorCfg null.
	/// </summary>
	public void SetBehaviorID(string behaviorid) {
		behaviorCfg = ConfigManager.GetConfig("behavior", behaviorid);
		if (behaviorCfg == null) {
			Debug.LogError("fail to find behavior config " + behaviorid);
			return;
		}
		m_autoFindEnemy = behaviorCfg.GetBool("auto_find_enemy");
		m_autoUseSkill = behaviorCfg.GetBool("auto_use_skill");
		m_autoUseAutoSkill = behaviorCfg.GetBool("auto_use_auto_skill");
		m_autoUseActiveSkill = behaviorCfg.GetBool("auto_use_active_skill");
		m_noMove = behaviorCfg.GetBool("no_move");
	}

	public void OnDamage(DamageObject dmg) {
		// Shows the combat blood bar for any monster_type other than boss.
		if (m_psCtrl.GetString("monster_type") != "boss") {
			gameObject.GetAvatarController().ShowCombatBloodBar();
		}
	}

	public IEnumerator<KeyValuePair<string, XBehaviorState>> GetEnumerator() {
		return m_fsm.GetEnumerator();
	}

	void OnDrawGizmos() {
	}

	/// <summary>
	/// This check and the two below return false when no state is active. Otherwise they ask the
	/// current state, whose defaults in XBehaviorState are true.
	/// </summary>
	public bool IsTrackable() {
		if (m_fsm.current == null) {
			return false;
		}
		return m_fsm.current.IsTrackable();
	}

	public bool IsCanUseActivateSkill() {
		if (m_fsm.current == null) {
			return false;
		}
		return m_fsm.current.IsCanUseActivateSkill();
	}

	public bool IsCanPauseAnimation() {
		if (m_fsm.current == null) {
			return false;
		}
		return m_fsm.current.IsCanPauseAnimation();
	}

	/// <summary>
	/// The as cast yields null when the registered state is not an XCompatibleState. A state
	/// wrapped by AddCompatibleState is stored under its underscored name.
	/// </summary>
	public XCompatibleState GetCompatibleState(string name) {
		return m_fsm.GetState(name) as XCompatibleState;
	}
		
	[ContextMenu ("Execute")]
	private void __ShowTheCurrentState() {
		if (m_fsm.current == null) {
			Debug.Log("null");
		} else {
			Debug.Log(m_fsm.current.name);
		}
	}
}
