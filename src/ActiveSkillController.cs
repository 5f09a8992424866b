/*
 * Drives a unit's single active skill. At start it picks the first entry of the unit's "skill"
 * config whose skill_type is ACTIVE_SKILL and reads that skill's animation length and freeze_time,
 * then tracks an IDLE or ACTIVE_SKILL_STATE state. EnterActiveSkillState may freeze the whole
 * combat through CombatFreezeController. That freeze ends in SmartUpdate once m_freezeOverTime
 * passes, or, when freeze_time is 0, on the skill's use_skill_end event or the unit's death. The
 * same freeze controller pauses and resumes this component, and CheckAndUseActiveSkill is the
 * auto-cast path through the behavior and combat controllers.
 */
using System;
using UnityEngine;

public class ActiveSkillController : XObjectBehaviour
{
	/// <summary>
	/// Stays empty when the unit has no active skill, which makes IsCanUseActiveSkill false and
	/// makes UseActiveSkill log and return null.
	/// </summary>
	private string m_activeSkillID;
	private JsonTree m_skillProp;
	private CombatController m_combatCtrl;
	
	private enum STATE{IDLE,ACTIVE_SKILL_STATE};
	private STATE m_state;
	/// <summary>
	/// True only between a freeze start and a freeze end that both passed IsCanFreezeCombat, so an
	/// end notification is not sent for a freeze that never began.
	/// </summary>
	private bool m_isFreezeCombat;
	private float m_animationTime;
	private float m_freezeTime;
	private float m_freezeOverTime;

	private EventController m_eventCtrl;
	private PropController m_propCtrl;
	private BehaviorController m_behaviorCtrl;
	private AvatarController m_avatarCtrl;
	
	public string activeSkillID{
		get{
			return m_activeSkillID;
		}
	}
	protected override void OnStart ()
	{
		base.OnStart ();
		m_combatCtrl = gameObject.GetCombatController();
		m_eventCtrl = gameObject.GetEventController();
		m_propCtrl = gameObject.GetPropController();
		m_behaviorCtrl = gameObject.GetBehaviorController();
		m_avatarCtrl = gameObject.GetAvatarController();
		JsonTree skillsProp = gameObject.GetPropController().GetSubJsonTree("skill");

		// 查找主动技能ID
		m_activeSkillID = string.Empty ;
		// The first match in the iteration order of the "skill" subtree wins, and later active
		// skills are ignored.
		foreach( var keyAndValue in skillsProp )
		{
			JsonTree skillProp = m_combatCtrl.GetSkillProp (keyAndValue.Key);
			if( skillProp.GetInt("skill_type") == (int)SKILL_TYPE.ACTIVE_SKILL )
			{
				m_activeSkillID = keyAndValue.Key;
				break;
			}
		}
		if( m_activeSkillID != string.Empty )
		{
			m_skillProp = m_combatCtrl.GetSkillProp (m_activeSkillID);
			string actionID = m_skillProp.GetString("execute_action_id");
			float actionLength = gameObject.GetAnimationController().GetAnimationLength(actionID);
			m_animationTime = actionLength;
			// The freeze never outlasts the animation: freeze_time 3 with an action length of 2
			// gives 2, while a negative value is kept and later disables freezing.
			m_freezeTime = Mathf.Min(m_skillProp.GetFloat("freeze_time"),actionLength);
			
			m_eventCtrl.SetEventListener("use_skill_end",
			                            this,delegate(XEvent e){
													// Other skills ending on this unit are ignored, and
													// only the active skill leaves the state.
													if( e.ps.GetString("skill_id") == m_activeSkillID)
													{
														LeaveActiveSkillState();
														if( m_isFreezeCombat )
														{
															NotifyActiveSkillFreezeEnd();
														}
													}
			                            });
			// Deadline polling in SmartUpdate only runs for units that have an active skill.
			m_waitInterval = 0.1f;
			StartSmartUpdate();
		}
		else
		{
			if( m_propCtrl.GetString("type") == "hero" )
			{
				// Only heroes without an active skill are reported, and other unit types are
				// silently left without one.
				GlobalManager.LogException( new Exception("hero has not activate skill, hero id:" + m_propCtrl.GetString("id")) );
			}
		}
		gameObject.GetEventController().SetEventListener("die",this,delegate (XEvent e) {
			if( IsActiveSkillState() )
			{
				LeaveActiveSkillState();
				if( m_isFreezeCombat )
				{
					NotifyActiveSkillFreezeEnd();
				}
			}
		});

		// Pauses this component whenever the current combat freeze applies to this unit, and
		// resumes it otherwise.
		CombatFreezeController.instance.SetListener(this, delegate (XEvent e) {
			if( CombatFreezeController.IsShouldBeFreeze(gameObject, null) )
			{
				Pause();
			}
			else
			{
				Resume();
			}
		});

		m_state = STATE.IDLE;
	}

	protected override void SmartUpdate ()
	{
		base.SmartUpdate ();
		// Ends a timed freeze once its deadline passes; a zero freeze_time is excluded here and is
		// ended by the use_skill_end or die listeners instead.
		if( !IsFreezeTimeEndAfterSkillEnd() && m_isFreezeCombat && GetTime() >= m_freezeOverTime )
		{
			NotifyActiveSkillFreezeEnd();
		}
	}

	public void CheckAndUseActiveSkill()
	{
		if( !gameObject.IsMainPlayerHero() && gameObject.GetBehaviorController().IsPaused() )
		{
			return;
		}
		if(m_behaviorCtrl.isAutoUseActiveSkill && IsCanUseActiveSkill() )
		{
			UseActiveSkill();
		}
	}
	public SkillObject UseActiveSkill()
	{
		if(m_activeSkillID == string.Empty)
		{
			Debug.LogError("had not active skill");
			return null;
		}

		if( IsActiveSkillState() )
		{
			// Re-entering while the skill is still active is only expected in the editor battle
			// state.
			GlobalManager.Assert(GlobalManager.instance.currentBattleState.name == "editor");
		}

		GameObject actor = GlobalManager.instance.FindRefGameObject(gameObject);
		return m_combatCtrl.UseSkill(actor,m_activeSkillID);
	}
	
	// 是否可以暂停一下战斗
	private bool IsCanFreezeCombat()
	{
		// A negative freeze_time disables freezing in every battle type.
		if( m_freezeTime < 0 )
		{
			return false;
		}
		string battleType = GlobalManager.instance.currentBattleState.name;
		if( battleType == "arena" || battleType == "auto_combat")
		{
			return false;
		}
		else if( battleType == "twm" || battleType == "wml" )
		{
			return true;
		}
		else if( battleType == "blood_battle" )
		{
			return gameObject.IsMainPlayerHero();
		}
		else
		{
			return  gameObject.IsMainPlayerHero();
		}
	}
	
	// 进入主动技能状态
	public void EnterActiveSkillState()
	{
		// Example: at time 10 with freeze 1.5 and animation 2, the freeze ends at 11.5 and the
		// skill at 12, and the clamp in OnStart keeps this assert true.
		m_freezeOverTime = GetTime() + m_freezeTime;
		float activeSkillOverTime =  GetTime() + m_animationTime;
		GlobalManager.Assert(m_freezeOverTime <= activeSkillOverTime );
		
		m_state = STATE.ACTIVE_SKILL_STATE;
		NotifyActiveSkillFreezeStart();
		m_avatarCtrl.SetOverlay(true);
	}
	
	// 离开主动技能状态
	private void LeaveActiveSkillState()
	{
		m_state = STATE.IDLE;
		m_avatarCtrl.SetOverlay(false);

	}
	
	// 主动技能暂停战斗开始通知
	private void NotifyActiveSkillFreezeStart()
	{
		if( IsCanFreezeCombat() )
		{
			m_isFreezeCombat = true;
			CombatFreezeController.instance.NotifyEnterCombatFreezeState(m_propCtrl.GetString("uid"));
		}		
	}

	// 主动技能暂停战斗结束通知
	private void NotifyActiveSkillFreezeEnd()
	{
		if( IsCanFreezeCombat() )
		{
			m_isFreezeCombat = false;
			CombatFreezeController.instance.NotifyLeaveCombatFreezeState(m_propCtrl.GetString("uid"));
		}
	}
	
	// 冻结是否在技能结束后运行
	private bool IsFreezeTimeEndAfterSkillEnd()
	{
		return m_freezeTime == 0;
	}
	
	public bool IsShouldBeFreeze(string skillID)
	{
		//主动技能减慢玩家自己的速度，为看清使用技能的飘字，只有施放技能的玩家不被减速
		string battleType = GlobalManager.instance.currentBattleState.name;
		// For the main player hero, or in twm and wml battles, the unit is frozen only while
		// combat freeze is on and it is either not casting its active skill or is asked about a
		// different non-empty skill; every other unit gets true.
		if ( gameObject.IsMainPlayerHero() || battleType== "twm" || battleType== "wml")
		{		
			return CombatFreezeController.instance.IsCombatFreezeState()
				&& (!IsActiveSkillState() || (!String.IsNullOrEmpty(skillID)&&skillID!=m_activeSkillID)) ;
		}
		else
			return true;
	}
	
	public bool IsActiveSkillState()
	{
		return m_state == STATE.ACTIVE_SKILL_STATE;
	}

	public bool IsCanUseActiveSkill()
	{
		if( string.IsNullOrEmpty(m_activeSkillID))
		{
			return false;
		}
		
		if( IsActiveSkillState() )
		{
			return false;
		}
		if( !m_behaviorCtrl.IsCanUseActivateSkill() )
		{
			return false;
		}

		return m_combatCtrl.IsCanUseSkill(m_activeSkillID);
	}
};
