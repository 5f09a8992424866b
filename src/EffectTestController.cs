/*
 * Checks the effect system with assertions on two test heroes. Test enters the battle state,
 * creates the A hero, then runs each scenario in turn, and each scenario creates the heroes it
 * needs before reading m_aHero and m_bHero. Most scenarios add effects to the B hero through
 * EffectController.AddEffect, where a non-empty uid counts as success. To test expiry without
 * waiting real time, they force the effect or behavior update directly and push effect timers
 * forward with AddSeconds.
 */
using System.Collections;
using UnityEngine;
using System;

public class EffectTestController : TestControllerBase
{
	/// <summary>
	/// ContextMenu makes the whole run available from the component's menu in the Unity editor.
	/// </summary>
	[ContextMenu("Test")]
	private void __Test()
	{
		StartCoroutine (Test ());
	}

	public override IEnumerator Test()
	{
		// Every step is yielded, so each scenario finishes before the next starts and the battle
		// state exists before any hero is created.
		yield return StartCoroutine (EnterBatteleState ());

		yield return StartCoroutine (CreateAHero ());

		yield return StartCoroutine (TestAddEffect ());
		yield return StartCoroutine (TestCurse ());
		yield return StartCoroutine (TestCannotBeHealed ());
		yield return StartCoroutine (TestCompositeEffects());
		yield return StartCoroutine (TestAddAllSpecialEffects ());
	}

	private IEnumerator TestCompositeEffects()
	{
		yield return StartCoroutine (CreateAHero ());
		yield return StartCoroutine (CreateBHero ());

		PropController bpropCtrl = m_bHero.GetPropController ();
		EffectController befCtrl = m_bHero.GetEffectController ();
		CombatController bcomCtrl = m_bHero.GetCombatController ();
		
		// Clears leftover effects, so the sub-state count checked below comes only from the three
		// effects added here.
		befCtrl.RemoveAllEffect ();
		JsonTree sp = bcomCtrl.GetSkillObjectByIndex (0).skillProp;
		
		// 添加眩晕Effect
		var dizzy_uid = befCtrl.AddEffect (m_bHero, sp, JsonTree.Create (
									   "effect_type", "Dizzy",
									   "keep_time", 10f,
									   "fx_id", "10634"
									   ));
		Assert (dizzy_uid != string.Empty);

		// 添加冰冻Effect
		var frozen_uid = befCtrl.AddEffect (m_bHero, sp, JsonTree.Create (
									   "effect_type", "Frozen",
									   "keep_time", 5f,
									   "fx_id", "10634"
									   ));
		Assert (frozen_uid != string.Empty);

		// 添加击退 Effect
		var back_uid = befCtrl.AddEffect (m_bHero, sp, JsonTree.Create (
			"effect_type", "HitBack",
			"keep_time", 10f,
			"distance", 5f
			));
		Assert (back_uid != string.Empty);

		// 检查Composite 是否正确插入
		BehaviorController behaviorCtrl = m_bHero.GetBehaviorController ();
		// 等待2秒
		yield return new WaitForSeconds (2f);

		// After two seconds the current behavior state is expected to be a composite with one
		// sub-state each for Dizzy, Frozen and HitBack, which makes three. The as-cast yields null
		// if it is not a composite.
		XCompositeState state = behaviorCtrl.currentState as XCompositeState;
		Assert (state.GetSubStateCount() == 3);

		// 检查动画状态机是否已经停止
		AnimationController animCtrl = m_bHero.GetAnimationController ();
		// While these control effects are active, the animation state machine is expected to be
		// disabled.
		Assert (animCtrl.IsCurrentStateEnable () == false);

		// 继续添加相同的Effect，检查是否已经有新的Composite插入
		var frozen2_uid = befCtrl.AddEffect (m_bHero, sp, JsonTree.Create (
			"effect_type", "Frozen",
			"keep_time", 5f,
			"fx_id", "10634"
			));
		Assert (frozen2_uid != string.Empty);
		
		// 强制更新Behavior
		befCtrl.__UpdateStateImmediately ();
		// Adding a second Frozen must not create a fourth sub-state, so the count stays at three.
		Assert (state.GetSubStateCount() == 3);
		
		// 检查动画状态机是否已经停止
		Assert (animCtrl.IsCurrentStateEnable () == false);

		// 过期刚添加的第二个Effect，看看他是否被正确移除
		XCompatibleState frozen2 = state.GetSubState ("Frozen");
		// 5.1 seconds passes the 5-second keep_time. Think is called so the behavior sees the
		// expiry without waiting for a frame.
		frozen2.AddSeconds (5.1f);
		// 强制思考一下，使之过期
		behaviorCtrl.Think ();
		Assert (frozen2.state == IState.STATE.STOP);

		// 检查该Fronzen是否被移除
		Assert (state.GetSubStateCount() == 2);
		Assert (animCtrl.IsCurrentStateEnable () == true);
	}

	private IEnumerator TestCannotBeHealed()
	{
		yield return StartCoroutine (CreateAHero ());
		yield return StartCoroutine (CreateBHero ());
		
		PropController bpropCtrl = m_bHero.GetPropController ();
		EffectController befCtrl = m_bHero.GetEffectController ();
		CombatController bcomCtrl = m_bHero.GetCombatController ();
		JsonTree sp = bcomCtrl.GetSkillObjectByIndex (0).skillProp;
		string ef_uid = befCtrl.AddEffect (m_bHero, sp, JsonTree.Create (
			"effect_type", "CanNotBeHeal",
			"keep_time", 10f
			));
		// The effect lasts 10 seconds. The forced update below applies it before any heal is
		// tried.
		Assert (ef_uid != string.Empty);

		// 强制更新一次
		befCtrl.__UpdateStateImmediately ();

		// 添加伤害，保证不是因为HP满血才不回复的
		bpropCtrl.SetInt ("hp", bpropCtrl.GetInt ("hp") / 2);

		// 检查在blockeffect的情况下是否有HP回复
		int old_hp = bcomCtrl.GetHP ();
		// The heal context is initialised from the A hero and the skill prop, and DoHeal is
		// applied with factor 1f.
		HealContext healCxt = new HealContext ();
		healCxt.Init (m_aHero, sp);
		CombatController.DoHeal (m_bHero, healCxt, 1f);
		int hp = bcomCtrl.GetHP();
		// HP must be unchanged while CanNotBeHeal is active. Halving hp first makes sure a full-HP
		// cap cannot explain the result.
		Assert (hp == old_hp);

		// 过期掉该CanNotBeHeal Effect
		XEffect ef = befCtrl.GetEffect (ef_uid);
		// 10.1 seconds passes the 10-second keep_time, so after the forced update the same heal
		// must raise HP.
		ef.AddSeconds (10.1f);
		// 强制更新一次
		befCtrl.__UpdateStateImmediately ();

		// 再试一次
		CombatController.DoHeal(m_bHero, healCxt, 1f);
		hp = bcomCtrl.GetHP();
		Assert (hp > old_hp);
	}

	private IEnumerator TestCurse()
	{
		yield return StartCoroutine (CreateAHero ());
		yield return StartCoroutine (CreateBHero ());

		EffectController befCtrl = m_bHero.GetEffectController ();
		CombatController bcomCtrl = m_bHero.GetCombatController ();
		
		befCtrl.RemoveAllEffect ();
		JsonTree sp = bcomCtrl.GetSkillObjectByIndex (0).skillProp;
		string uid = befCtrl.AddEffect (m_bHero, sp, JsonTree.Create (
											"effect_type", "Curse",
											"keep_time", 10f,
											"count", 5
											));
		
		// The Curse lasts 10 seconds with count 5. The first forced update starts it.
		Assert (uid != string.Empty);

		// 强制更新一次
		befCtrl.__UpdateStateImmediately ();

		// 看看该Effect是否每2秒执行一次，持续10秒
		XEffect eff = befCtrl.GetEffect (uid);

		int old_hp = 0;
		int hp = 0;
		// Four passes add 2.1 seconds each, 8.4 seconds in total, and run one Update per pass.
		// Each pass expects HP to drop, or to already be 0.
		for (int k = 0; k < 4; k++) {
			eff.AddSeconds (2.1f);

			old_hp = bcomCtrl.GetHP ();
			eff.Update ();
			
			hp = bcomCtrl.GetHP ();
			Assert (hp == 0 || hp < old_hp);
		}
		// After the loop the effect must report STOPPED.
		Assert (eff.state == XEffect.STATE.STOPPED);

		// Once the effect has stopped, a further Update must leave HP unchanged.
		old_hp = bcomCtrl.GetHP ();
		eff.Update ();
		hp = bcomCtrl.GetHP ();
		Assert (hp == old_hp);
	}

	private IEnumerator TestAddEffect()
	{
		yield return StartCoroutine (CreateAHero ());
		yield return StartCoroutine (CreateBHero ());
		
		string id = "10071";
		
		//测试作用与b英雄身上效果
		EffectController m_befCtrl = m_bHero.GetEffectController ();
		m_befCtrl.RemoveAllEffect ();

		PropController b_psctrl = m_bHero.GetPropController ();

		// 设置怪物属性，计算命中率
		int level_diff = ConfigManager.formula.GetInt ("effect_hit_rate_factor");
		b_psctrl.SetInt ("level", level_diff - 1);
		b_psctrl.SetString ("type", "monster");
		
		
		//不强制作用
		Assert (string.Empty != m_befCtrl.AddEffect (m_aHero, JsonTree.Empty, id));
		
		//强制作用
		b_psctrl.SetInt ("level", level_diff);
		// This call passes a tree holding the monster's current level together with the effect id.
		Assert (string.Empty != m_befCtrl.AddEffect (
										m_aHero,
										JsonTree.Create (
											"level", b_psctrl.GetInt ("level")
											),
										id
										));
		
		m_befCtrl.RemoveAllEffect ();
		
		//测试作用与自己身上效果
		EffectController aefCtrl = m_aHero.GetEffectController ();
		aefCtrl.RemoveAllEffect ();
		
		// On the A hero itself, the effect is added once by id and once through a tree naming
		// effect_id with must_be_hit set to true.
		Assert (string.Empty != aefCtrl.AddEffect (m_aHero, JsonTree.Empty, id));
		Assert (string.Empty != aefCtrl.AddEffect (m_aHero, JsonTree.Empty, JsonTree.Create (
									   		   											   "effect_id", id,
									   													   "must_be_hit", true
									   													   )));
	}

	// 个别Effect前面的参数获取的不完整，这些需要手动添加
	private IEnumerator TestAddAllSpecialEffects()
	{
		yield return StartCoroutine (CreateAHero ());
		yield return StartCoroutine (CreateBHero ());

		// Walks every entry of the effect config and skips entries whose effect_type is empty or
		// contains "Numeric".
		foreach (var item in ConfigManager.GetConfig ("effect"))
		{
			JsonTree prop = item.Value as JsonTree;

			string type = prop.GetString ("effect_type");
			
			if (type.IndexOf ("Numeric") != -1 ||
			    string.IsNullOrEmpty (type))
				continue;

			// A fresh B hero for every entry keeps one effect's state from carrying into the next.
			yield return StartCoroutine (CreateBHero ());

			EffectController befCtrl = m_bHero.GetEffectController ();
			CombatController bcomCtrl = m_bHero.GetCombatController ();
			JsonTree sp = bcomCtrl.GetSkillObjectByIndex (0).skillProp;
			
			Debug.Log ("add effect " + item.Key);
			// 根据Effect需要，添加主动技能

			if (prop.GetString ("skill_id") != string.Empty)
				bcomCtrl.CheckAddSkill (prop.GetString ("skill_id"), 60);

			// The effect is added by its config key. If the entry names a skill_id, that skill is
			// added to the B hero first with 60.
			var uid = befCtrl.AddEffect (m_bHero, sp, item.Key);
			
			Assert (uid != string.Empty);

			befCtrl.__UpdateStateImmediately ();
			
			XEffect eff = befCtrl.GetEffect (uid);
			// Each effect is removed right after it is added, and the next forced update applies
			// the removal.
			befCtrl.RemoveEffect (uid);

			befCtrl.__UpdateStateImmediately ();
			
		}
	}

	private IEnumerator TestScaleEffect()
	{
		yield break;
	}
}
