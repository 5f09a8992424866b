/*
 * Plays the Damage animation once and, after the animation's length has passed, calls
 * ResumeLastState. Any state may interrupt it.
 */
using UnityEngine;

public class XLeanBackState : XBehaviorState {
	public XLeanBackState(string name, BehaviorController ctrl) : base(name, ctrl){}

	private float m_timeOver;

	public override void Start (JsonTree cfg) {
		base.Start (cfg);
		m_animCtrl.Play("Damage");
		m_timeOver = m_animCtrl.GetAnimationLength("Damage") + GetTime();
	}

	public override void Update() {
		if (GetTime() > m_timeOver) {
			m_behaviorCtrl.ResumeLastState();
		}
	}

	public override bool CanTransferTo(string new_state, JsonTree ps) { 
		return true;
	}
}
