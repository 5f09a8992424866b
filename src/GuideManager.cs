/*
 * Runs scripted tutorial sequences. A guide-type config names a first step id and a force flag.
 * __StartGuide walks consecutive step ids in the "guide_list" config and sends each step's
 * "command" to a helper that drives UI, camera or battle state. Most helpers are coroutines the
 * loop yields on, so each step finishes before the next starts; a few act at once. m_state is the
 * shared gate: StartGuide only works from IDLE, the loop sets IN_GUIDE, and cancel paths set
 * CANCEL, which the loop checks only between steps before calling m_onOver, resuming battle and
 * returning to IDLE.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

public class GuideManager : XSmartBehaviour 
{
	/// <summary>
	/// Editor context-menu entry that starts the combat tutorial type with no parameters and no
	/// completion callback.
	/// </summary>
	[ContextMenu("Test")]
	void Test() 
	{
		JsonTree guide_type_cfg = ConfigManager.GetConfig("newbie_guide_type", "newbie_combat_guide");
		this.StartGuide(guide_type_cfg, JsonTree.Empty, null);
	}
	
	/// <summary>
	/// StartGuide launches the coroutine by its string name, so it can be stopped by that same name
	/// here. Stopping this way skips the end-of-loop cleanup, so m_state keeps whatever value it
	/// had.
	/// </summary>
	[ContextMenu("Stop")]
	void __Test_Stop()
	{
		this.StopCoroutine("__StartGuide");
	}
	
	/// <summary>
	/// IDLE accepts a new guide, IN_GUIDE holds while steps run, and CANCEL asks the loop to stop
	/// before its next step.
	/// </summary>
	public enum STATE
	{
		IDLE,
		IN_GUIDE,
		CANCEL,
	};
	
	/// <summary>
	/// Written by the step loop, StopGuide, CancelGuide and the click-guide callback. It returns to
	/// IDLE only in Awake and at the end of __StartGuide.
	/// </summary>
	STATE m_state;
	Coroutine m_coroutine;
	/// <summary>
	/// Guide-type config of the running guide. StopGuide matches its "id", and the loop reads
	/// "first_id" and "is_force" when it starts.
	/// </summary>
	JsonTree m_guideTypeCfg;
	/// <summary>
	/// Invoked once after the loop ends, whether it ran out of steps or was cancelled.
	/// </summary>
	EventDelegate.Callback m_onOver;
	/// <summary>
	/// Caller parameters, never null once StartGuide sets them. They fill widget paths and goto
	/// checks.
	/// </summary>
	JsonTree m_ps;
	
	public STATE state { get { return m_state; } }
	
	void Awake()
	{
		m_state = STATE.IDLE;
	}
	
	/// <summary>
	/// Calls made while a guide is running or cancelling return without effect, so the running
	/// guide's config, params and callback are never overwritten. A null ps becomes JsonTree.Empty
	/// so later lookups always have a tree to read.
	/// </summary>
	public void StartGuide(JsonTree guideTypeCfg, JsonTree ps = null, EventDelegate.Callback on_over = null)
	{
		if (m_state != STATE.IDLE)
			return;
		m_guideTypeCfg = guideTypeCfg;
		m_ps = ps ?? JsonTree.Empty;
		m_onOver = on_over;
		this.StartCoroutine("__StartGuide");
	}

	/// <summary>
	/// Cancels only when a guide is running and its type id equals guideTypeID. The current step
	/// still completes, and the loop stops before the next one.
	/// </summary>
	public void StopGuide(string guideTypeID)
	{
		if (m_state != STATE.IN_GUIDE)
			return;
		
		if(guideTypeID != m_guideTypeCfg.GetString("id"))
		{
			return;
		}
		
		m_state = STATE.CANCEL;
	}
	
	IEnumerator __StartGuide()
	{
		if (m_state != STATE.IDLE)
		{
			yield return null;
		}
		JsonTree ps = m_ps;
		JsonTree guide_list = ConfigManager.GetConfig("guide_list");
		int firstGuideID = this.m_guideTypeCfg.GetInt("first_id");
		bool is_force = m_guideTypeCfg.GetBool("is_force");
		
		m_state = STATE.IN_GUIDE;
		
		// Step ids are consecutive integers from first_id, with at most 100 tried: first_id 1000
		// runs 1000 through 1099 at most. The sequence ends early at the first id missing from
		// guide_list, or once m_state has become CANCEL.
		for (int id = firstGuideID; id < firstGuideID + 100; id++)
		{
			if (m_state == STATE.CANCEL)
			{
				break;
			}
			
			JsonTree guide = guide_list.GetSubJsonTree(id.ToString());
			if (guide == null)
				break;
			JsonTree cfg = guide;
			// Outside a battle, pause state is left alone. Inside one, each step sets pause from
			// its own is_pause_battle flag, and the three dialog commands below then pause
			// regardless.
			if (GlobalManager.instance.currentBattleState != null)
			{
				if (cfg.GetBool("is_pause_battle"))
					PauseBattle();
				else
					ResumeBattle();
			}
			string command = guide.GetString("command");
			switch (command)
			{
				case "guide_ui_click":
				{
					this.PauseBattle();
					yield return StartCoroutine(this.ShowClickGuideUI(cfg, is_force,ps));
				}
				break;
				
				case "guide_ui_say":
				{
					this.PauseBattle();
					yield return this.StartCoroutine(this.ShowGuideDialog(cfg));
					
				}
				break;
				
				case "guide_ui_hero_dialog":
				{
					this.PauseBattle();
					yield return this.StartCoroutine(this.ShowHeroDialog(cfg));
					
				}
				break;
				
				case "show_get_hero_ui":
				{
					yield return this.StartCoroutine(this.ShowGetHeroUI(cfg));
				}
				break;
				
				case "scroll_ui_widget_on_view":
				{
					yield return this.StartCoroutine(this.ScrollUIWidgetOnView(cfg, ps));
				}
				break;
				
				case "wait_for_ui_show":
				{
					yield return this.StartCoroutine(this.WaitForUIShow(cfg, ps));
				}
				break;
				
				case "show_ui":
				{
					yield return StartCoroutine(UIMgr.instance.ShowUIAsync(cfg.GetString("ui"), JsonTree.Empty));
				}
				break;
				
				case "show_ui_no_sub_ui":
				{
					yield return StartCoroutine(UIMgr.instance.ShowUIAsync(cfg.GetString("ui"), JsonTree.Create("no_show_sub_ui", true)));
				}
				break;
				
				case "show_ui_and_wait_for_close":
				{
					yield return StartCoroutine(this.ShowUIAndWaitForClose(cfg));
				}
				break;
				
				case "check_and_goto":
				{
					int goto_id = cfg.GetInt("goto_id");
					bool isGo = this.CheckAndGoto(cfg, ps);
					// Setting id to goto_id - 1 lets the loop's id++ land on goto_id: goto_id 1005
					// makes the next step 1005. The jump is still bounded by first_id + 100, so a
					// target at or past that limit ends the guide.
					if (isGo)
						id = goto_id - 1;
				}
				break;
				
				case "wait":
				{
					yield return new WaitForSeconds(cfg.GetFloat("second"));
				} 
				break;
				
				case "back_to_city":
				{
					yield return StartCoroutine(this.BackToCity());
				}
				break;
				
				case "pause_battle":
				{
					PauseBattle();
				}
				break;
				
				case "resume_battle":
				{
					ResumeBattle();
				}
				break;
				
				case "leave_battlefield":
				{
					this.LeaveBattlefield(cfg);
				}
				break;

				case "use_skill":
				{
					this.UseSkill(cfg);
				}
				break;

				case "set_team_use_skill":
				{
					SetTeamAutoUseSkill(cfg);
				}
				break;
                case "set_team_use_normal_skill":
                {
                    SetTeamAutoUseNormalSkill(cfg);
                }
                break;
				
				case "fill_hp":
				{
					this.FillHp(cfg);
				}
				break;
				
				case "set_active_skill_can_use":
				{
					this.SetActiveSkillCanUse(cfg);
				}
				break;
				
				case "set_team_attack":
				{
					SetTeamAutoAttackAndMove(cfg);
				}
				break;
				
				case "change_combat_prop":
				{
					this.ChangeNcpProp(cfg);
				}
				break;
				
				case "play_anim":
				{
					yield return StartCoroutine(this.PlayAnim(cfg));
				}
				break;
				
				case "wait_for_team_die":
				{
					yield return StartCoroutine(this.WaitForTeamDie(cfg));
				}
				break;

				case "wait_for_heros_die":
				{
					yield return StartCoroutine(this.WaitForHerosDie(cfg));
				}
				break;
				
				case "wait_see_a_wave_of_monsters":
				{
					yield return StartCoroutine(this.WaitSeeAWaveOfMonsters(cfg));
				}
				break;
				
				case "wait_for_see_monster":
				{
					yield return StartCoroutine(this.WaitForSeeMonster(cfg));
				}
				break;
				case "wait_pan_cam_to_hero":
				{
					yield return StartCoroutine(this.WaitMoveCamToGameObject("FollowObject", cfg));
				}
				break;
				case "wait_pan_cam_to_mubi":
				{
					yield return StartCoroutine(this.WaitPanCameraToMubi(cfg));
				}
				break;
				case "closeup_cam_to_hero":
				{
					yield return StartCoroutine(this.WaitMoveCamToGameObject("Closeup", cfg));
				}
				break;
				case "move_cam_to_formation":
				{
					this.MoveCamToFormation(cfg);
				}
				break;
				
				default:
				{
					// Unknown commands are logged and skipped, and the sequence carries on with
					// the next id.
					GlobalManager.LogException(new Exception("unknown guide command:" + command));
				}
				break;
			};
		}
		
		// The callback runs before m_state goes back to IDLE, so a StartGuide call made from
		// inside it returns without starting anything.
		if (m_onOver != null) {
			m_onOver();
		}
		// Resumes a battle that the last step left paused.
		this.ResumeBattle();
		
		m_state = STATE.IDLE;
		
		yield break;
	}
	
	/// <summary>
	/// Same effect as StopGuide but without the type-id check. The click guide also calls it when
	/// its UI reports "cancel".
	/// </summary>
	public void CancelGuide()
	{
		if (m_state != STATE.IN_GUIDE)
			return ;
		
		m_state = STATE.CANCEL;
	}
	
	/// <summary>
	/// PauseBattle and ResumeBattle do nothing when there is no current battle, so any step may
	/// call them in or out of combat.
	/// </summary>
	void PauseBattle()
	{
		if (GlobalManager.instance.currentBattleState != null)
		{
			GlobalManager.instance.currentBattleState.Pause();
		}
	}

	void ResumeBattle()
	{
		if (GlobalManager.instance.currentBattleState != null)
		{
			GlobalManager.instance.currentBattleState.Resume();
		}
	}
	
	/// <summary>
	/// Ends the current battle through its battle-over handler, passing the B player first and the
	/// A player second.
	/// </summary>
	void LeaveBattlefield(JsonTree cfg)
	{
		BattleState bs = GlobalManager.instance.currentBattleState;
		GameObject bplayer = bs.GetBPlayer();
		GameObject aplayer = bs.GetAPlayer();
		bs.OnBattleOver(bplayer, aplayer);
	}
	
	/// <summary>
	/// Camp "1" selects the A formation; any other value, including a missing one, selects B. When
	/// is_attack is true, living heroes go to Alert and may move. When it is false, they go to Idle
	/// and are held in place.
	/// </summary>
	void SetTeamAutoAttackAndMove(JsonTree cfg)
	{
		string camp = cfg.GetString("camp");
		FormationController formation;
		if (camp == "1")
		{
			formation = GlobalManager.instance.currentBattleState.aPlayerFormation;
		}
		else
		{
			formation = GlobalManager.instance.currentBattleState.bPlayerFormation;
		}
		bool is_attack = cfg.GetBool("is_attack");
		foreach (GameObject hero in formation)
		{
			if (hero != null && !hero.IsDead())
			{
				BehaviorController bc = hero.GetBehaviorController();
				
				if (is_attack)
				{
					bc.GotoState("Alert", null);
				}
				else
				{
					bc.GotoState("Idle", null);
				}
				bc.SetNoMove(!is_attack);
			}
		}
	}
	
	/// <summary>
	/// Uses the same camp rule and turns each living hero's automatic skill use on or off from
	/// is_attack.
	/// </summary>
	void SetTeamAutoUseSkill(JsonTree cfg)
	{
		string camp = cfg.GetString("camp");
		FormationController formation;
		if (camp == "1")
		{
			formation = GlobalManager.instance.currentBattleState.aPlayerFormation;
		}
		else
		{
			formation = GlobalManager.instance.currentBattleState.bPlayerFormation;
		}
		bool is_attack = cfg.GetBool("is_attack");
		foreach (GameObject hero in formation)
		{
			if (hero != null && !hero.IsDead())
			{
				hero.GetBehaviorController().SetAutoUseSkill(is_attack);
			}
		}
	}

	
	/// <summary>
	/// If a UI is named, waits for it to finish starting, looking it up again every 0.1 s because
	/// it may not exist yet. Then it waits the optional "second" delay, shows the hero dialog and
	/// polls every 0.2 s until the dialog's callback fires. Unlike ShowGuideDialog, closing this
	/// dialog does not resume the battle.
	/// </summary>
	IEnumerator ShowHeroDialog(JsonTree cfg)
	{
		bool over = false;
		string uiname = cfg.GetString("ui");
		float second = cfg.GetFloat("second");
		UIMgr uiMgr = UIMgr.instance;
		
		if (!string.IsNullOrEmpty(uiname))
		{
			GameObject ui = UIMgr.instance.FindUI(uiname);
			
			while (!uiMgr.IsUIStarted(ui))
			{
				yield return new WaitForSeconds(0.1f);
				ui = UIMgr.instance.FindUI(uiname);
			}
		}
		
		// 延时show
		if (second > 0)
		{
			yield return new WaitForSeconds(second);
		}
		
		UIGuideHeroDialog.Say(cfg, delegate(XEvent e) {
			over = true;
		});
		
		while (!over)
		{
			yield return new WaitForSeconds(0.2f);
		}
		
		yield return null;
	}
	
	/// <summary>
	/// Same wait, delay and show flow as ShowHeroDialog. Here the dialog's close callback also
	/// resumes the battle that the "guide_ui_say" step paused.
	/// </summary>
	IEnumerator ShowGuideDialog(JsonTree cfg)
	{
		bool over = false;
		string uiname = cfg.GetString("ui");
		float second = cfg.GetFloat("second");
		UIMgr uiMgr = UIMgr.instance;
		
		if (!string.IsNullOrEmpty(uiname))
		{
			GameObject ui = UIMgr.instance.FindUI(uiname);
			
			while (!uiMgr.IsUIStarted(ui))
			{
				yield return new WaitForSeconds(0.1f);
				ui = UIMgr.instance.FindUI(uiname);
			}
		}
		
		// 延时show
		if (second > 0)
		{
			yield return new WaitForSeconds(second);
		}
		
		UIGuideDialog.ShowGuideDialog(cfg,delegate(XEvent e) {
			over = true;
			this.ResumeBattle();
		});
		
		while (!over)
		{
			yield return new WaitForSeconds(0.2f);
		}
		
		yield return null;
	}
	
	/// <summary>
	/// Polls every 0.1 s until the named UI reports started. An empty name finishes at once.
	/// </summary>
	IEnumerator WaitForUIShow(JsonTree cfg, JsonTree ps)
	{
		
		string uiname = cfg.GetString("ui");
		UIMgr uiMgr = UIMgr.instance;
		GameObject ui = UIMgr.instance.FindUI(uiname);
		
		if (!string.IsNullOrEmpty(uiname))
		{
			while (!uiMgr.IsUIStarted(ui))
			{
				yield return new WaitForSeconds(0.1f);
				ui = UIMgr.instance.FindUI(uiname);
			}
		}
		yield break;
	}
	
	IEnumerator ShowClickGuideUI(JsonTree cfg, bool isForce, JsonTree ps)
	{
		bool over = false;
		string uiname = cfg.GetString("ui");
		string words = cfg.GetString("words");
		UIMgr uiMgr = UIMgr.instance;
		GameObject ui = UIMgr.instance.FindUI(uiname);
		
		if (!string.IsNullOrEmpty(uiname))
		{
			while (!uiMgr.IsUIStarted(ui))
			{
				yield return new WaitForSeconds(0.1f);
				ui = UIMgr.instance.FindUI(uiname);
			}
		}
		
		// Also waits while NetworkLoadingUI is active before the delay and the click guide.
		while (uiMgr.IsUIActive("NetworkLoadingUI"))
		{
			yield return new WaitForSeconds(0.1f);
		}
		
		// 延时show
		float second = cfg.GetFloat("second");
		if (second > 0)
		{
			yield return new WaitForSeconds(second);
		}
		
		string path = this.GetWidgetpath(cfg, ps);

		// is_force comes from the guide type, not the step, so every click step of one guide
		// shares it.
		JsonTree uiPs = JsonTree.Create(
				"ui", uiname,
				"widget_path", path,
				"is_force", isForce,
				"words", words);
		
		// When the click completes, the battle resumes. A "cancel" flag in the reply cancels the
		// whole guide, which then stops at the next step boundary.
		UIGuideClick.ShowGuideUI(uiPs,
		                         delegate(JsonTree jt)
		{
			over = true;
			this.ResumeBattle();
			if (jt.GetBool("cancel"))
			{
				CancelGuide();
			}
		}
		);
		while (!over)
		{
			yield return new WaitForSeconds(0.2f);
		}
		
		yield return null;
	}

	/// <summary>
	/// Reuses ShowUIAndWaitForClose with a built config that names GetHeroUI and carries the step's
	/// hero_id as "id".
	/// </summary>
	IEnumerator ShowGetHeroUI(JsonTree cfg)
	{
		yield return this.StartCoroutine(this.ShowUIAndWaitForClose(
			JsonTree.Create("ui", "GetHeroUI", "id", cfg.GetString("hero_id"))));
	}
	
	/// <summary>
	/// The whole cfg is passed as the UI's parameters. The step ends once the UI's GameObject is
	/// deactivated, checked every 0.2 s.
	/// </summary>
	IEnumerator ShowUIAndWaitForClose(JsonTree cfg)
	{
		string uiName = cfg.GetString("ui");
		yield return StartCoroutine(UIMgr.instance.ShowUIAsync(uiName, cfg));
		GameObject ui = UIMgr.instance.FindUI(uiName);
		while (ui.activeSelf)
		{
			yield return new WaitForSeconds(0.2f);
		}
	}
	
	/// <summary>
	/// "widget_path" is a format string whose {0} is filled according to "widget_path_condition":
	/// from the params key of the same name, or from today's reset-time weekday for
	/// "on_daily_task_cave_scroll". For example, "Grid/Hero_{0}" with condition "hero_id" and
	/// params hero_id "12" gives "Grid/Hero_12". An empty or unrecognised condition returns the
	/// path unformatted.
	/// </summary>
	string GetWidgetpath(JsonTree cfg, JsonTree ps)
	{
		string condition = cfg.GetString("widget_path_condition");
		string widget_path = cfg.GetString("widget_path");
		if (!string.IsNullOrEmpty(condition))
		{
			GameObject actor = GlobalManager.main_actor;
			if (condition == "hero_id")
			{
				widget_path = string.Format(widget_path, ps.GetString("hero_id"));
			}
			else if (condition == "slot_id")
			{
				widget_path = string.Format(widget_path, ps.GetString("slot_id"));
			}
			else if (condition == "skill_idx")
			{
				widget_path = string.Format(widget_path, ps.GetString("skill_idx"));
			}
			else if (condition == "on_daily_task_cave_scroll")
			{
				widget_path = string.Format(widget_path, GlobalManager.todayResetTime.GetWeekDay());
			}
            else if (condition == "handbook_type")
            {
				widget_path = string.Format(widget_path, ps.GetString("handbook_type"));
            }
            else if (condition == "handbook_id")
            {
				widget_path = string.Format(widget_path, ps.GetString("handbook_id"));
            }
		}

		return widget_path;
	}
	
	/// <summary>
	/// Waits until the UI exists and is active, a different check from the IsUIStarted waits above.
	/// It then scrolls the nearest UIScrollView above the resolved widget so the widget is in view.
	/// A missing widget or scroll view is passed over.
	/// </summary>
	IEnumerator ScrollUIWidgetOnView(JsonTree cfg, JsonTree ps)
	{
		string uiname = cfg.GetString("ui");
		string widget_path = this.GetWidgetpath(cfg, ps);
		if (!string.IsNullOrEmpty(uiname))
		{
			GameObject ui = UIMgr.instance.FindUI(uiname);
			
			while (ui == null || ui.activeSelf == false)
			{
				yield return new WaitForSeconds(0.1f);
				ui = UIMgr.instance.FindUI(uiname);
			}
			
			GameObject widget = ui.FindSubObjectRecursiveByPath(widget_path);
			if (widget != null)
			{
				UIScrollView sc = widget.GetComponentInParent<UIScrollView>();
				if (sc != null)
				{
					sc.SetGameObjectOnView(widget, true);
				}
			}
		}
		
		// 延时show
		float second = cfg.GetFloat("second");
		// Always waits at least 0.1 s after scrolling; a positive "second" replaces that wait.
		if (second > 0)
		{
			yield return new WaitForSeconds(second);
		}
		else
		{
			yield return new WaitForSeconds(0.1f);
		}
		
		yield return null;
	}
	
	/// <summary>
	/// Decides whether a check_and_goto step jumps, using the resolved widget path as the task key
	/// for IsCanTakeReward. "daily_task_cave_scroll_had_get" jumps when that reward can no longer
	/// be taken, and "daily_task_upgrade_skill_can_take" jumps when it can. Any other condition
	/// never jumps.
	/// </summary>
	bool CheckAndGoto(JsonTree cfg, JsonTree ps)
	{
		TaskController tc = GlobalManager.main_actor.GetTaskController();
		string condition = cfg.GetString("goto_condition");

		if (condition == "daily_task_cave_scroll_had_get")
		{
			string path = GetWidgetpath(cfg, ps);
			return !tc.IsCanTakeReward(path);
		}
		else if (condition == "daily_task_upgrade_skill_can_take")
		{
			string path = GetWidgetpath(cfg, ps);
			return tc.IsCanTakeReward(path);
		}

		return false;
	}
	
	/// <summary>
	/// Finishes immediately when the current state is already named "City". Otherwise it waits for
	/// city entry to complete.
	/// </summary>
	IEnumerator BackToCity()
	{
		if (GlobalManager.instance.currentState.name == "City")
			yield break;

		yield return StartCoroutine(CityMgr.instance.EnterCityAsync(new JsonTree()));
	}
	
	/// <summary>
	/// UseSkill, FillHp, SetActiveSkillCanUse and ChangeNcpProp each find the hero by hero_id and
	/// camp, and do nothing if it is absent or dead.
	/// </summary>
	void UseSkill(JsonTree cfg)
	{
		string hero_id = cfg.GetString("hero_id");
		string camp = cfg.GetString("camp");
		GameObject hero = GlobalManager.instance.currentBattleState.GetHero(hero_id, camp);
		if (hero == null || hero.IsDead())
			return;
		hero.GetCombatController().ForceUseSkill(cfg.GetString("skill_id"));
	}
	
	void FillHp(JsonTree cfg)
	{
		string hero_id = cfg.GetString("hero_id");
		string camp = cfg.GetString("camp");
		GameObject hero = GlobalManager.instance.currentBattleState.GetHero(hero_id, camp);
		if (hero == null || hero.IsDead())
			return;
		
		hero.GetCombatController().FillHp(true);
	}
	
	/// <summary>
	/// Fills rage and, if the hero's current behaviour state forbids active skills, forces it into
	/// Alert so the skill becomes usable.
	/// </summary>
	void SetActiveSkillCanUse(JsonTree cfg)
	{
		string hero_id = cfg.GetString("hero_id");
		string camp = cfg.GetString("camp");
		GameObject hero = GlobalManager.instance.currentBattleState.GetHero(hero_id, camp);
		if (hero == null || hero.IsDead())
			return;
		hero.GetCombatController().FillRage(true);
		
		BehaviorController bc = hero.GetBehaviorController();
		
		if (!bc.currentState.IsCanUseActivateSkill())
		{
			bc.GotoState("Alert", false, false, JsonTree.Create("force", true));
		}
	}
	
	/// <summary>
	/// The step lasts as long as the animation controller reports the played action's length.
	/// </summary>
	IEnumerator PlayAnim(JsonTree cfg)
	{
		string heroID = cfg.GetString("hero_id");
		string camp = cfg.GetString("camp");
		GameObject hero = GlobalManager.instance.currentBattleState.GetHero(heroID, camp);
		if (hero == null || hero.IsDead())
			yield break;
		
		string actionID = cfg.GetString("action_id");

		hero.GetAnimationController().Play(actionID);
		yield return new WaitForSeconds(hero.GetAnimationController().GetAnimationLength(actionID));
	}
	
	/// <summary>
	/// count holds the heroes still alive and listened to, and each "die" event decrements it. For
	/// ["a","b","c"] with "b" already dead, count starts at 2 and the step ends after the other two
	/// die. Heroes not found or already dead are not waited on, so an all-dead list ends at once.
	/// </summary>
	IEnumerator WaitForHerosDie(JsonTree cfg)
	{
		List<string> heroIDs = cfg.GetStringList("wait_for_heros_die");
		string camp = cfg.GetString("camp");
		int count = 0;
		for (int i = 0; i < heroIDs.Count; i++)
		{
			GameObject hero = GlobalManager.instance.currentBattleState.GetHero(heroIDs[i], camp);
			
			if (hero == null || hero.IsDead())
				continue;

			hero.GetEventController().SetEventListener("die", this,
				delegate(XEvent e){
					count--;
				});
			
			count++;
		}
		
		while (count > 0)
		{
			yield return new WaitForSeconds(0.2f);
		}
		
		yield return null;
	}
	
	/// <summary>
	/// Uses the same camp rule and polls every 0.2 s until the formation reports all dead.
	/// </summary>
	IEnumerator WaitForTeamDie(JsonTree cfg)
	{
		int count = 0;
		
		FormationController formation;
		if (cfg.GetString("camp") == "1")
		{
			formation = GlobalManager.instance.currentBattleState.aPlayerFormation;
		}
		else
		{
			formation = GlobalManager.instance.currentBattleState.bPlayerFormation;
		}
		
		while (!formation.IsAllDead(true))
		{
			yield return new WaitForSeconds(0.2f);
		}
		
		yield return null;
	}
	
	/// <summary>
	/// Ends when the A player's front hero passes a grid-Z threshold set by the target wave's head
	/// position. "wave" is 1-based in config but 0-based for SpawnMgr. An empty spawn name, a wave
	/// below 1 or a head position of -1 ends the step at once.
	/// </summary>
	IEnumerator WaitSeeAWaveOfMonsters(JsonTree cfg)
	{
		bool over = false;
		string spawnName = cfg.GetString("spawn");
		int waveIndex = cfg.GetInt("wave");
		
		if (string.IsNullOrEmpty(spawnName) || waveIndex < 1)
			yield break;
		
		int waveDistGridZ = SpawnMgr.instance.GetWaveDistHeadGridZ(spawnName, waveIndex - 1);
		if (waveDistGridZ == -1)
			yield break;
			
		int gridZ = -1;
		
		int refZ = GridManager.instance.GetRefPosGZ();
		int refX = GridManager.instance.GetRefPosGX();
		int formationLength = FormationController.FORMATION_LENGTH;
		int leftOffsetFactor = 4;
		
		// For wave 1, the threshold is the midpoint of (reference Z + formation length) and the
		// wave head, minus 4. Later waves use the previous wave's head in place of the reference
		// Z. With head 50, refZ 10 and a formation length of 6: (50 + 10 + 6) / 2 - 4 = 29, using
		// integer division.
		if (waveIndex == 1)
		{
			gridZ = (waveDistGridZ + refZ + formationLength) / 2 - leftOffsetFactor; 
		}
		else
		{
			int lastWaveDistGridZ = SpawnMgr.instance.GetWaveDistHeadGridZ(spawnName, waveIndex - 2);
			gridZ = (waveDistGridZ + lastWaveDistGridZ + formationLength) / 2 - leftOffsetFactor; 
		}
		
		while (!over)
		{
			GameObject aplayer = GlobalManager.instance.currentBattleState.GetAPlayer();
			GameObject frontHero = aplayer.GetFormationController().GetFrontHero();
			// If the formation has no front hero, the wait ends immediately.
			if (frontHero == null)
			{
				over = true;
				break;
			}
			
			int x, z;
			GridManager.instance.GetGridXZ(frontHero.GetPosition(), out x, out z);
			// Even after the threshold is passed, one more 0.1 s wait runs before the loop exits.
			if (z > gridZ)
			{
				over = true;
			}
			yield return new WaitForSeconds(0.1f);
		}
		
		yield return null;
	}
	
	/// <summary>
	/// Waits until the A player's front hero is within "see_monster_dict" grid rows along Z of the
	/// camp-"2" unit named by hero_id. Unlike most waits, it checks CANCEL itself, so cancelling
	/// ends it before the monster is reached. A missing battle, player, front hero or monster also
	/// ends it.
	/// </summary>
	IEnumerator WaitForSeeMonster(JsonTree cfg)
	{
		bool over = false;
		int seeMonsterDict = ConfigManager.misc.GetInt("see_monster_dict");
		BattleState currentBattle = GlobalManager.instance.currentBattleState;

		string monsterID = cfg.GetString("hero_id");
		GameObject monster = currentBattle.GetHero(monsterID, "2");
		if (monster == null)
			yield break;
		
		while (!over)
		{
			if (currentBattle == null || m_state == STATE.CANCEL)
				yield break;
			GameObject aplayer = currentBattle.GetAPlayer();
			if (aplayer == null)
				yield break;
				
			GameObject frontHero = aplayer.GetFormationController().GetFrontHero();
			if (frontHero == null || monster == null)
			{
				over = true;
				break;
			}
			
			int x, frontHero_z;
			GridManager.instance.GetGridXZ(frontHero.GetPosition(), out x, out frontHero_z);
			
			int monster_z;
			GridManager.instance.GetGridXZ(monster.GetPosition(), out x, out monster_z);
			
			if (Mathf.Abs(frontHero_z - monster_z) <= seeMonsterDict)
			{
				over = true;
			}
			
			yield return new WaitForSeconds(0.1f);
		}
		yield break;
	}
	
	/// <summary>
	/// Writes the float "prop_value" under the key "prop_key" into the hero's naked combat
	/// properties.
	/// </summary>
	void ChangeNcpProp(JsonTree cfg)
	{
		string hero_id = cfg.GetString("hero_id");
		string camp = cfg.GetString("camp");
		
		GameObject hero = GlobalManager.instance.currentBattleState.GetHero(hero_id, camp);
		if (hero == null || hero.IsDead())
			return;
		hero.GetCombatController().GetNakedCp().SetFloat(
			cfg.GetString("prop_key"),
			cfg.GetFloat("prop_value"));
	}
    /// <summary>
    /// Uses the same camp rule and applies auto_use_auto_skill to every living hero.
    /// </summary>
    void SetTeamAutoUseNormalSkill(JsonTree cfg)
    {
		
        FormationController formation;
        if (cfg.GetString("camp") == "1")
        {
            formation = GlobalManager.instance.currentBattleState.aPlayerFormation;
        }
        else
        {
            formation = GlobalManager.instance.currentBattleState.bPlayerFormation;
        }
        foreach (GameObject hero in formation)
        {
            if (hero != null && !hero.IsDead())
            {
                hero.GetBehaviorController().SetAutoUseAutoSkill(cfg.GetBool("auto_use_auto_skill"));
            }
        }
    }
	
	/// <summary>
	/// Switches the camera to follow go and returns after one frame, without waiting for the move.
	/// </summary>
	public IEnumerator PanCameraToGameObject(GameObject go, JsonTree cfg)
	{
		JsonTree ps = JsonTree.Create("target", go);
		GlobalManager.mainCamera.GetComponent<CameraController>().GotoState("FollowObject", ps);
		yield return null;
	}
	
	/// <summary>
	/// Moves the camera to go with the "scene_camera" preset named by cam_to, defaulting to "back".
	/// The coroutine completes only when the camera state raises "on_complete", polled every 0.2 s.
	/// </summary>
	public IEnumerator WaitPanCameraToGameObject(GameObject go, JsonTree cfg)
	{
		bool over = false;
		JsonTree ps = JsonTree.Create(
			"target", go,
			"not_reset_look_at", true,
			"to", ConfigManager.GetConfig("scene_camera", cfg.GetString("cam_to", "back")));
		ps.SetEventCallback("on_complete",
		                    delegate(XEvent e){
			over = true;
		});

		GlobalManager.mainCamera.GetComponent<CameraController>().GotoState("FollowObject", true, false, ps);
		while (!over)
		{
			yield return new WaitForSeconds(0.2f);
		}
		yield return null;
	}
	
	/// <summary>
	/// Pans to the middle entry of the corpse list: 5 corpses give index 2, and 4 give index 2 as
	/// well. With no corpses, the step ends immediately.
	/// </summary>
	public IEnumerator WaitPanCameraToMubi(JsonTree cfg)
	{
		CameraController cam_ctrl = Camera.main.gameObject.GetComponent<CameraController>();
		List<GameObject> corpses = GlobalManager.instance.currentBattleState.GetCorpseList();
		
		if (corpses.Count == 0)
			yield break;
		
		GameObject corpse = corpses[corpses.Count / 2];
		yield return StartCoroutine(this.WaitPanCameraToGameObject(corpse, cfg));
	}
	
	/// <summary>
	/// cameraStateName is "FollowObject" or "Closeup" from the step dispatch, and the preset
	/// defaults to "side". A missing or dead hero ends the step without moving the camera.
	/// </summary>
	IEnumerator WaitMoveCamToGameObject(string cameraStateName, JsonTree cfg)
	{
		bool over = false;
		string heroID = cfg.GetString("hero_id");
		string camp = cfg.GetString("camp");
		GameObject hero = GlobalManager.instance.currentBattleState.GetHero(heroID, camp);
		
		if (hero == null || hero.IsDead())
			yield break;
		
		JsonTree ps = JsonTree.Create(
			"target", hero,
			"not_reset_look_at", true,
			"to", ConfigManager.GetConfig("scene_camera", cfg.GetString("cam_to", "side")));
		
		ps.SetEventCallback("on_complete",
		                    delegate(XEvent e){
			over = true;
		});
		
		GlobalManager.mainCamera.GetComponent<CameraController>().GotoState(cameraStateName, true, false, ps);
		while (!over)
		{
			yield return new WaitForSeconds(0.2f);
		}
		yield return null;
	}
	
	/// <summary>
	/// Switches to formation following with the cam_to preset, defaulting to "side". It adds a
	/// CameraController to the main camera if none exists and does not wait for the move.
	/// </summary>
	void MoveCamToFormation(JsonTree cfg)
	{
		CameraController cam_ctrl = Camera.main.gameObject.CheckAddComponent<CameraController>();
		cam_ctrl.GotoState("FormationFollow", JsonTree.Create(
			"not_reset_look_at", true,
			"to", ConfigManager.GetConfig("scene_camera", cfg.GetString("cam_to", "side")))
			);
	}
}
