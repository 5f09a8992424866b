/*
 * Keeps the object out of play for keep_time seconds, then ends with ResumeLastState. While
 * hidden, it cannot be tracked, pause its animation or use active skills.
 */
using UnityEngine;

public class XHiddenState : XBehaviorState {
	public XHiddenState(string name, BehaviorController ctrl) : base(name, ctrl){}

	protected enum STATE {HIDDEN, END}

	protected float m_overTime;
	protected UnityEngine.GameObject m_sender;
	protected STATE m_state ;

	public override void Start (JsonTree cfg) {
		base.Start (cfg);
		m_sender = cfg.GetObject("sender") as GameObject;
		m_overTime = GetTime() + cfg.GetFloat("keep_time");
		m_state = STATE.HIDDEN;
	}

	public override void Update() {
		// END guards against calling ResumeLastState again on later updates.
		if (m_state == STATE.END) {
			return;
		}
		if (GetTime() > m_overTime) {
			OnHiddenComplete();
			return;
		}
	}
		
	public virtual void OnHiddenComplete() {
		m_state = STATE.END;
		m_behaviorCtrl.ResumeLastState();
    }

	public override bool IsTrackable() {return false;}
	public override bool IsCanPauseAnimation() { return false; }
	public override bool IsCanUseActivateSkill() {return false;}
}
