/*
 * Holds the smaller explore pop-ups: the weekly medal rank list, the rank-change prompt after a
 * single explore, the rules and reward table, today's loot list, and the finding detail with its
 * collection boxes. Each reads the main actor's controllers and config trees when shown and fills
 * its widgets from them. UIExploreRank caches the server rank list and requests it again only when
 * it is missing or the last request is over 300 seconds old. UIExploreRankPrompt is opened through
 * its static Show, which packs four values into the event parameters that OnShow reads back.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class UIExploreRank : XUI
{
	/// <summary>
	/// Cached server rank list. It is null until the first reply arrives, and UpdateUI draws
	/// nothing while it is null.
	/// </summary>
	List<JsonTree> m_rankData;
	/// <summary>
	/// Time.time of the last request, in seconds.
	/// </summary>
	float m_lastSyncTime;
	GameObject m_master;
	ExploreController m_exploreCtrl;
	ArenaController m_arenaCtrl;
	PropController m_propCtrl;
	string m_mainActorName;

	private UIExploreRank()
	{
		modal = MODAL_TYPE.MODAL_WITH_DARK;
	}
	
	protected override void OnStart ()
	{
		base.OnStart ();
	}
	
	protected override void OnShow (XEvent e)
	{
		try {
			base.OnShow (e);

			m_master = GlobalManager.main_actor;
			m_exploreCtrl = m_master.GetExploreController();
			m_arenaCtrl = m_master.GetArenaController();
			m_propCtrl = m_master.GetPropController();

			m_mainActorName = m_propCtrl.GetString("name");

			// SyncData may send a request whose callback redraws later; calling UpdateUI right
			// away draws any list already cached.
			SyncData();

			UpdateUI();

		}catch(Exception ex) {
			GlobalManager.LogException(ex);
		}
	}
	
	void UpdateUI()
	{
		try {
			if (m_rankData == null) {
				return;
			}

			// 显示结构
			xLabel("RankDesc").text = m_exploreCtrl.rankDesc;
			xLabel("MedalCount").text = "X " + m_exploreCtrl.exploreMedal;
			
			XList list = this.xWidget<XList>("RankList");
			
			list.Resize(m_rankData.Count);
			// Rows follow list order, so row i shows rank i+1. A null entry leaves its row as it
			// was.
			for (int i=0; i<list.count; i++) {
				
				UIWidget widget = list[i];
				
				JsonTree rankPS = m_rankData[i];
				if (rankPS == null)
					continue;
				
				// 排名 
				widget.GetWidget<XRankNo>("rankNo").SetNo(i + 1);
				
				// 名字
				string name = rankPS.GetString("name");
				
				UILabel rankName = widget.GetWidget<UILabel>("name");
				rankName.text = name;
				// The player's own row is found by matching the name and is drawn yellow.
				if (name == m_mainActorName) {
					rankName.color = XColorTable.NameToColor("yellow");
				}else {
					rankName.color = XColorTable.NameToColor("white");
				}

				// 爵位
				int nobility = rankPS.GetInt("nobility", 1);
				JsonTree nobilityPS = ConfigManager.GetConfig("nobility", nobility);
				widget.GetWidget<UISprite>("icon_nobility").SetSpriteName(nobilityPS.GetString("icon"));

				// 奖章数
				widget.GetWidget<UILabel>("Medal").text = "X " + rankPS.GetString("medal_weekly");
			}

		}catch(Exception ex) {
			GlobalManager.LogException(ex);
		}
	}

	void SyncData()
	{
		bool isReq = false;

		// Requests when nothing is cached or the last request is over 300 seconds old. For
		// example, reopening 200 s after a request reuses the cached list.
		if (m_rankData == null || Time.time - m_lastSyncTime > 300) 
			isReq = true;

		if (isReq) {
		
			// Stored when the request is sent, not when the reply arrives.
			m_lastSyncTime = Time.time;
			GlobalManager.requestMgr.Request("explore/getRankList", new JsonTree(), delegate(string url, JsonTree req, string error, JsonTree ret) {

				m_rankData = ret.GetSubJsonTreeList("rank");

				// The reply is cached even if the screen has closed, but it is drawn only while
				// the screen is active.
				if (this.IsActive()) {
					UpdateUI();
				}

			}, true, false);
		}
	}
}

/// <summary>
/// Pop-up shown after a single explore that earned weekly diamonds, comparing the highest and
/// current rank percentages.
/// </summary>
public class UIExploreRankPrompt : XUI
{
	private UIExploreRankPrompt()
	{
	}
	
	protected override void OnShow (XEvent e)
	{
		base.OnShow (e);

		float highestRankPercent = e.ps.GetFloat("highest_rank_percent");
		float currentRankPercent = e.ps.GetFloat("current_rank_percent");
		int diamonds = e.ps.GetInt("diamonds");
		int medal = e.ps.GetInt("medal");

		int eMedal = GlobalManager.main_actor.GetPropController().GetInt("e_medal");

		// Shows e_medal minus this explore's gain next to "+ medal". For example, e_medal 120 and
		// medal 5 show 115 and + 5.
		this.xWidget<UILabel>("Medal").text = (eMedal - medal).ToString();
		this.xWidget<UILabel>("AddMedal").text = "+ " + medal;
		// Rounds to two places before the p format multiplies by 100. For example, 0.1234 becomes
		// 0.12 and prints as about 12.00 %, depending on culture. UpValue is current minus
		// highest, rounded the same way.
		this.xWidget<UILabel>("Highest").text = Math.Round(highestRankPercent, 2).ToString("p");
		this.xWidget<UILabel>("Current").text = Math.Round(currentRankPercent, 2).ToString("p");
		this.xWidget<UILabel>("UpValue").text = Math.Round(currentRankPercent - highestRankPercent, 2).ToString("p");
		this.xWidget<UILabel>("Diamonds").text = diamonds.ToString();
	}

	public static void Show(float highestRankPercent, float currentRankPercent, int diamonds, int medal)
	{
		UIMgr.instance.ShowUI("ExploreRankPromptUI", JsonTree.Create("highest_rank_percent", highestRankPercent, "current_rank_percent", currentRankPercent, "diamonds", diamonds, "medal", medal));
	}
}

/// <summary>
/// Rules pop-up showing medal totals, the player's current weekly reward and the full ranking
/// reward table.
/// </summary>
public class UIExploreRule : XUI
{
	private UIExploreRule()
	{
		modal = MODAL_TYPE.MODAL_WITH_DARK;
	}
	
	protected override void OnStart()
	{
		base.OnStart();
	}
	
	protected override void OnShow (XEvent e)
	{
		base.OnShow(e);

		PropController pc = GlobalManager.main_actor.GetPropController();

		try {
			UpdateUI();
		}catch(Exception ex) {
			GlobalManager.LogException(ex);
		}
	}

	void UpdateUI()
	{
		ExploreController exploreCtrl = GlobalManager.main_actor.GetExploreController();
		this.xWidget<XTitleLable>("HistoryMaxEMedal").SetText("X " + exploreCtrl.historyMaxExploreMedal);
		this.xWidget<XTitleLable>("CurEMedal").SetText("X " + exploreCtrl.exploreMedal);

		UpdateExploreReward();
		UpdateRewardList();
	}

	void UpdateExploreReward () {
		ExploreController exploreCtrl = GlobalManager.main_actor.GetExploreController();
		XLayout rewardPanel = this.xWidget<XLayout>("nobility_rewards");
		rewardPanel.dir = XLayout.Direction.Horizontal;
		rewardPanel.Clear();

		// A null mail ID shows the empty-reward text. Otherwise the mail template's nonzero
		// diamond, money and honor, then its items, are added in that order.
		string mailID = exploreCtrl.weeklyRewardMailID;
		if (mailID == null) {
			rewardPanel.AddTextKey("s_explore_cur_reward_is_empty");
			rewardPanel.Layout();
		}
		else {
			JsonTree mailProp = ConfigManager.GetConfig("mail_template", mailID);
			if (mailProp.GetInt("diamond") != 0) {
				rewardPanel.AddDiamond(mailProp.GetInt("diamond"));
			}
			if (mailProp.GetInt("money") != 0) {
				rewardPanel.AddMoney(mailProp.GetInt("money"));
			}
			if (mailProp.GetInt("honor") != 0) {
				rewardPanel.AddHonor(mailProp.GetInt("honor"));
			}
			List<string> itemList = mailProp.GetStringList("item_list");
			if (itemList.Count != 0) {
				rewardPanel.AddItemList(itemList);
			}
			rewardPanel.Layout();
		}
	}

	void UpdateRewardList() 
	{
		XList rewardList = this.xWidget<XList>("reward_list");
		// The config list is flat pairs: a rank or a fraction, then a mail template ID. The loop
		// bound ignores a trailing odd element.
		List <string> rankingRewardList = ConfigManager.GetConfig("weekly_reward", "explore").GetStringList("reward");
		// Lower edge of the first percent band.
		float lastPercent = 0.010f;
		int lastRank = 0;
		int curRank = 0;

		rewardList.Resize(rankingRewardList.Count / 2);
		for (int i = 0; i < rankingRewardList.Count - 1; i += 2) {

			UIWidget widget = rewardList[i/2];

			GameObject rankNoIcon = widget.gameObject.FindSubObjectRecursive("RankNoIcon");
			rankNoIcon.SetActive(false);
			
			// 显示排名
			float rankConfig = Convert.ToSingle(rankingRewardList[i]);

			// Values of 1 or more are ranks, except in the last pair, which always takes the
			// percent branch.
			if ((rankConfig >= 1 && i != (rankingRewardList.Count - 2))) {
				// For example, pairs with 1, 2, 3, 10, 0.05 and 0.2 show crowns for 1 to 3, then
				// No.4-No.10, then 1%-5% and 5%-20%.
				curRank = (int)rankConfig;
				if (curRank <= 3) { // 前三名所以显示排名皇冠
					rankNoIcon.SetActive(true);
					rankNoIcon.GetComponent<UISprite>().SetSpriteName("Rank_No" + curRank);
					widget.GetWidget<UILabel>("RankNo").text = string.Empty;
				} else {
					if (curRank != (lastRank + 1)) { // 排名之间有空缺
						widget.GetWidget<UILabel>("RankNo").text = "No." + (lastRank + 1) + "-No." + curRank;
					} else { // 排名之间没空缺
						widget.GetWidget<UILabel>("RankNo").text = "No." + curRank;
					}
				}

				lastRank = curRank;

			} else {
				// The band runs from the previous fraction to this one, and lastRank is not
				// advanced here.
				widget.GetWidget<UILabel>("RankNo").text = Mathf.RoundToInt(lastPercent * 100) + "%-" + Mathf.RoundToInt(rankConfig * 100) + "%" ;
				lastPercent = rankConfig;
			}
			
			// 显示邮件
			XLayout rewardPanel = widget.GetWidget<XLayout>("rewards");
			rewardPanel.dir = XLayout.Direction.Horizontal;
			rewardPanel.Clear();
			
			string mailID = rankingRewardList[i+1];
			JsonTree mailProp = ConfigManager.GetConfig("mail_template", mailID);
			if (mailProp.GetInt("diamond") != 0) {
				rewardPanel.AddDiamond(mailProp.GetInt("diamond"));
			}
			if (mailProp.GetInt("money") != 0) {
				rewardPanel.AddMoney(mailProp.GetInt("money"));
			}
			if (mailProp.GetInt("honor") != 0) {
				rewardPanel.AddHonor(mailProp.GetInt("honor"));
			}
			List <string> itemList = mailProp.GetStringList("item_list");
			if (itemList.Count != 0) {
				rewardPanel.AddItemList(itemList);
			}
			rewardPanel.Layout();
		}
	}
}

/// <summary>
/// Pop-up listing today's explore loot, split into item and finding tabs.
/// </summary>
public class UIExploreTodayGetItems : XUI
{
	ExploreController m_exploreCtrl;
	
	private UIExploreTodayGetItems()
	{
		modal = MODAL_TYPE.MODAL_WITH_DARK;
	}
	
	protected override void OnShow (XEvent e)
	{
		base.OnShow (e);

		m_exploreCtrl = GlobalManager.main_actor.GetExploreController();

		// The listener rebuilds the list for the selected tab's name. OnShow selects the tab named
		// by the type parameter, item or finding.
		UIToggleEx toggle = this.xWidget<UIToggleEx>("FuncBtns");
		toggle.SetListener(delegate() {
			UpdateItems(toggle.currentTab.name);
		});

		string type = e.ps.GetString("type");
		toggle.SetTab(type);
	}	

	void UpdateItems(string type)
	{
		JsonTree items = new JsonTree();

		JsonTree todayGetItems = m_exploreCtrl.GetTodayGetItems();
		JsonTree itemPS = ConfigManager.GetConfig("item");
		foreach(KeyValuePair<string, object> item in todayGetItems) {
			
			JsonTree itemProp = itemPS.GetSubJsonTree(item.Key);
			int count = Convert.ToInt32(item.Value);

			// Keeps only FINDING items on the finding tab and only non-FINDING items on any other
			// tab; the empty branch drops the rest.
			if (
			    ("finding" == type && itemProp.GetEnum<ITEM_TYPE>("type") != ITEM_TYPE.FINDING) ||
			    ("finding" != type && itemProp.GetEnum<ITEM_TYPE>("type") == ITEM_TYPE.FINDING)
			    )
			{
			}else {
				items.AddInt(item.Key, count);
			}
		}


		GameObject panel = gameObject.FindSubObjectRecursive("Items");

		if ("finding" == type) {
			ShowItemList(panel, items, Localization.Get("s_today_not_get_findings"));
		}else {
			ShowItemList(panel, items, Localization.Get("s_today_not_get_items"));
		}
	}

	void ShowItemList(GameObject panel, JsonTree items, string tips)
	{
		// 显示无物品提示
		if (items.Count == 0) {

			// After either branch, exactly one of ItemList and Tips is visible.
			panel.FindSubObject("ItemList").SetActive(false);

			GameObject tipsObj = panel.FindSubObject("Tips");
			tipsObj.SetActive(true);
			tipsObj.GetComponentInChildren<UILabel>().text = tips;
		}
		// 显示物品
		else {

			GameObject itemListPanel = panel.FindSubObject("ItemList");
			itemListPanel.SetActive(true);	

			panel.FindSubObject("Tips").SetActive(false);			

			XList list = itemListPanel.GetComponentInChildren<XList>();
			list.Resize(items.Count);
			int index = 0;
			foreach(KeyValuePair<string, object> kv in items) {
				// Rows are filled in the tree's enumeration order, and each shows its count.
				XViewBox box = list[index ++].GetComponent<XViewBox>();
				box.showCount = true;
				box.SetItem(kv.Key, Convert.ToInt32(kv.Value));
			}
		}
	}
}
	
/// <summary>
/// Pop-up for one finding, showing the item and its progress toward each collection box.
/// </summary>
public class UIFinding : XUI
{
	JsonTree m_item;
	ItemController m_itemCtrl;
	
	private UIFinding()
	{
		modal = MODAL_TYPE.MODAL_WITH_DARK;
		m_clickThrough = true;
	}
	
	protected override void OnStart()
	{
		base.OnStart();
	}	
	
	protected override void OnShow (XEvent e)
	{
		base.OnShow(e);
		
		m_itemCtrl = GlobalManager.main_actor.GetItemController();
		// The event parameters are this finding's own item config tree.
		m_item = e.ps;

		UpdateUI();
	}
	
	// 更新界面
	void UpdateUI()
	{
		try {
			// 研究报告信息
			this.xWidget<XViewBox>("Finding").SetItem(m_item);
			this.xWidget<UILabel>("FindingName").SetTextKey(m_item.GetString("name"));

			UpdateFindingBoxProcess();
		}catch(Exception e) {
			GlobalManager.LogException(e);
		}
	}
	
	// 更新研究报告宝箱开启进度
	void UpdateFindingBoxProcess()
	{
		// 获得研究报告的索引号
		string curFindingID = m_item.GetString("hand_book_id");

		// 已收集的研究报告数量
		List<JsonTree> collectList = m_itemCtrl.GetFindingList(curFindingID);

		// 研究报告宝箱名字列表
		List<string> boxNameList = new List<string>();
		JsonTree boxConfig = ConfigManager.GetConfig("hand_book_box");
		foreach(KeyValuePair<string, object> kv in boxConfig) {
			JsonTree boxProp = kv.Value as JsonTree;
			// Names are collected in config enumeration order, so box i below uses the name at
			// index i-1.
			boxNameList.Add(Localization.Get(boxProp.GetString("name")));
		}

		// 遍历每一种研究报告宝箱 更新进度
		// 0号宝箱指消失的箱子 所以需要从1号开始循环
		for (int i=1; i<4; i++) {

			int boxIndex = i;
			string boxWidgetName = "reward_" + i;

			GameObject boxObj = gameObject.FindSubObjectRecursive(boxWidgetName);
			UILabel boxName = boxObj.GetWidget<UILabel>("BoxName");
			boxName.text = boxNameList[i-1];

			// Each box's required count comes from this finding's hand_book entry. The progress
			// turns yellow once the collected count reaches it; for example, 4 collected against a
			// need of 3 shows yellow.
			int needCount = ConfigManager.GetConfig("hand_book", curFindingID).GetInt("box_" + i + "_need_kinds");
			string color = XColorTable.NameToBBCode("white");
			if (collectList.Count >= needCount) {
				color = XColorTable.NameToBBCode("yellow");
			}
			boxObj.GetWidget<UILabel>("Process").text = string.Format(Localization.Get("s_hand_book_collect_process"), collectList.Count, needCount, color);
		}
	}

	protected override void OnClose(XEvent e)
	{
		base.OnClose(e);

		// On close, BoxRewardUI is told to resume its animation.
		UIMgr.instance.OnEvent("BoxRewardUI", "NotifyResumeAnimation", null);
	}
}
