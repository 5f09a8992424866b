/*
 * Celebrates a win. It clears effects and plays the first available of Win, Jump or Attack2 with a
 * matching sound. It faces the camp's attack direction and moves to CombatOver when the animation
 * ends, or at once if none of these clips exists.
 */
using UnityEngine;

public class XHappyState : XBehaviorState {
	public XHappyState(string name, BehaviorController ctrl) : base(name, ctrl){}

	float m_overTime;

	public override void Start (JsonTree cfg) {
		gameObject.GetEffectController().RemoveAllEffect();
		gameObject.GetAvatarController().RemoveAllFX();
		gameObject.GetAvatarController().HiddenCombatBloodBar();
		base.Start (cfg);
		string animName = string.Empty;
		if (m_animCtrl.HaveState("Win")) {
			animName = "Win";
		} else if (m_animCtrl.HaveState("Jump")) {
			animName = "Jump";
		} else if (m_animCtrl.HaveState("Attack2")) {
			animName = "Attack2";
		}
		if (animName != string.Empty) {
			// The sound suffix is the lowercased clip name, so Win gives res_path + "_s_win".
			string sound = m_propCtrl.GetString("res_path") + "_s_" + animName.ToLower();
			m_overTime = GetTime() +  m_animCtrl.GetAnimationLength(animName);
			m_animCtrl.Play(animName, true, JsonTree.Create("sound", sound));
		} else {
			OnHiddenComplete();
		}

		gameObject.transform.forward = GlobalManager.GetCampAttackDirection(gameObject);
	}

	public override void Update() {
		if (GetTime() > m_overTime) {
			OnHiddenComplete();
		}
	}

    public void OnHiddenComplete() {
		m_behaviorCtrl.GotoState("CombatOver");
	}

	public override bool IsCanUseActivateSkill() {return false;}
	public override bool IsTrackable() {return false;}
}
