/*
 * Modal that plays back the results of several sweep runs as a timed reveal: one panel per run,
 * then the extra items, then a finish tip and the close button. UpdateUI schedules these steps on
 * a TimeSequence on the window. Inside each panel, ShowItemList runs its own sequence on the item
 * list, revealing one box per item unit. Each run's delay grows with the item counts of earlier
 * runs, so a panel's items can appear before the next panel does.
 */
using System.Collections.Generic;
using UnityEngine;

public class UISweepsLevelReward : XUI {
	ItemController m_itemCtrl;
	JsonTree m_rewards;
	JsonTree m_extraItems;
	PropController m_psCtrl;
	MainActorController m_actorCtrl;
	UIScrollView m_sc;

	GameObject m_closeBtn;

	UISweepsLevelReward() {
		modal = MODAL_TYPE.MODAL_WITH_DARK;
	}

	protected override void OnStart() {
		base.OnStart();
	}

	protected override void OnShow(XEvent e) {
		base.OnShow(e);

		m_itemCtrl = GlobalManager.main_actor.GetItemController();
		m_psCtrl = GlobalManager.main_actor.GetPropController();
		m_actorCtrl = GlobalManager.main_actor.GetMainActorController();

		m_rewards = e.ps.GetSubJsonTree("rewards");
		m_extraItems = e.ps.GetSubJsonTree("extra_items");
		m_closeBtn = gameObject.FindSubObjectRecursive("Close");
		// The close button stays hidden until the last scheduled action shows it.
		m_closeBtn.SetActive(false);

		m_sc = gameObject.GetComponentInChildren<UIScrollView>();
		m_sc.ResetPosition();

		UpdateUI();
	}

	void UpdateUI() {
		XList xRewardPanelList = xWidget<XList>("RewardList");
		// Panels are removed here and added back one at a time by SetRewardPanelInfo as the
		// sequence runs.
		xRewardPanelList.Clear();
		xRewardPanelList.Layout();

		TimeSequence ts = gameObject.CheckAddComponent<TimeSequence>();
		// Drops any actions left from an earlier show before the new schedule is built.
		ts.Clear();

		int addCount = 0;

		float time = 0;
		float actionTime = 0;

		foreach (KeyValuePair<string, object> node in m_rewards) {
			JsonTree reward = node.Value as JsonTree;

			JsonTree list = reward.GetSubJsonTree("drop_items");

			// Copied per iteration so each delayed panel gets its own run number for the title.
			int index = addCount;

			ts.AddDelayedAction(time, null, delegate (object userdata, int __no) {
				SetRewardPanelInfo(reward, xRewardPanelList, index);
			});

			int itemNum = 0;

			List<ID_Count> items = JsonTree.ToID_CountArray(list);
			foreach (ID_Count item in items) {
				itemNum += item.count;
			}

			actionTime += itemNum * 0.15f;

			addCount++;

			// For runs with 2 and 3 items: run 0 starts at 0, run 1 at 0.8 + 0.3 = 1.1, and the
			// extra items at 1.6 + 0.75 = 2.35.
			time = 0.8f * addCount + actionTime; 
		}

		GameObject xExtraItems = gameObject.FindSubObjectRecursive("ExtraItems");
		xExtraItems.SetActive(false);

		ts.AddDelayedAction(time, null, delegate (object userdata, int __no) {
			xExtraItems.SetActive(true);
			NGUIEx.SetGameObjectOnView(m_sc, xExtraItems, false);
			SetExtraItemsInfo(xExtraItems.GetComponentInChildren<XList>());
		});

		List<ID_Count> extraItems = JsonTree.ToID_CountArray(m_extraItems);

		int itemNum2 = 0;

		foreach (ID_Count item in extraItems) {
			itemNum2 += item.count;
		}

		// The finish step adds only 0.15 s per extra item unit to the extra-items time, with no
		// 0.8 gap. Four extra units move it from 2.35 to 2.95.
		time += itemNum2 * 0.15f;

		GameObject xFinishTips = gameObject.FindSubObjectRecursive("FinishTips");
		xFinishTips.SetActive(false);

		ts.AddDelayedAction(time, null, delegate (object userdata, int __no) {
			xFinishTips.SetActive(true);
			NGUIEx.SetGameObjectOnView(m_sc, xFinishTips, false);
			UIMgr.ShowUIWidgetScaleAnimation(xFinishTips, 1.2f, 0.5f);

			m_closeBtn.SetActive(true);
		});


		ts.Begin();
	}

	void SetExtraItemsInfo(XList xItemList) {
		ShowItemList(xItemList, m_extraItems);

	}

	void SetRewardPanelInfo(JsonTree reward, XList xRewardPanelList, int index) {
		// AddElement appends one panel, so the last element is the one just added.
		xRewardPanelList.AddElement(1);
		UIWidget xItemPanel = xRewardPanelList[xRewardPanelList.count - 1];

		string actor_exp = reward.GetString("actor_exp");
		string money = reward.GetString("money");
		JsonTree drop_items = reward.GetSubJsonTree("drop_items");

		NGUIEx.SetTextKey(NGUIEx.GetWidget<UILabel>(xItemPanel, "Title"), string.Format(Localization.Get("s_the_n_sweeps"), (index + 1)));

		NGUIEx.SetTextKey(NGUIEx.GetWidget<UILabel>(xItemPanel, "ActorExpAddValue"), string.Format(Localization.Get("s_add_value"), actor_exp));

		NGUIEx.SetTextKey(NGUIEx.GetWidget<UILabel>(xItemPanel, "MoneyAddValue"), string.Format(Localization.Get("s_add_value"), money));

		GameObject ItemList = xItemPanel.gameObject.FindSubObjectRecursive("ItemList");
		GameObject Tips = xItemPanel.gameObject.FindSubObjectRecursive("Tips");
		// A null or empty drop list shows the "no items" tip instead of an item row.
		if (drop_items != null && drop_items.Count > 0) {
			ItemList.SetActive(true);
			Tips.SetActive(false);
			XList xItemList = NGUIEx.GetWidget<XList>(xItemPanel, "ItemList");
			ShowItemList(xItemList, drop_items);
		}
		else {
			ItemList.SetActive(false);
			Tips.SetActive(true);
			UILabel xLabelTips = NGUIEx.GetWidget<UILabel>(xItemPanel, "Tips");
			NGUIEx.SetTextKey(xLabelTips, "s_this_sweeps_not_get_items");
		}

		xRewardPanelList.Layout();

		// Scrolls so the newest panel is visible.
		NGUIEx.SetGameObjectOnView(m_sc, xItemPanel.gameObject, false);
	}

	/// <summary>
	/// Creates one box per unit of count, so an entry with count 3 fills three boxes, each set with
	/// that entry's id and count.
	/// </summary>
	void ShowItemList(XList xItemList, JsonTree itemList) {
		List<ID_Count> list = JsonTree.ToID_CountArray(itemList);
		int itemNum = 0;

		foreach (ID_Count item in list) {
			itemNum += item.count;
		}

		xItemList.Resize(itemNum);

		foreach (UIWidget xItem in xItemList) {
			// Each box stays hidden until its delayed action shows it.
			xItem.gameObject.SetActive(false);
		}

		// This sequence lives on the list's own object, so clearing it leaves the window's panel
		// schedule alone.
		TimeSequence ts = xItemList.gameObject.CheckAddComponent<TimeSequence>();
		ts.Clear();

		int idx = 0;

		foreach (ID_Count item in list) {
			for (int i = 0; i < item.count; ++i) {
				UIWidget xItem = xItemList[idx];
				// Boxes appear 0.4 s after the panel and then every 0.15 s; box 3 appears at 0.85
				// s.
				ts.AddDelayedAction(0.15f * idx + 0.4f, null, delegate (object userdata, int __no) {
					SetRewardItem(xItem, item);
				});

				idx++;
			}

		}

		ts.Begin();
	}

	void SetRewardItem(UIWidget xReward, ID_Count item) {
		xReward.gameObject.SetActive(true);



		XViewBox viewbox = xReward.GetComponentInChildren<XViewBox>();
		viewbox.SetItem(item.id, item.count);

		// On the next frame the box is set to 1.5 times its scale and tweened back to the original
		// over 0.2 s.
		NextFrame(delegate (XEvent o) {
			Vector3 preAngle = viewbox.transform.localScale;
			Vector3 curAngle = preAngle * 1.5f;

			viewbox.transform.localScale = curAngle;
			TweenScale.Begin(viewbox.gameObject, 0.2f, preAngle);
		});
	}
}
