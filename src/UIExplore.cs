/*
 * Runs the explore screen, which shows grade choice, energy cost, actor experience, medals and
 * today's loot counts, along with a short waiting screen. A single explore goes through
 * StartExplore, which checks the controller, sets m_inExplore and opens ExploreProcessUI. That
 * screen waits explore_wait_seconds, sends a DoExplore event to ExploreUI and closes. DoExplore
 * then clears m_inExplore, sends the request and animates the first reward. While the auto
 * checkbox is on, SmartUpdate repeats this, and m_inExplore keeps a second run from starting
 * during the wait. The chosen grade is held in m_exploreGradeProp and saved in PlayerPrefs under
 * explore_grade_id.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UIExplore : XUI
{
	ExploreController m_exploreCtrl;

	/// <summary>
	/// Config tree of the selected grade. It stays null until SetCurExploreGrade runs, and
	/// UpdateExploreGrade treats null as the first visit, when a starting tab must be picked.
	/// </summary>
	JsonTree m_exploreGradeProp = null;
	PropController m_psCtrl;
	MainActorController m_actorCtrl;	

	/// <summary>
	/// World positions that the loot animations fly toward, read from marker objects in OnShow. The
	/// loot callbacks refresh the matching counter when each animation arrives.
	/// </summary>
	Vector3 m_itemLootTargetPos;
	Vector3 m_findingLootTargetPos;
	Vector3 m_actorExpLootTargetPos;

	/// <summary>
	/// Set by the auto-explore checkbox. While it is true, SmartUpdate tries a new explore on each
	/// tick.
	/// </summary>
	bool m_autoExplore = false;

	// 是否正在进行探险
	bool m_inExplore = false;

	private UIExplore()
	{
		uiType = UI_TYPE.FULL_SCREEN;
		m_clickThrough = true;
	}
	
	protected override void OnStart()
	{
		base.OnStart();

		NGUIEx.SetListener(xButton("Rank"), delegate() {
			UIMgr.instance.ShowUI("ExploreRankUI");
		});

		NGUIEx.SetListener(xButton("Rule"), delegate() {
			UIMgr.instance.ShowUI("ExploreRuleUI");
		});
		
		NGUIEx.SetListener(xButton("Explore"), delegate() {
			StartExplore();
		});

		NGUIEx.SetListener(xButton("MultiExplore"), delegate() {
			DoMultiExplore();
		});

		NGUIEx.SetListener(xButton("Items"), delegate() {
			UIMgr.instance.ShowUI("ExploreTodayGetItems", JsonTree.Create("type", "item"));
		});

		NGUIEx.SetListener(xButton("Findings"), delegate() {
			UIMgr.instance.ShowUI("ExploreTodayGetItems", JsonTree.Create("type", "finding"));
		});
	}
	
	protected override void OnShow(XEvent e)
	{
		base.OnShow(e);

		// Both flags are reset on every show, so auto explore never carries over between visits
		// and a run left unfinished by leaving the screen does not block the next one.
		m_autoExplore = false;
		m_inExplore = false;		

		// 显示系统资源数据条
		UIMgr.instance.ShowUI("SystemBar");

		// 注册体力值变化事件监听
		GlobalManager.main_actor.GetEventController().SetEventListener("property_change.energy", this, delegate(XEvent ev) {

		});

		m_exploreCtrl = GlobalManager.main_actor.GetExploreController();
		m_psCtrl = GlobalManager.main_actor.GetPropController();
		m_actorCtrl = GlobalManager.main_actor.GetMainActorController();
		m_itemLootTargetPos = gameObject.FindSubObjectRecursive("itemFlowPos").transform.position;
		m_findingLootTargetPos = gameObject.FindSubObjectRecursive("findingFlowPos").transform.position;
		m_actorExpLootTargetPos = gameObject.FindSubObjectRecursive("actorExpFlowPos").transform.position;		

		UISystemBar.ShowSystemBar();

		UpdateUI();
	}

	void UpdateUI()
	{
		UpdateExploreGrade();
		UpdateExploreInfo(false);
		UpdateExploreBtnState();
	}

	// 初始化探险档位选项
	void UpdateExploreGrade()
	{
		// 初始化档位按钮组
		GameObject gradeBtns = gameObject.FindSubObjectRecursive("GradeBtns");

		JsonTree gradeList = ConfigManager.GetConfig("explore");
		// Labels each button under GradeBtns with the name key of the config entry whose key
		// matches the button's object name. Entries without a matching button are skipped.
		foreach(KeyValuePair<string, object> kv in gradeList) {
			JsonTree gradePropTree = kv.Value as JsonTree;

			GameObject gradeObj = gradeBtns.FindSubObject(kv.Key);
			if (gradeObj != null) {
				gradeObj.GetComponentInChildren<UILabel>().SetTextKey(gradePropTree.GetString("name"));
			}
		}

		UIToggleEx gradeButtonGroup = this.xWidget<UIToggleEx>("SelectGrade");

		// On a tab change, only an activated grade becomes current. Otherwise a message gives the
		// activation level and grade name, and m_exploreGradeProp keeps its old value.
		gradeButtonGroup.SetListener(delegate() {

			JsonTree gradePropTree = m_exploreCtrl.GetExploreGradeProp(gradeButtonGroup.currentTab.name);
			if (m_exploreCtrl.IsExploreGradePropActivate(gradePropTree)) {							
				SetCurExploreGrade(gradeButtonGroup.currentTab.name);				
				UpdateExploreBtnState();
			}else {
				string message = string.Format(Localization.Get("s_n_level_activate_explore_grade"), gradePropTree.GetInt("activate_level"), Localization.Get(gradePropTree.GetString("name")));
				UIMgr.instance.ShowMessage(message);
			}
		});

		// Each tab shows either its activate or its noActivate child, depending on whether its
		// grade is activated.
		foreach(GameObject item in gradeButtonGroup.gameObject.GetSubObjects()) {
			
			JsonTree gradePropTree = m_exploreCtrl.GetExploreGradeProp(item.name);
			bool isActivate = m_exploreCtrl.IsExploreGradePropActivate(gradePropTree);

			item.FindSubObject("noActivate").SetActive(!isActivate);
			item.FindSubObject("activate").SetActive(isActivate);
		}

		// 如果m_exploreGradeProp为null，表面是第一次初始化
		// 也就是说 是第一次进入到这个界面
		if (m_exploreGradeProp == null) {
			string gradeID = PlayerPrefs.GetString("explore_grade_id");

			// 如果数据改变过 必然会有save过到playerprefs里
			if (!string.IsNullOrEmpty(gradeID)) {				

				// A saved grade is reused only if it is still activated. Otherwise, and also when
				// nothing was saved, the tab falls back to lastActivateGradeID.
				if (m_exploreCtrl.IsExploreGradePropActivate(m_exploreCtrl.GetExploreGradeProp(gradeID))) {
					gradeButtonGroup.SetTab(gradeID);				
				}else {
					gradeButtonGroup.SetTab(m_exploreCtrl.lastActivateGradeID);
				}

			// 否则 显示最后激活的档位
			}else {
				gradeButtonGroup.SetTab(m_exploreCtrl.lastActivateGradeID);
			}
		}
	}

	// 更新探险信息
	void UpdateExploreInfo(bool isAnimation)
	{
		UpdateActorExpInfo(isAnimation);
		UpdateMedalInfo();
		UpdateGetItemInfo();
		UpdateGetFindingInfo();
	}

	// 更新探险按钮状态
	void UpdateExploreBtnState()
	{
		GameObject exploreBtnRoot = gameObject.FindSubObjectRecursive("Explore");
		// Reads m_exploreGradeProp, which only SetCurExploreGrade assigns, so a grade must already
		// be selected when this runs.
		exploreBtnRoot.GetWidget<UILabel>("Cost").text = m_exploreGradeProp.GetString("need_energy");
		
		GameObject autoExploreCheckBoxParent = gameObject.FindSubObjectRecursive("AutoExplore");

		// 只有 VIP等级达到一定等级 才会显示
		if (m_exploreCtrl.IsShowAutoSweepsBtn) {
			autoExploreCheckBoxParent.SetActive(true);

			XCheckBox autoExploreCheckBox = autoExploreCheckBoxParent.GetWidget<XCheckBox>("autoExploreCheckBox");

			autoExploreCheckBox.SetCheck(m_autoExplore);

			// The listener is set again on each call. Checking the box starts auto explore and
			// unchecking it cancels.
			autoExploreCheckBox.SetListener(delegate(bool on) {
				if ( on ) {
					DoAutoExplore();
				}else {
					CancelAutoExplore();
				}
			});
		}else {
			autoExploreCheckBoxParent.SetActive(false);
		}
	}

	// 更新行动值信息
	void UpdateActorExpInfo(bool isAnimation)
	{
		
		XSmoothSlideBar expLeftBar = this.xWidget<XSmoothSlideBar>("ActorExp");		

		int level = m_psCtrl.GetInt("level");
		int exp = m_psCtrl.GetInt("exp");

		// Fills the bar by the ratio of current exp to needed exp. For example, 30 of 120 at level
		// 5 gives 0.25 and the text 30/120(Lv.5).
		expLeftBar.SetTargetValue((float)exp / (float)m_actorCtrl.needExp, isAnimation);
		expLeftBar.SetText(exp + "/" + m_actorCtrl.needExp + "(Lv." + level + ")");
	}

	// 更新奖章信息
	void UpdateMedalInfo()
	{
		this.xWidget<XTitleLable>("Medal").SetText(m_exploreCtrl.exploreMedal.ToString());		
		this.xWidget<UILabel>("RankInfo").text = m_exploreCtrl.rankDesc;
	}

	// 更新获得物品信息
	void UpdateGetItemInfo()
	{
		// Sums the counts of every item whose type is not FINDING; UpdateGetFindingInfo counts the
		// opposite set. For example, today items A:3 (normal) and B:2 (finding) show 3 here and 2
		// under Findings.
		int itemCount = 0;

		JsonTree todayGetItems = m_exploreCtrl.GetTodayGetItems();
		JsonTree itemConfig = ConfigManager.GetConfig("item");

		// 统计所有物品类型不是研究报告的物品
		foreach(KeyValuePair<string, object> item in todayGetItems) {
			JsonTree itemProp = itemConfig.GetSubJsonTree(item.Key);
			ITEM_TYPE itemType = itemProp.GetEnum<ITEM_TYPE>("type");
			if (itemType != ITEM_TYPE.FINDING)
				itemCount += Convert.ToInt32(item.Value);
		}

		this.xWidget<UILabel>("Items").text = itemCount.ToString();
	}

	// 更新获得研究报告信息
	void UpdateGetFindingInfo()
	{
		int findingCount = 0;

		JsonTree todayGetItems = m_exploreCtrl.GetTodayGetItems();
		JsonTree itemConfig = ConfigManager.GetConfig("item");

		// 统计所有物品类型是研究报告的物品
		foreach(KeyValuePair<string, object> item in todayGetItems) {
			JsonTree itemProp = itemConfig.GetSubJsonTree(item.Key);
			ITEM_TYPE itemType = itemProp.GetEnum<ITEM_TYPE>("type");
			if (itemType == ITEM_TYPE.FINDING)
				findingCount += Convert.ToInt32(item.Value);
		}

		this.xWidget<UILabel>("Findings").text = findingCount.ToString();
	}

	void SetCurExploreGrade(string gradeID)
	{
		m_exploreGradeProp = m_exploreCtrl.GetExploreGradeProp(gradeID);

		// Saving here is what lets UpdateExploreGrade restore this grade on a later first visit.
		PlayerPrefs.SetString("explore_grade_id", gradeID);

		xButton("Grade").SetTextKey(m_exploreGradeProp.GetString("name"));
	}

	void DoAutoExplore()
	{
		// Auto explore needs IsCanAutoExplore. Otherwise the message names auto_explore_vip_level
		// and the checkbox is turned back off.
		if ( m_exploreCtrl.IsCanAutoExplore ) {
			m_autoExplore = true;
			
			XCheckBox autoExploreCheckBox = this.xWidget<XCheckBox>("autoExploreCheckBox");
			autoExploreCheckBox.SetCheck(true);

			StartSmartUpdate();
		}else {
			UIMgr.instance.ShowMessage(string.Format(Localization.Get("s_auto_explore_open_vip_level_tip"), ConfigManager.misc.GetInt("auto_explore_vip_level")));			
			CancelAutoExplore();
		}
	}

	void CancelAutoExplore()
	{
		m_autoExplore = false;

		XCheckBox autoExploreCheckBox = this.xWidget<XCheckBox>("autoExploreCheckBox");
		autoExploreCheckBox.SetCheck(false);

		StopSmartUpdate();
	}

	protected override void SmartUpdate()
	{
		base.SmartUpdate();

		if (m_autoExplore)
			AutoExplore();
	}

	void AutoExplore()
	{
		// Skips ticks while an explore is already waiting. When a check fails, the error is shown
		// and auto explore is cancelled, so the same failure is not shown again every tick.
		if (m_inExplore)
			return;

		string err;
		if ( !m_exploreCtrl.IsCanDoExplore(m_exploreGradeProp, 1, out err) ) {
			UIMgr.instance.ShowMessage(err);
			CancelAutoExplore();
			return;
		}

		StartExplore();
	}

	void DoExplore()
	{
		// Clears the busy flag before the request, so StartExplore can run again before the reward
		// animation ends.
		m_inExplore = false;

		// false requests a single explore. DoMultiExplore passes true and hands the whole reply to
		// ExploreRewardUI instead.
		m_exploreCtrl.DoExplore(m_exploreGradeProp.GetString("id"), false, delegate(JsonTree o) {

			// 单次探险成功消息
			float highestRankPercent = o.GetFloat("highest_rank_percent");
			float currentRankPercent = o.GetFloat("current_rank_percent");
			int diamonds = o.GetInt("explore_rank_weekly_diamonds");

			// Only the first reward entry is animated.
			JsonTree reward = o.GetSubJsonTree("rewards.0");

			string eventType = reward.GetString("event");

			GameObject sp = GameObject.Find("BoxSpawnPoint");
			// Without a BoxSpawnPoint in the scene, this callback returns before any animation or
			// counter refresh.
			if (sp == null) 
				return;

			GameObject quan = GameObject.Find("quan");
			GameObject quanxiangzi_prefab = quan.FindSubObject("mofazhen_exprode");
			quanxiangzi_prefab.AwakeAllParticleSystems();

			int medal = reward.GetInt("medal");
			string mail = reward.GetString("event");
			JsonTree dropItems = reward.GetSubJsonTree("drop_items");
			int actorExp = reward.GetInt("actor_exp");

			if (mail == "1") {
				// 如果是普通事件奖励 需要逐个滚宝箱 间隔0.2f

				TimeSequence ts = gameObject.CheckAddComponent<TimeSequence>();
				ts.Clear();

				// Each item key raises the interval by 0.2, and every unit of that key is
				// scheduled with that same value. For example, drops {A:3, B:1} schedule three
				// chests at 0.2 and one at 0.4, and the experience chest below gets the last
				// value: 0.4 here, or 0 with no drops.
				float interval = 0f;
				if (dropItems.Count > 0) {
					foreach(KeyValuePair<string, object> kv in dropItems) {
						interval += 0.2f;

						string itemID = kv.Key;
						int itemCount = Convert.ToInt32(kv.Value);

						// Declared inside the loop, so each scheduled closure keeps its own item
						// config and picks the finding or item target by that item's type.
						JsonTree itemCfg = ConfigManager.GetConfig("item", itemID);

						for (int i=0; i < itemCount; i++) {
							ts.AddDelayedAction(interval, null, delegate(object userdata, int __no) {
								ObjectBuilder.CreateExploreBox(sp.GetPosition(), sp.GetOrientation(), "chest", true,  delegate(XEvent xe) {
									GameObject box = xe.ps.GetObject("box") as GameObject;
									Vector3 position = box.GetPosition();
									if (itemCfg.GetEnum<ITEM_TYPE>("type") == ITEM_TYPE.FINDING) {
										HudMgr.instance.LootItem(position, itemCfg, m_findingLootTargetPos, delegate() {
											// The loot arrives later, so the counter is refreshed
											// only if this screen is still active.
											if (this.IsActive()) {
												UpdateGetFindingInfo();
											}
										});
									}else {
										HudMgr.instance.LootItem(position, itemCfg, m_itemLootTargetPos, delegate() {
											if (this.IsActive()) {
												UpdateGetItemInfo();
											}
										});							
									}
								});			
							});
						}
					}
				}

				// 滚宝箱获得行动值
				ts.AddDelayedAction(interval, null, delegate(object userdata, int __no) {					
					ObjectBuilder.CreateExploreBox(sp.GetPosition(), sp.GetOrientation(), "chest", true,  delegate(XEvent xe) {
						GameObject box = xe.ps.GetObject("box") as GameObject;
						Vector3 position = box.GetPosition();
						GameObject root;
						HudMgr.instance.LootWidget(position, m_actorExpLootTargetPos, "flow_tip", out root, delegate() {
							if (this.IsActive()) {
								UpdateActorExpInfo(true);
								UpdateMedalInfo();
							}
						});
						// LootWidget fills root through its out parameter before this line writes
						// the experience text on it.
						root.GetComponentInChildren<UILabel>().text = "EXP +" + actorExp;
					});			
				});

				ts.Begin();
			}else {
				// Any other event shows a prompt and refreshes all info at once, then opens one
				// large chest. That chest's reward callback shows the weekly rank prompt only when
				// diamonds is above 0.
				GameObject boxEventFlowPos = gameObject.FindSubObjectRecursive("boxEventFlowPos");
				UIFlowTip.FlowTip(boxEventFlowPos.GetPosition(), Localization.Get("s_explore_box_event_prompt"), "flow_tip", string.Empty);
				UpdateExploreInfo(true);

				ObjectBuilder.CreateExploreBox(sp.GetPosition(), sp.GetOrientation(), "chest_big", false,  delegate(XEvent xe) {
					OpenBoxReward(reward, delegate() {
						if (diamonds > 0) {							
							UIExploreRankPrompt.Show(highestRankPercent, currentRankPercent, diamonds, medal);
						}
					});
				});
			}
		});
	}

	void OpenBoxReward(JsonTree reward, EventDelegate.Callback cb)
	{
		// Turns drop_items into the award list and packs medal and actor_exp as extra rewards for
		// the box reward window.
		List<ID_Count> awards =	JsonTree.ToID_CountArray(reward.GetSubJsonTree("drop_items"));
		JsonTree extraReward = JsonTree.Create("medal", reward.GetInt("medal"), "actor_exp", reward.GetInt("actor_exp"));
		UIBoxReward.OpenBoxRewardUI("explore", awards, extraReward, m_exploreGradeProp, cb);
	}

	void DoMultiExplore()
	{
		m_exploreCtrl.DoExplore(m_exploreGradeProp.GetString("id"), true, delegate(JsonTree o) {			
			UIMgr.instance.ShowUI("ExploreRewardUI", o);
		});
	}

	void StartExplore()
	{
		if (m_inExplore)
			return;

		string err;
		// Unlike AutoExplore, a failed check here only shows the error and leaves auto explore as
		// it is.
		if ( !m_exploreCtrl.IsCanDoExplore(m_exploreGradeProp, 1, out err) ) {
			UIMgr.instance.ShowMessage(err);
			return;
		}		

		// Set before ExploreProcessUI opens, which blocks repeat clicks and auto ticks until
		// DoExplore clears it.
		m_inExplore = true;

		GameObject quan = GameObject.Find("quan");
		GameObject quanxiangzi_lightning = quan.FindSubObject("mofazhen_lightning");
		GameObject quanxiangzi_exprode = quan.FindSubObject("mofazhen_exprode");
		quanxiangzi_lightning.AwakeAllParticleSystems();

		UIMgr.instance.ShowUI("ExploreProcessUI");
	}
	
}

/// <summary>
/// Waiting screen between the start of an explore and its request. After explore_wait_seconds it
/// sends DoExplore to ExploreUI and closes itself.
/// </summary>
public class UIExploreProcess : XUI
{
	private UIExploreProcess()
	{
	}
	
	protected override void OnStart()
	{
		base.OnStart();
	}

	protected override void OnShow (XEvent e)
	{
		base.OnShow(e);

		int time = ConfigManager.misc.GetInt("explore_wait_seconds");

		TimeSequence ts = gameObject.CheckAddComponent<TimeSequence>();
		ts.AddDelayedAction(time, null, delegate(object data, int _no) {
			UIMgr.instance.OnEvent("ExploreUI", "DoExplore", null);
			CloseUI();
		});		
		ts.Begin();
	}
}
