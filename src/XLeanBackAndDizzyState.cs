/*
 * Runs a three-step stun: the Damage animation, then Idle2Stun, then Stun with an effect for
 * keep_time seconds, after which ResumeLastState is called. Only Happy, CombatOver or Death may
 * interrupt it.
 */
using UnityEngine;

public class XLeanBackAndDizzyState : XBehaviorState {
	public XLeanBackAndDizzyState(string name, BehaviorController ctrl) : base(name, ctrl){}
	private float m_leanBackOverTime;
	private float m_idle2StunOverTime;
	private float m_dizzyOverTime;
	private string m_fx_uid;

	/// <summary>
	/// keep_time defaults to 3 seconds when state_ps lacks it.
	/// </summary>
	public float keep_time { get { return state_ps.GetFloat ("keep_time", 3f); } }

	public string fx_id { get { return state_ps.GetString("fx_id"); } }

	private enum STATE {LEAN_BACK, IDLE2STUN, DIZZY, FINISH}
	private STATE m_state ;

	public override void Start (JsonTree cfg) {
		base.Start(cfg);
		LeanBack();
	}

	void LeanBack() {
		m_animCtrl.Play("Damage");
		m_leanBackOverTime = m_animCtrl.GetAnimationLength("Damage") + GetTime();
		m_state = STATE.LEAN_BACK;
	}

	void Idle2Stun() {
		m_animCtrl.Play("Idle2Stun");
		m_idle2StunOverTime = m_animCtrl.GetAnimationLength("Idle2Stun") + GetTime();
		m_state = STATE.IDLE2STUN;
	}

	void Dizzy() {
		m_animCtrl.Play("Stun");
		// The FX uid is kept so that End can remove this effect.
		m_fx_uid = m_avatarCtrl.AddFX(gameObject, fx_id);
		m_dizzyOverTime = keep_time + GetTime();
		m_state = STATE.DIZZY;
	}

	/// <summary>
	/// Each phase starts the next once its end time passes. FINISH has no case, so later updates do
	/// nothing.
	/// </summary>
	public override void Update() {
		switch (m_state) {
		case STATE.LEAN_BACK:
			if (GetTime() > m_leanBackOverTime) {
				Idle2Stun();
			}
			break;
		case STATE.IDLE2STUN:
			if (GetTime() > m_idle2StunOverTime) {
				Dizzy();
			}
			break;
		case STATE.DIZZY:
			if (GetTime() > m_dizzyOverTime) {
				m_state = STATE.FINISH;
				m_behaviorCtrl.ResumeLastState();
			}
			break;
		}
	}

	public override void End () {
		m_avatarCtrl.RemoveFX(m_fx_uid);
		base.End();
	}

	public override bool IsCanUseActivateSkill() {return false;}

	public override bool CanTransferTo(string next_state, JsonTree ps) {
		if ("Happy" == next_state || "CombatOver" == next_state || next_state == "Death") {
			return true;
		}
		return false;
	}
} 
