/*
 * Browses the handbook of collectible finding items. A top tab picks a type. The second tab row is
 * rebuilt from the hand_book config entries of that type. The chosen entry's items are shown nine
 * per page, with lock state, a collection progress bar and three reward boxes. OnStart wires the
 * type tab; OnShow resets to type "1" and its first sub-entry. Every rebuild runs
 * InitSubtypeButtons and then UpdateHandbook. Guide dots are refreshed on show and on the guide
 * controller's actor.handbook event. The page buttons and tab listeners share m_currentType,
 * m_currentSubType, m_pageNo and m_maxPageNo.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIHandbook : XUI
{
	/// <summary>
	/// Items per page; it sets both the page count and the cell count of the list.
	/// </summary>
	private const int HAND_PAGE_SIZE = 9;
	private UIToggleEx m_typeTab;
	private UIToggleEx m_subTypeTab;
	string m_currentType = string.Empty;
	string m_currentSubType = string.Empty;
	int m_pageNo;
	int m_maxPageNo;

	GuideController m_guideCtrl;
	
	UIHandbook()
	{
		modal = MODAL_TYPE.MODAL_WITH_DARK;
	}

	protected override void OnStart()
	{
		base.OnStart();
		// Errors while wiring the tabs are logged through GlobalManager and not rethrown.
		try
		{
			m_typeTab = this.xWidget<UIToggleEx>("type_category");
			m_subTypeTab = this.xWidget<UIToggleEx>("sub_type_category");
			m_typeTab.SetListener(() =>
			{
				m_currentType = m_typeTab.currentTab.name;
				// Clearing the sub type makes InitSubtypeButtons select the first sub tab of the
				// new type.
				m_currentSubType = string.Empty;
				InitSubtypeButtons();
			});
		}
		catch (Exception e)
		{
			GlobalManager.LogException(e);
		}
	}
	
	protected override void OnShow(XEvent e)
	{
		base.OnShow(e);
		m_guideCtrl = GlobalManager.main_actor.GetGuideController();

		m_currentType = "1";
		m_currentSubType = string.Empty;
		m_typeTab.SetTab(m_currentType, false);

		UpdateUI();
		// Registered on every show with this UI as the owner; each event recomputes all guide
		// dots.
		m_guideCtrl.SetEventListener("actor.handbook", this, delegate(XEvent xe)
				                      {
					                      UpdateGuidePointState();
				                      });
		UpdateGuidePointState();
	}

	void UpdateUI()
	{
		InitSubtypeButtons();
	}

	void UpdateGuidePointState()
	{
		var subs = m_typeTab.gameObject.GetSubObjects();
		foreach (var sub in subs)
		{
			// Inactive tabs are skipped. Active tabs use keys of the form "actor.handbook.box."
			// plus the tab name, so tab "1" checks "actor.handbook.box.1".
			if (!sub.activeSelf)
			{
				continue;
			}
			
			var subName = sub.name;
			sub.SetGuidePoint(m_guideCtrl.IsNeedHandle("actor.handbook.box." + subName));
			if (m_currentType == subName)
			{
				UpdateSubTypeGuidePointState(subName);
			}
		}
	}

	void UpdateSubTypeGuidePointState(string type)
	{
		var tree = GetHandbooksByType(type);
		foreach (var handBook in tree)
		{
			var handBookId = handBook.GetString("id");
			var go = m_subTypeTab.gameObject.FindSubObject(handBookId);
			if (go != null && go.activeSelf)
			{
				// Sub-tab keys add the type and the handbook id, for example
				// "actor.handbook.box.1." followed by that id. Entries with no active tab are
				// skipped.
				go.SetGuidePoint(m_guideCtrl.IsNeedHandle("actor.handbook.box." + type + "." + handBookId));
			}
		}
	}

	public static List<JsonTree> GetHandbooksByType(string type)
	{
		List<JsonTree> res = new List<JsonTree>();
		
		//筛选出与当前图鉴一级目录相同的二级项
		JsonTree handbookTab = ConfigManager.GetConfig("hand_book");
		// The result follows the config tree's enumeration order, and InitSubtypeButtons maps
		// entries onto child tabs by that index.
		foreach (var kvp in handbookTab)
		{
			JsonTree value = kvp.Value as JsonTree;
			string valueType = value.GetString("type");
			if (valueType == type)
			{
				res.Add(value);
			}
		}

		return res;
	}

	void InitSubtypeButtons()
	{
		List<JsonTree> pageTree = GetHandbooksByType(m_currentType);

		//初始化二级菜单按钮状态
		for (int i = 0; i < m_subTypeTab.transform.childCount; i++)
		{
			GameObject childGO = m_subTypeTab.transform.GetChild(i).gameObject;
			// Child tabs beyond the entry count are hidden. When there are more entries than child
			// tabs, the extra entries get no tab.
			if (i >= pageTree.Count)
			{
				childGO.SetActive(false);
			}
			else
			{
				JsonTree handbook = pageTree[i];
				childGO.SetActive(true);
				
				childGO.GetComponentInChildren<UILabel>().SetTextKey(handbook.GetString("sub_type_name"));
				// The tab is renamed to the handbook id, so currentTab.name yields that id and
				// FindSubObject(handBookId) can find the tab.
				childGO.name = handbook.GetString("id");
			}	
		}

		// The listener is attached again on every rebuild, and it reads the selected tab's name as
		// the new sub type.
		m_subTypeTab.SetListener(() =>
		                         {
			                         m_currentSubType = m_subTypeTab.currentTab.name;
			                         UpdateHandbook();
		                         });

		if (string.IsNullOrEmpty(m_currentSubType))
		{
			// Takes child 0, which holds the first entry whenever the type has at least one entry.
			m_currentSubType = m_subTypeTab.transform.GetChild(0).name;
			m_subTypeTab.SetTab(m_currentSubType, false);
		}
		
		UpdateHandbook();
		UpdateSubTypeGuidePointState(m_currentType);
	}

	void UpdateHandbook(int page_no = 0)
	{
		string hand_book_id = m_currentSubType;
		var finding_list = this.xWidget<XList>("finding_list");
		List<JsonTree> findingItems = ItemController.GetAllFindingItems(hand_book_id);
		// maxPage is zero-based. For example, 9 items give 8/9 = 0 (one page), 10 items give 9/9 =
		// 1 (two pages), and 0 items give 0.
		int maxPage = Math.Max(0, findingItems.Count - 1) / HAND_PAGE_SIZE;
		if (page_no > maxPage)
		{
			page_no = maxPage;
		}

		m_maxPageNo = maxPage;
		m_pageNo = page_no;
		
		int startItemIndex = page_no * HAND_PAGE_SIZE;
		// The end index is clamped to the item count. With 10 items on page 1, the range is 9 to
		// 10, which is a single cell.
		int endItemIndex = Math.Min(startItemIndex + HAND_PAGE_SIZE, findingItems.Count);
		finding_list.Resize(endItemIndex - startItemIndex);
		// Shown one-based, so page_no 1 of maxPage 1 reads "(2/2)".
		xLabel("pages").text = "(" + (page_no + 1) + "/" + (maxPage + 1) + ")";
		xButton("prev_page").SetListener(delegate()
		                                 {
			                                 // Page moves are bounded by the fields set just
			                                 // above, so the buttons cannot step below 0 or past
			                                 // m_maxPageNo.
			                                 if (m_pageNo > 0)
			                                 {
				                                 m_pageNo -= 1;
				                                 UpdateHandbook(m_pageNo);
			                                 }
		                                 });
		xButton("next_page").SetListener(delegate()
		                                 {
			                                 if (m_pageNo < m_maxPageNo)
			                                 {
				                                 m_pageNo += 1;
				                                 UpdateHandbook(m_pageNo);
			                                 }
		                                 });
		
		int playerLevel = GlobalManager.main_actor.GetPropController().GetInt("level");
		ItemController itemCtrl = GlobalManager.main_actor.GetItemController();
		for (int i = startItemIndex; i < endItemIndex; i++)
		{
			UIWidget go = finding_list[i - startItemIndex];
			JsonTree tree = findingItems[i];
			XViewBox xviewbox = go.GetWidget<XViewBox>("vb");
			UILabel name_ui = go.GetWidget<UILabel>("name");
			xviewbox.Clear();
			int count = itemCtrl.GetItemCount(tree.GetString("id"));
			// An item is unlocked if the player owns any of it or has reached its limit_level. The
			// owned count is also used as its star level.
			if (count > 0 || tree.GetInt("limit_level") <= playerLevel)
			{
				xviewbox.SetLock(false);
				xviewbox.SetItem(tree);
				xviewbox.SetStarLevel(count);
				name_ui.SetTextKey(tree.GetString("name"));
			}
			else
			{
				xviewbox.SetLock(true);
				// A locked item shows only its required level, formatted into the localized text.
				name_ui.text = string.Format(Localization.Get("s_finding_level_start"), tree.GetInt("limit_level"));
			}
		}

		List<JsonTree> findingItemList = itemCtrl.GetFindingList(hand_book_id);
		int itemCount = findingItemList.Count;
		var finding_progress = this.xWidget<UISlider>("finding_progress");
		finding_progress.GetComponentInChildren<UILabel>().text = itemCount.ToString() + "/" + findingItems.Count.ToString();
		// The bar shows found kinds out of all items; for example 4 of 16 gives 0.25.
		finding_progress.value = (float)itemCount / findingItems.Count;
		
		for (int i = 1; i < 4; i++)
		{
			// Each delegate captures its own _k. The for-loop variable i is one variable shared by
			// all iterations and would read 4 after the loop, so _k keeps each box's number 1, 2
			// or 3.
			int _k = i;
			string rewardName = "reward_" + i;
			var reward = this.xWidget<UIWidget>(rewardName);
			int neededItemCount = ConfigManager.GetConfig("hand_book", hand_book_id).GetInt("box_" + i + "_need_kinds");

			// Every box is drawn closed on each refresh.
			reward.GetComponentInChildren<XBox>().SetBoxOpen(false);
			// A box is highlighted once the collected kinds reach box_N_need_kinds; for example 5
			// collected against a need of 5 is highlighted.
			if (itemCount >= neededItemCount)
			{
				reward.GetComponentInChildren<XBox>().SetHighlight(true);
			}
			else
			{
				reward.GetComponentInChildren<XBox>().SetHighlight(false);
			}
			reward.GetComponentInChildren<UILabel>().text = itemCount.ToString() + "/" + neededItemCount.ToString();

			reward.GetComponentInChildren<UIButton>().SetListener(delegate()
			{
				// Passes the handbook id and the box number as a string to the exchange screen.
				UIHandbookExchange.Exchange(hand_book_id, _k.ToString());
			});
		}
	}
}
