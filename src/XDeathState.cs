/*
 * Plays the death sequence for a combat object. It fires a die event and clears effects and the
 * stand position. After the Death animation it either requests a relive or fades out over two
 * seconds. After the fade it drops a corpse unless that is disabled, then destroys the object.
 */
using UnityEngine;

public class XDeathState: XBehaviorState {
	public XDeathState(string name, BehaviorController ctrl) : base(name, ctrl){}
		
	float m_deathOverTime;
	float m_fadeOutOverTime;

	private enum STATE {DEATH, FADE_OUT, DESTROY}
	private STATE m_state;

	/// <summary>
	/// Only Relive may replace this state.
	/// </summary>
	public override bool CanTransferTo (string next_state, JsonTree ps) {
		if ("Relive" == next_state) {
			return true;
		}
		return false;
	}

	public override void Start (JsonTree cfg) {
		base.Start (cfg);
		m_state = STATE.DEATH;
		m_propCtrl.SetInt("rage", 0, true);
		m_propCtrl.SetBool("show_blood_bar", false, true);
		m_deathOverTime = GetTime() + m_animCtrl.GetAnimationLength("Death");
		// The killer comes from cfg, which OnDeath fills through JsonTree.Create("killer",
		// killer).
		XEvent event_die = XEvent.Create("die", "gameObject", gameObject, "killer", cfg.GetObject("killer"));

		gameObject.GetEventController().FireEvent(event_die);
		gameObject.GetEffectController().RemoveAllEffect();
		gameObject.GetAvatarController().RemoveAllFX();
		// The death sound name is res_path plus "_s_death"; for example, res_path "orc" gives
		// "orc_s_death".
		m_animCtrl.Play("Death", JsonTree.Create("sound", m_propCtrl.GetString("res_path") + "_s_death"));
		if (m_propCtrl.GetString("monster_type") != "boss" && (!gameObject.IsTower())) {
			DieFlyEffect_1();
		}
		GridManager.instance.ClearStandPos(gameObject);
	}

	public override void End () {
		base.End();
	}

	void DieFlyEffect_1 () {
	}

	public override void Update() {
		if (m_state == STATE.DEATH)
		{
			if (GetTime() > m_deathOverTime)
			{
				// With can_relive set, a request_relive event goes to the global event service and
				// the state stays DEATH.
				if (m_propCtrl.GetBool("can_relive"))
				{
					XEvent e = XEvent.Create("request_relive", "gameObject", gameObject);
					GlobalManager.instance.eventService.FireEvent(e);
				}
				else
				{
                    m_state = STATE.FADE_OUT;
                    // The two-second timer matches the FadeOut(2) duration.
                    m_fadeOutOverTime = GetTime() + 2f;
					m_avatarCtrl.FadeOut(2);
				}
			}
		}
		else if (m_state == STATE.FADE_OUT)
		{
			if (GetTime() > m_fadeOutOverTime) {
				m_state = STATE.DESTROY;
                // DESTROY is set before destroying, so no later update repeats the corpse and
                // destroy step.
                if (m_propCtrl.GetBool("is_not_create_corpse") == false)
                {
                    GlobalManager.instance.currentBattleState.CreateCorpse(gameObject.GetPosition());
                }
				ObjectBuilder.instance.DestroyXObject(gameObject);
			}
		}
	}

	public override bool IsTrackable() {return false;}
	public override bool IsCanUseActivateSkill() {return false;}
}
