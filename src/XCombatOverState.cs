/*
 * Leaves the object idle after combat. It plays Idle, removes effects and FX, hides the blood bar,
 * and reports the object as untrackable and unable to use active skills.
 */
using UnityEngine;

public class XCombatOverState : XBehaviorState {
	public XCombatOverState(string name, BehaviorController ctrl) : base(name, ctrl){}
		
	public override void Start (JsonTree cfg) {
		base.Start (cfg);
		m_animCtrl.Play("Idle");
		gameObject.GetEffectController().RemoveAllEffect();
		gameObject.GetAvatarController().RemoveAllFX();
		gameObject.GetAvatarController().HiddenCombatBloodBar();
	}
		
	public override void End () {
		base.End();
	}

	public override bool IsCanUseActivateSkill() {return false;}
	public override bool IsTrackable() {return false;}
}
