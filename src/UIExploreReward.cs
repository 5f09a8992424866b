using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Rewards of a multi explore (the /explore/doExplore reply): the medals, actor exp and items of
/// all its runs added up.
/// </summary>
public class UIExploreReward : XUI
{
	private UIExploreReward()
	{
		modal = MODAL_TYPE.MODAL_WITH_DARK;
	}

	protected override void OnShow(XEvent e)
	{
		base.OnShow(e);

		int medal = 0;
		int actorExp = 0;
		Dictionary<string, int> items = new Dictionary<string, int>();
		foreach (KeyValuePair<string, object> kv in e.ps.GetSubJsonTree("rewards")) {
			JsonTree reward = kv.Value as JsonTree;
			medal += reward.GetInt("medal");
			actorExp += reward.GetInt("actor_exp");
			foreach (ID_Count item in JsonTree.ToID_CountArray(reward.GetSubJsonTree("drop_items"))) {
				int count;
				items.TryGetValue(item.id, out count);
				items[item.id] = count + item.count;
			}
		}

		this.xWidget<UILabel>("AddMedal").text = "+ " + medal;
		this.xWidget<UILabel>("AddActorExp").text = "+ " + actorExp;

		XList itemList = this.xWidget<XList>("ItemList");
		itemList.Resize(items.Count);
		int i = 0;
		foreach (KeyValuePair<string, int> item in items) {
			XViewBox vb = itemList[i++].GetComponentInChildren<XViewBox>();
			vb.showCount = true;
			vb.SetItem(item.Key, item.Value);
		}
	}

	protected override void OnClose(XEvent e)
	{
		base.OnClose(e);

		// ExploreUI's medals, items and actor exp catch up with the runs.
		UIMgr.instance.OnEvent("ExploreUI", "UpdateUI", null);
	}
}
