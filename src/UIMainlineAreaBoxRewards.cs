/*
 * A popup that lists the rewards of one area star box. The static Show packs the area id, box
 * index and missing star count into the event. OnShow reads them and sets the tip text. It expands
 * the configured items so each unit gets its own cell, and shows the money and diamond rows only
 * when they are positive. Any click on the screen closes it.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIMainlineAreaBoxRewards : XUI
{
	private UIMainlineAreaBoxRewards()
	{
		modal = MODAL_TYPE.MODAL_WITH_DARK;

		// 开启点击穿透
		m_clickThrough = true;
	}

	protected override void OnShow(XEvent e)
	{
		base.OnShow(e);

		// These keys must match those written by Show.
		string areaID = e.ps.GetString("id");
		int box_Idx = e.ps.GetInt("box_idx");
		int need_star = e.ps.GetInt("need_star");

		JsonTree areaCfg = ConfigManager.GetConfig("mainline_area", areaID);

		// 更新Tip
		if (need_star == 0)
		{
			this.xWidget<UILabel>("Tip").SetTextKey("s_area_box_had_opened");
		}
		else
		{
			this.xWidget<UILabel>("Tip").text = string.Format(Localization.Get("s_can_not_open_area_box"), need_star);
		}

		// 取物品列表
		List<string> items = areaCfg.GetStringList("star_rewards_items_" + box_Idx);
		List<ID_Count> idCountList = JsonTree.ToID_CountArray(items);

		// Every unit of count gets its own cell. Entries with counts 2 and 1 give 3 cells, and the
		// first id fills cells 0 and 1.
		int numItem = 0;
		foreach (ID_Count idCount in idCountList)
		{
			numItem += idCount.count;
		}

		XList xItemList = this.xWidget<XList>("Items");
		xItemList.Resize(numItem);  //重设物品列表

		// index runs across all entries and stays below numItem because both come from the same
		// counts.
		int index = 0;
		foreach (ID_Count idCount in idCountList)
		{
			ID_Count itemInfo = idCount;

			for (int i = 0, iend = itemInfo.count; i < iend; ++i)
			{
				UIWidget xitem = xItemList[index];

				XViewBox xbox = xItemList[index].GetComponentInChildren<XViewBox>();
				xbox.SetItem(itemInfo.id);
				xbox.showTip = false;

				++index;
			}
		}

		// 显示金币
		GameObject money = gameObject.FindSubObjectRecursive("Money");
		int money_num = areaCfg.GetInt("star_rewards_money_" + box_Idx);
		// A zero or negative amount hides the row instead of showing "X 0".
		if (money_num > 0)
		{
			money.SetActive(true);
			money.GetComponentInChildren<UILabel>().text = "X " + money_num;
		}
		else
		{
			money.SetActive(false);
		}

		// 显示钻石
		GameObject diamond = gameObject.FindSubObjectRecursive("Diamond");
		int diamond_num = areaCfg.GetInt("star_rewards_diamonds_" + box_Idx);
		if (diamond_num > 0)
		{
			diamond.SetActive(true);
			diamond.GetComponentInChildren<UILabel>().text = "X " + diamond_num;
		}
		else
		{
			diamond.SetActive(false);
		}

		// The scroll view is reset after resizing so the new list starts at its beginning.
		gameObject.GetComponentInChildren<UIScrollView>().ResetPosition();
	}

	protected override void OnClickScreen()
	{
		base.OnClickScreen();
		CloseUI();
	}

	public static void Show(string areaID, int boxIdx, int need_star)
	{
		UIMgr.instance.ShowUI("MainlineAreaBoxRewardsUI", JsonTree.Create(new object[]
		{
			"id", areaID,
			"box_idx", boxIdx,
			"need_star", need_star
		}));
	}
}
