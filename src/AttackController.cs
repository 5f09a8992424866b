/*
 * Runs one pooled attack. DoAttack resets counters and timing, runs StartAttack for self effects,
 * screen shake and an optional interrupt listener, then waits in WAIT_FOR_END. Subclasses schedule
 * work through DelayCall into a table of pooled AttackEvents and call DoExecute to turn skill
 * config into damage, heals and effects per target. Each frame, OnFrameUpdate fires due events and
 * returns them to the shared pool. Once the pending-callback and fx counters reach zero, or the
 * lifetime deadline passes, AttackEnd fires attack_end and hands the controller back to AttackMgr
 * under its attack_type.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class AttackController : XSmartBehaviour
{
	public enum STATE{START,WAIT_FOR_END,END};
	
	/// <summary>
	/// Holds the pending DelayCall callbacks, each an AttackEvent taken from the static pool shared
	/// by all controllers.
	/// </summary>
	protected List<AttackEvent> m_eventTable = new List<AttackEvent>();
	protected STATE m_state = STATE.END;
	
	static private SimplePool<AttackEvent> s_aePool = new SimplePool<AttackEvent>();
	/// <summary>
	/// Extra time, in GetTime units, that an attack may wait for outstanding callbacks before
	/// AttackEnd is forced.
	/// </summary>
	static private float s_maxLifeTime = 30;

	private float m_maxLifeTime;
	protected bool m_isCanBroken = false;
	private bool m_broken = false;
	/// <summary>
	/// Count of DelayCall callbacks still pending; together with the fx counter it must reach zero
	/// before the attack ends normally.
	/// </summary>
	protected float m_waitForFinishCallbackCount;
	/// <summary>
	/// Raised and lowered by subclasses for fx that have yet to report back.
	/// </summary>
	protected float m_waitForFxFinishCallbackCount;
	private AttackContext m_attackCxt;
	private string m_attackType;
	public  STATE state{ get{ return m_state;}}

	public string attackType{get{return m_attackType;}}
	public AttackContext attackCxt {
		set {
			// Must be set before DoAttack, because AttackEnd returns this controller to the pool
			// under the cached attack_type.
			m_attackCxt = value;
			m_attackType = m_attackCxt.skillProp.GetString("attack_type");
		}
		get { return m_attackCxt; }
	}

	protected override void OnStart()
	{
		base.OnStart ();
		// Pauses this attack while the freeze applies to its attacker and skill id, and resumes it
		// otherwise.
		CombatFreezeController.instance.SetListener(this, delegate(XEvent e){
			AttackContext cxt = attackCxt;
			if (CombatFreezeController.IsShouldBeFreeze(cxt.attacker, attackCxt.skillProp.GetString("id")))
			{
				Pause();
			}
			else
			{
				Resume();
			}
		});
	}

	// 战斗流程中需要处理的事件统一在Update中处理
	protected void Init()
	{
		// Controllers start in END and return to it in AttackEnd, so a pooled controller may only
		// be restarted after its previous attack finished.
		GlobalManager.Assert(m_state == STATE.END);
		// 初始化DoAttack状态
		m_waitForFinishCallbackCount = 0;
		m_waitForFxFinishCallbackCount = 0;
		m_state = STATE.START;
		m_broken = false;

		// 时间初始化
		TimeInit();
	}

	public override void TimeInit ()
	{
		base.TimeInit (true); //  加速同步
		// 为防止特效出现异常状况，如时间未及时归零，UGUI显像错误等情况，
		// 故需要添加最大声明周期判断，超时时强制销毁特效残留对象。
		m_maxLifeTime = s_maxLifeTime + GetTime();		
	}
	// 暂停
	public override void Pause()
	{
		// The guards make repeated pause or resume calls no-ops.
		if (IsPaused()) return;
		base.Pause();
	}
	// 继续
	public override void Resume()
	{
		if (!IsPaused()) return;
		base.Resume();
	}

	// 开始攻击
	public void DoAttack()
	{
		Init();
		
		// 开始攻击
		StartAttack();
		// 等待攻击结束退出
		WaitForAttackEnd();
	}

	public virtual void StartAttack()
	{
		AddMyselfEffect();
		CreateShakeFx();

		if (m_isCanBroken)
		{
			SetBrokenListener();
		}
	}

	private void SetBrokenListener()
	{
		// 设置攻击者被中断监听
		GameObject attacker;
		AttackContext cxt = attackCxt; attacker = cxt.attacker;
		if (attacker != null)
		{
			attacker.GetEventController().SetEventListener("skill_broken."
			+ attackCxt.skillProp.GetString("id"), this, Broken);
		}
	}

	private void ReMoveBrokenListener()
	{
		// 移除攻击者被中断监听
		GameObject attacker;
		AttackContext cxt = attackCxt; attacker = cxt.attacker;
		if (attacker != null)
		{
			attacker.GetEventController().RemoveEventListener("skill_broken."
			+ attackCxt.skillProp.GetString("id"), this, Broken);
		}
	}

	protected void WaitForAttackEnd()
	{
		m_state = STATE.WAIT_FOR_END;
		StartSmartUpdate();
	}

	protected override void OnFrameUpdate ()
	{
		base.OnFrameUpdate ();
		// 处理每一帧需要处理的事件
		List<AttackEvent> eventTable = m_eventTable;

		bool hasEventTriggered = false;
		// Count is read on every iteration, so events appended by a callback during this pass are
		// checked in the same pass.
		for(int i=0;i<eventTable.Count;i++)
		{
			AttackEvent e = eventTable[i];
			if( e.IsInRange(GetTime()) )
			{
				e.OnCall(XEvent.Empty);
				e.triggered = true;
				hasEventTriggered = true;
			}
		}
		// 删除已经调用过了的事件
		if( hasEventTriggered )
		{
			// Triggered events are copied to an array first, because removing from the list while
			// the Where query enumerates it would fail.
			AttackEvent[] toRemove = eventTable.Where( e => e.triggered ).ToArray();
			foreach(AttackEvent e in toRemove)
			{
				eventTable.Remove(e);
				s_aePool.Free(e);
			}
		}
		
		// 处理退出Attack流程
		if( m_state == STATE.WAIT_FOR_END )
		{
			// Example: two delayed damage ticks raise the count to 2, and each lowers it after
			// running; because firing happens above, AttackEnd can run in the same frame as the
			// last tick.
			if( m_waitForFinishCallbackCount + m_waitForFxFinishCallbackCount <= 0 )
			{
				// 顺利结束
				AttackEnd();
			}
			else if( GetTime() > m_maxLifeTime )
			{
				// 异常情况，为避免特效无法显示时剩余特效对象回调，做以下处理
				GlobalManager.LogException( new System.Exception("attack ctrl time out:skill id" + attackCxt.skillProp.GetString("id")));
				AttackEnd();
			}
		}
	}
	
	private void Broken(XEvent e)
	{
		if( m_state == STATE.END )
		{
			return;
		}
		// Pending callbacks are dropped and their count is zeroed, but the fx counter is kept, so
		// in-flight fx still hold the attack open; the flag is reported as "broken" in attack_end.
		m_eventTable.Clear();
		m_waitForFinishCallbackCount = 0;
		m_broken = true;
		WaitForAttackEnd();
	}

	// 攻击结束
	protected virtual void AttackEnd()
	{
		// 攻击结束事件
		if(attackCxt.attacker) {
			// attack_end is only sent to a living attacker.
			if (!attackCxt.attacker.IsDead()) 
				attackCxt.attacker.FireEvent("attack_end", JsonTree.Create("skill_id", attackCxt.skillProp.GetString("id"), "broken", m_broken));
		}
        if (m_isCanBroken)
		{
			ReMoveBrokenListener();
		}

		// 退出循环
		m_state = STATE.END;
		m_eventTable.Clear();
		// 回收
		OnDisable();
		AttackMgr.instance.Free(attackType,this);
	}

	public void DelayCall(float t , CsCallbackFunc cb )
	{
		// Zero or negative delays run at once and do not count toward the pending callbacks.
		if( t <= 0.0f )
		{
			cb.Invoke(XEvent.Empty);
			return;
		}
		m_waitForFinishCallbackCount++;
		// The fire time is absolute: t 0.5 at time 3.0 runs on the first frame where GetTime() is
		// at least 3.5, and the count is lowered after the callback.
		m_eventTable.Add (s_aePool.Allocate().Init(t+GetTime(),delegate(XEvent e) {
			cb.Invoke(XEvent.Empty);
			m_waitForFinishCallbackCount--;
		}));
	}

	// 进攻方是否已经死亡
	public bool IsAttackerDead()
	{
		return m_attackCxt.attacker == null || m_attackCxt.attacker.IsDead();
	}

	protected void AddMyselfEffect()
	{
		//注入自身特效
		JsonTree selfEffectList = m_attackCxt.skillProp.GetSubJsonTree("self_effect");
		if (selfEffectList != null)
		{
			if (IsAttackerDead())
			{
				return;
			}
			GameObject attacker = m_attackCxt.attacker;
			JsonTree nakedNcpProp = attackCxt.attackerNakedNcp;
			foreach (var e in selfEffectList)
			{
				JsonTree effect = e.Value as JsonTree;
				// Each self effect waits its begin_time and is skipped if the attacker has died by
				// then.
				DelayCall(effect.GetFloat("begin_time"), delegate(XEvent cb2)
				{
					if (IsAttackerDead())
					{
						return;
					}
					AddEffect(attacker, effect.GetString("id"));
				});
			}
		}
	}

	// 创建震屏特效
	private void CreateShakeFx()
	{
		JsonTree shakeFxInfo = m_attackCxt.skillProp.GetSubJsonTree("shake_effect");
		//主角才可播放攻击震屏
		if (m_attackCxt.camp != GlobalManager.main_combat_actor.GetPropController().GetString("camp"))
		{
			return;
		}

		if (shakeFxInfo != null)
		{
			foreach (var e in shakeFxInfo)
			{
				JsonTree effect = e.Value as JsonTree;
				DelayCall(effect.GetFloat("delay"), delegate(XEvent cb2)
				{
					BattleState state = GlobalManager.instance.currentBattleState;
					// Shakes that come due after the battle has ended, or when there is no battle
					// state, are skipped.
					if (state == null || state.battleState == BATTLE_STATE.END) return;
					string fxID = effect.GetString("fx_id");
					// 注入fx特效
					if (!string.IsNullOrEmpty(fxID))
					{
						ObjectBuilder.CreateFxEffect(JsonTree.Create("fx_id",fxID));
					}
				});
			}
		}
	}

	// 攻击执行
	protected void DoExecute(GameObject target)
	{
		try
		{
			if (target == null || target.IsDead())
			{
				return;
			}
			JsonTree myNakedNcpProp = m_attackCxt.attackerNakedNcp;
			JsonTree skillProp = m_attackCxt.skillProp;
			List<float> execute_begin_time = skillProp.GetFloatList("execute_begin_time");
			List<float> execute_depth = skillProp.GetFloatList("execute_depth");
			DAMAGE_TYPE damageType = m_attackCxt.damageType;
			GameObject attacker = m_attackCxt.attacker;
			
			int attackerLevel = m_attackCxt.attackerLevel;
			string targetCamp = target.GetPropController().GetString("camp");
			string myCamp = m_attackCxt.camp;

			// 根据情况改变伤害类型
			if (damageType == DAMAGE_TYPE.PHYSICAL_AND_HEAL || damageType == DAMAGE_TYPE.MAGICAL_AND_HEAL)
			{
				if (myCamp == targetCamp) damageType = DAMAGE_TYPE.HEAL;
				else if (m_attackCxt.damageType == DAMAGE_TYPE.PHYSICAL_AND_HEAL) damageType = DAMAGE_TYPE.PHYSICAL_ATTACK;
				else damageType = DAMAGE_TYPE.MAGICAL_ATTACK;
			}

			// NONE or an empty execute_depth applies only the target effects, whatever the camp.
			if (damageType == DAMAGE_TYPE.NONE || execute_depth.Count == 0)
			{
				// 注入特效,与伤害无关
				AddEffects(target);
			}
			else if (damageType == DAMAGE_TYPE.PHYSICAL_ATTACK || damageType == DAMAGE_TYPE.MAGICAL_ATTACK)
			{
				// Damage never lands on the attacker's own camp, and the heal branch below never
				// lands on other camps.
				if (myCamp == targetCamp) return;
				if (execute_begin_time.Count == 0)
				{
					for (int i = 0; i < execute_depth.Count; i++)
					{
						CombatController.DoDamage(target, DamageObject.GetDamageContext(attackCxt), execute_depth[i]);
					}
					AddEffects(target);
				}
				else
				{
					// execute_begin_time and execute_depth pair by index, so depth needs at least
					// as many entries: times [0, 0.3] with depths [100, 50] deal 100 at once and
					// 50 after 0.3.
					for (int i = 0; i < execute_begin_time.Count; i++)
					{
						// Locals are copied per iteration so each delayed closure keeps its own
						// amount and time.
						float damage = execute_depth[i];
						float time = execute_begin_time[i];
						DelayCall(time, delegate(XEvent cb2)
						{
							CombatController.DoDamage(target, DamageObject.GetDamageContext(attackCxt), damage);
						});
					}
					AddEffects(target);
				}
			}
			else if (damageType == DAMAGE_TYPE.HEAL)
			{
				if (myCamp != targetCamp) return;
				// One HealObject is built per target and reused by every heal tick.
				HealObject heal = new HealObject(target,HealObject.GetHealContext(attackCxt)); 
				if (execute_begin_time.Count == 0)
				{
					for (int i = 0; i < execute_depth.Count; i++)
					{
						CombatController.DoHeal(heal, execute_depth[i]);
					}
				}
				else
				{
					for (int i = 0; i < execute_begin_time.Count; i++)
					{
						float damage = execute_depth[i];
						float time = execute_begin_time[i];
						DelayCall(time, delegate(XEvent cb2)
						{
							CombatController.DoHeal(heal, damage);
						});
					}
				}
				AddEffects(target);
			}
		}
		// 临时屏蔽客户端crash
		catch (System.Exception e)
		{
			// Failures are logged, with the skill id when it is known, and are not rethrown.
			if (m_attackCxt.skillProp != null)
			{
				GlobalManager.LogError("skill id:" + m_attackCxt.skillProp.GetString("id") + e.ToString());
			}
			else
			{
				GlobalManager.LogException(e);
			}
		}
	}
	

	// 注入特效
	protected  void AddEffects(GameObject target)
	{
		JsonTree skillProp = m_attackCxt.skillProp;
		GameObject attacker = m_attackCxt.attacker;
		// 根据情况改变伤害类型
		JsonTree targetEffect = skillProp.GetSubJsonTree("target_effect");
		int skillLevel = skillProp.GetInt("level");
		List<float> execute_depth = JsonTree.ToFloatArray(skillProp.GetString("execute_depth"));
		
		int attackerLevel = attackCxt.attackerLevel;
		string myCamp = m_attackCxt.camp;
		
		// 注入特效
		if (targetEffect != null)
		{
			if (target == null || target.IsDead())
			{
				return;
			}
			foreach (var i in targetEffect)
			{
				JsonTree e = i.Value as JsonTree;
				string effectID = e.GetString("id");
				JsonTree effectProp = ConfigManager.GetConfig("effect", effectID);
				// A missing effect config logs and returns, so the remaining target effects of
				// this skill are not applied either.
				if (effectProp == null)
				{
					GlobalManager.LogException(new System.Exception("effect config error"));
					return;
				}
				
				List<float> begin_times = JsonTree.ToFloatArray(e.GetString("begin_time"));
				// begin_time is parsed as a list: an empty list applies the effect now, and
				// otherwise it is applied once per listed time if the target still lives.
				if (begin_times.Count == 0)
				{
					AddEffect(target, effectID);
				}
				else
				{
					foreach (float begin_time in begin_times)
					{
						DelayCall(begin_time, delegate(XEvent cb2)
						{
							if (target == null || target.IsDead())
							{
								return;
							}
							AddEffect(target,effectID);
						});
					}
				}
			}
		}
	}


	// 添加特效
	protected void AddEffect(GameObject target,string effectID)
	{
		EffectBuilder.AddXObjectEffect(attackCxt.attacker,target,attackCxt, effectID);
	}
	
	// 地雷
	protected void CreateLandMine(Vector3 pos)
	{
		JsonTree props = attackCxt.skillProp;
		float beginTimeAfterHit = props.GetFloat("landmine_begin_time");

		// Mine creation waits landmine_begin_time and counts as a pending callback, which keeps
		// the attack open until it runs.
		DelayCall(beginTimeAfterHit, delegate(XEvent cb) {
			ObjectBuilder.CreateLandMineObject(pos, attackCxt);
		});
	}
}
