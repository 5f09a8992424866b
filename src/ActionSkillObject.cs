/*
 * Runs a skill that plays out through the behavior controller. Start charges rage for active
 * skills, applies the initial effects to the caster, starts the cooldown for other skill types,
 * then sends the behavior into "SkillPrepare" and fires "use_skill". The skill's end is worked out
 * from three events that carry this skill's ID, each setting one of three flags. End recovers
 * rage, fires "use_skill_end" and clears the flags, so each cast is judged afresh. Update applies
 * the first-time cooldown once, then moves the skill from CD back to IDLE when the time is up.
 */
using UnityEngine;
using System.Collections.Generic;

public class ActionSkillObject : SkillObject
{
    /// <summary>
    /// The shown code sets this only to IDLE or CD. Start or InitFirstTimeCD puts it in CD, and
    /// Update or ResetCD takes it out.
    /// </summary>
    public SKILL_STATE skillState { get; private set; }

	private float m_skillStartTime;

	/// <summary>
	/// Absolute time, in GetTime units, at which the cooldown finishes. For example, a start at 10
	/// with a cd of 3 gives 13.
	/// </summary>
	private float m_cdOverTime;

    /// <summary>
    /// The first-time cooldown is applied on the first Update call, not in the constructor.
    /// </summary>
    private bool m_isInitCD;

	public ActionSkillObject(CombatController ctrl, string skillID) : base(ctrl, skillID)
	{
		skillState = SKILL_STATE.IDLE;
        m_isInitCD = false;
        // The end listeners are registered once per instance, in the constructor. They stay active
        // across every later cast.
        InitSkillEndEvent();		
	}

	/// <summary>
	/// The three end flags. __InitSkillEndState clears them, and the event listeners below set
	/// them.
	/// </summary>
	private bool m_isSkillPreBroken;
	private bool m_isSkillExeStateEnd;
	private bool m_isAttackEnd;
	private void __InitSkillEndState()
	{
		m_isSkillPreBroken = false;
		m_isSkillExeStateEnd = false;
		m_isAttackEnd = false;
	}

	private void __CheckIsSkillEnd()
	{
		// A broken pre-state ends the skill at once. Otherwise both the execute-state end and the
		// attack end must have arrived, in either order.
		if(m_isSkillPreBroken || (m_isSkillExeStateEnd && m_isAttackEnd))
		{
			End();
		}
	}

	private void InitSkillEndEvent()
	{
		__InitSkillEndState();
		m_eventCtrl.SetEventListener("attack_end", null, (e)=>
		{
			// Every skill on this object hears the same events, so only events tagged with this
			// skill's ID are counted.
			if(e.ps.GetString("skill_id") == m_skillID)
			{
				m_isAttackEnd = true;
				__CheckIsSkillEnd();

				// The "flow_skill_broken" text is shown only for a broken active skill while the
				// battle state is START.
				if(e.ps.GetBool("broken"))
				{
					SKILL_TYPE skill_type = skillProp.GetEnum<SKILL_TYPE>("skill_type");
					if(skillProp.GetEnum<SKILL_TYPE>("skill_type") == SKILL_TYPE.ACTIVE_SKILL)
					{
						if(GlobalManager.instance.currentBattleState.battleState == BATTLE_STATE.START)
						{
							m_avatarCtrl.FlowTextByID("flow_skill_broken", Localization.Get(skillProp.GetString("name")));
						}
					}
				}
			}
		});

		m_eventCtrl.SetEventListener("broken_skill_pre_state", null, (e)=>
		{
			if(e.ps.GetString("skill_id") == m_skillID)
			{
				m_isSkillPreBroken = true;
				__CheckIsSkillEnd();

				SKILL_TYPE skill_type = skillProp.GetEnum<SKILL_TYPE>("skill_type");
				if(skillProp.GetEnum<SKILL_TYPE>("skill_type") == SKILL_TYPE.ACTIVE_SKILL)
				{
					if(GlobalManager.instance.currentBattleState.battleState == BATTLE_STATE.START)
					{
						m_avatarCtrl.FlowTextByID("flow_skill_broken", Localization.Get(skillProp.GetString("name")));
					}
				}
			}
		});

		m_eventCtrl.SetEventListener("skill_exe_state_end", null, (e)=>
		{
			if(e.ps.GetString("skill_id") == m_skillID)
			{
				m_isSkillExeStateEnd = true;
				// An execution that is not an attack gets no "attack_end" to wait for, so it marks
				// the attack end itself. With is_attack true, the skill waits for "attack_end".
				if(!e.ps.GetBool("is_attack"))
				{
					m_isAttackEnd = true;
				}
				__CheckIsSkillEnd();
			}
		});
	}
	
	public override bool Start(Vector3 refPos)
	{
		base.Start(refPos);

		// skillProp is null when the base constructor found no prop for this ID. Start then fails
		// without charging rage or changing state.
		if(skillProp == null)
		{
            Debug.LogError("skill prop is null skillID:" + m_skillID);
            return false;
		}

        SKILL_TYPE skill_type = skillProp.GetEnum<SKILL_TYPE>("skill_type");
        if(skill_type == SKILL_TYPE.ACTIVE_SKILL)
        {
            // In the "editor" state, active skills skip the rage cost but still enter the active
            // skill state.
            if(GlobalManager.instance.currentState.name != "editor")
            {
                int max_rage = m_combatCtrl.GetCombatProps().GetInt("max_rage");
                int rage = m_propCtrl.GetInt("rage");
                // Rage must be at least max_rage, and only max_rage is taken. For example, with
                // max_rage 100, a rage of 120 leaves 20, while a rage of 80 makes Start fail.
                if( max_rage > rage )
                {
                    Debug.LogError("skill rage not enough");
                    return false;
                }
                m_propCtrl.SetInt("rage", (rage-max_rage), true);
            }
            
            m_activeSkillCtrl.EnterActiveSkillState();
        }


		//hard code
		List<string> init_effect_ids = skillProp.GetStringList("init_effect_id");
		EffectController effect_ctrl = gameObject.GetEffectController();
		// Each initial effect uses the caster as both sender and master. An effect that
		// EffectBuilder fails to create is skipped.
		foreach(string effect_id in init_effect_ids)
		{
            XEffect effect = EffectBuilder.CreateEffect(JsonTree.Create("effect_id", effect_id,
			                                        "sender", gameObject, 
			                                        "master", gameObject,
			                                        "belong_skill_id", m_skillID,
													"level", skillProp.GetInt("level"),
			                                        "must_be_hit", true));
			if(effect != null)
				effect_ctrl.AddEffect(effect);
		}

        // Active skills get no timed cooldown here. IsCanUse instead requires full rage for
        // non-bvr active skills.
        if(skill_type != SKILL_TYPE.ACTIVE_SKILL)
        {
            float cd = GetSkillCD(skillProp);
            // Example: a start time of 50 with a cd of 2.5 puts the skill in CD until GetTime
            // passes 52.5.
            m_skillStartTime = GetTime();
            m_cdOverTime = m_skillStartTime + cd;
            skillState = SKILL_STATE.CD;
        }

		JsonTree ps = new JsonTree();
		ps.SetSubJsonTree("skillProp", skillProp);
		ps.SetObject("refPos", refPos);
		bool ret = m_behaviorCtrl.GotoState("SkillPrepare", true, false, ps);

        //use skill event
        JsonTree event_ps = new JsonTree();
        event_ps.SetString("skill_id", m_skillID);
        // "use_skill" is fired on the caster's object. TotemController listens for it on its
        // summoner to mirror skills.
        gameObject.FireEvent("use_skill", event_ps);		
		return true;
	}

    protected override void End()
    {
		base.End();	
        // Rage is recovered every time the skill ends, whether it was broken or completed.
        m_combatCtrl.AttackRecoverRage();

		m_eventCtrl.FireEvent("use_skill_end", JsonTree.Create("skill_id", m_skillID));

        // The flags are cleared after "use_skill_end" is fired, so events from the next cast start
        // from false.
        __InitSkillEndState();
    }

	public override void Update ()
	{
        base.Update();

        if (!m_isInitCD)
        {
            m_isInitCD = true;
            InitFirstTimeCD();
        }

        switch (skillState)
		{
            case SKILL_STATE.CD:
                // The cooldown ends only once time is strictly past m_cdOverTime. "skill_cd_over"
                // is fired only for the main player's hero.
                if (GetTime() > m_cdOverTime)
                {
                    skillState = SKILL_STATE.IDLE;
                    if (gameObject.IsMainPlayerHero())
                    {
                        JsonTree ps = new JsonTree();
                        ps.SetString("skill_id", m_skillID);
                        gameObject.FireEvent("skill_cd_over", ps);
                    }
                }
                break;
		}
	}

	public void ResetCD()
	{
		// ResetCD leaves m_cdOverTime unchanged, and the next non-active Start recomputes it.
		skillState = SKILL_STATE.IDLE;
	}

    private void InitFirstTimeCD()
    {
        SKILL_TYPE skill_type = skillProp.GetEnum<SKILL_TYPE>("skill_type");
        // Active and state skills never get a first-time cooldown.
        if(skill_type == SKILL_TYPE.ACTIVE_SKILL || skill_type == SKILL_TYPE.STATE_SKILL)
        {
            return;
        }
        // A missing "first_time_cd" defaults to 0, which leaves the skill IDLE from the first
        // Update.
        float time = skillProp.GetFloat("first_time_cd", 0f);
        if(time > 0f)
        {
            m_cdOverTime = time + GetTime();
            skillState = SKILL_STATE.CD;
        }
    }

    public float GetSkillCD(JsonTree skillProp)
    {
        SKILL_TYPE skillType = skillProp.GetEnum<SKILL_TYPE>("skill_type");
        // General skills take their cooldown from the caster's attack_speed, passed through
        // DamageObject.GetAttackSpeed. Every other type reads "cd" from the prop.
        if(skillType == SKILL_TYPE.GENERAL_SKILL)
        {
            float attackSpeed = m_combatCtrl.GetCombatProps().GetFloat("attack_speed");
            return DamageObject.GetAttackSpeed(attackSpeed);
        }
        else
        {
            return skillProp.GetFloat("cd");
        }
    }

	public virtual bool IsInCD()
	{
		if(skillState == SKILL_STATE.CD)
			return true;
		return false;
	}

    public override bool IsCanUse()
    {
        // The checks return false at the first one that fails, and base.IsCanUse is consulted only
        // when all of them pass.
        if (GameObjectEx.IsDead(gameObject))
            return false;

        GameObject target = m_behaviorCtrl.refTarget;
        if (target == null)
            return false;

        // A missing "usable" key counts as usable.
        if (skillProp != null && skillProp.GetBool("usable", true) == false)
            return false;

        //cool down
        if (IsInCD())
            return false;

        //skill forbid
        if (m_combatCtrl.IsForbidSkill(m_combatCtrl.GetSkillAttributeType(m_skillID)))
            return false;   

        //target skill should have target
        TARGET_CAMP camp = skillProp.GetEnum<TARGET_CAMP>("target_camp");
        // Skills aimed at the caster's own team without self, or at corpses, are blocked unless
        // FindTarget finds at least one target or grid around the current target's position.
        if ((camp == TARGET_CAMP.MY_TREAM && skillProp.GetBool("is_include_self") == false ) ||
            camp == TARGET_CAMP.CORPSE )
        {
            List<GameObject> targets;
            List<Vector3> grids;
            XSkillExecuteState.FindTarget(gameObject, target.GetPosition(), skillProp, out targets, out grids);
            if (targets.Count == 0 && grids.Count == 0)
            {
                return false;
            }
        }

        // These checks apply only to skills that IsBvrSkill rejects. An active skill also needs
        // rage exactly equal to max rage.
        if(!m_combatCtrl.IsBvrSkill(skillProp))
        {
            if(skillProp.GetEnum<SKILL_TYPE>("skill_type") == SKILL_TYPE.ACTIVE_SKILL &&
               m_combatCtrl.GetRage() != m_combatCtrl.GetMaxRage())
            {
                return false;
            }

            int row = gameObject.GetPropController().GetInt("formation_row");
            // When CanMoveForward returns FOUND for the caster's formation row toward the target,
            // the skill is not used.
            bool can_forward = gameObject.GetMoveController().CanMoveForward(target, row) == FIND_GRID_RESULT.FOUND;
            //if has forward collider, don't use skill
            if (can_forward)
                return false;
        }

        return base.IsCanUse();
    }
}
