/*
 * Shows the main-line areas as pages in a centered scroll view, where each page lists the dungeons
 * of one area with lock state and star progress. OnShow fetches the controllers and the scroll
 * view, then UpdateUI fills every page and registers a page-change callback. That callback
 * refreshes the title, the area star total and three reward boxes, and hides the arrow buttons at
 * the ends. The arrows wired in OnStart only move the centering. A box click either previews its
 * rewards or asks the controller to open it and then redraws the boxes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 界面-->主线
/// </summary>
public class UIMainline : XUI
{
	/// <summary>
	/// Source of the area and dungeon lists, activation checks, star counts and box state. It is
	/// fetched in OnShow before UpdateUI reads it.
	/// </summary>
	private MainlineController m_mainlineCtrl;
	private PropController m_psCtrl;

	/// <summary>
	/// Stays null until OnShow assigns it, which is why both arrow listeners check it before use.
	/// </summary>
	private UICenterXListOnScrollView m_centerXlist;

	/// <summary>
	/// Shown or hidden by the page-change callback so that there is no arrow past the first or last
	/// page.
	/// </summary>
	private GameObject preBtn;
	private GameObject nextBtn;

	private UIMainline()
	{
		isNeedGoBack = true;
		uiType = UI_TYPE.FULL_SCREEN;
		modal = MODAL_TYPE.MODAL_WITH_BLUR;
	}

	protected override void OnStart()
	{
		base.OnStart();
		preBtn = xSubObject("PreBtn");
		nextBtn = xSubObject("NextBtn");

		preBtn.GetComponent<UIButton>().SetListener(delegate()
		{
			if (m_centerXlist != null)
			{
				m_centerXlist.CenterPre();
			}
		});

		nextBtn.GetComponent<UIButton>().SetListener(delegate()
		{
			if (m_centerXlist != null)
			{
				m_centerXlist.CenterNext();
			}
		});
	}

	protected override void OnShow(XEvent e)
	{
		base.OnShow(e);

		// 显示标题
		UIMgr.instance.ShowUI("SystemBar");

		// Controllers are fetched on every show rather than cached once in OnStart.
		m_mainlineCtrl = GlobalManager.main_actor.GetMainlineController();
		m_psCtrl = GlobalManager.main_actor.GetPropController();

		// The guide controller is notified only after UpdateUI, so the pages are already filled
		// when it reacts.
		GuideController guideCtrl = GlobalManager.main_actor.GetGuideController();

		// 取面板
		m_centerXlist = this.xWidget<UICenterXListOnScrollView>("SubPanel");

		// 更新
		UpdateUI();

		// 通知引导系统
		guideCtrl.OnMainlineUIShow();
	}

	private void UpdateUI()
	{
		try
		{
			// 取列表
			XList xareas = this.xWidget<XList>("AreaList");

			// Index i is shared by this list, the XList items and the pageIndex passed to the
			// scroll callback, so all three must stay the same length and order.
			List<JsonTree> areaList = m_mainlineCtrl.GetAreaList();

			// 重设数量
			xareas.Resize(areaList.Count);

			// 为列表上面的每一项设置数据
			int activateIndex = 0;
			// activateIndex ends as the last index whose area is activated, or 0 if none is. For
			// example, with areas 0 to 4 and 0 to 2 activated, the view recenters on area 2.
			for (int i = 0; i < areaList.Count; ++i)
			{
				JsonTree area = areaList[i];
				UIWidget xarea = xareas[i];

				// 设置地域信息
				this.UpdateDungeons(area, xarea);

				if (m_mainlineCtrl.IsAreaActivate(area.GetString("id")))
				{
					activateIndex = i;
				}
			}

			// The listener is set before Recenter, so any callback fired by recentering already
			// finds it.
			m_centerXlist.SetListener(
				// j -> i 的移动回调
				delegate(GameObject child, int pageCount, int pageIndex)
				{
					// 当前看到的是第几个地区
					JsonTree area = areaList[pageIndex];

					// 更新Title标题
					this.UpdateTitle(area);

					this.UpdateAchievement(area);

					// 显示隐藏箭头
					if (pageIndex == pageCount - 1)
					{
						nextBtn.SetActive(false);
					}
					else
					{
						nextBtn.SetActive(true);
					}

					if (pageIndex == 0)
					{
						preBtn.SetActive(false);
					}
					else
					{
						preBtn.SetActive(true);
					}
				}
			);

			// 默认滚动到某个位置
			m_centerXlist.Recenter(activateIndex);
		}
		catch (Exception ex)
		{
			// An exception is only logged, so the list can be left partly filled.
			GlobalManager.LogException(ex);
		}
	}

	private void UpdateTitle(JsonTree area)
	{
		this.xLabel("Title").SetTextKey(area.GetString("name"));
	}

	/// <summary>
	/// findNext stays true until the first locked dungeon. For dungeons 1 to 3 open and 4 to 6
	/// locked, only dungeon 4 can show a level tip. The other locked cells stay gray and silent.
	/// </summary>
	private void UpdateDungeons(JsonTree area, UIWidget xarea)
	{
		List<JsonTree> dungeonList = m_mainlineCtrl.GetDungeonList(area);
		XList xdungeons = xarea.GetComponent<XList>();
		xdungeons.Resize(dungeonList.Count);
		bool findNext = true;

		for (int i = 0; i < dungeonList.Count; i++)
		{
			XDungeon cell = xdungeons[i].GetComponent<XDungeon>();

			JsonTree dungeon = dungeonList[i];
			cell.SetDungeon(dungeon);
			cell.gameObject.name = dungeon.GetString("id");

			// The ids are taken as locals inside the loop, so each click closure opens the
			// DungeonUI of its own dungeon.
			string areaID = area.GetString("id");
			string dungeonID = dungeon.GetString("id");

			// This two-argument check decides whether the cell is usable. The three-argument form
			// below only chooses whether to show the level tip.
			if (m_mainlineCtrl.IsDungeonActivate(areaID, dungeonID))
			{
				// 点击副本关卡
				cell.SetListener(null, delegate(JsonTree o)
					{
						UIMgr.instance.ShowUI("DungeonUI", JsonTree.Create(new object[]
						{
							"areaID", areaID,
							"dungeonID", dungeonID
						}));
					}
				);

				// 显示星数进度
				cell.SetProcess(m_mainlineCtrl.GetDungeonCurStarNum(area, dungeon), m_mainlineCtrl.GetDungeonStarCount(area, dungeon));

				// 隐藏限制信息
				GameObject tip = cell.gameObject.FindSubObject("Tip");
				tip.SetActive(false);
			}
			else
			{
				// 设置未激活状态
				cell.SetGray(true);
				cell.SetLock(true);
				cell.SetEnable(false);

				// 显示提示信息
				GameObject tip = cell.gameObject.FindSubObject("Tip");
				if (findNext)
				{
					// 是否因为玩家等级不够
					if (m_mainlineCtrl.IsDungeonActivate(areaID, dungeonID, true))
					{
						int need_level = dungeon.GetInt("activate_level");
						string text = string.Format(Localization.Get("s_n_level_activate"), need_level);
						tip.SetActive(true);
						tip.GetComponentInChildren<UILabel>().text = text;
					}
					else
					{
						// 隐藏提示
						tip.SetActive(false);
					}
				}
				else
				{
					// 与最后一个相同的关卡不显示等级限制提示
					tip.SetActive(false);
				}

				findNext = false;
			}
		}
	}

	/// <summary>
	/// Box0 to Box2 map to boxIndex 1 to 3, and each unlocks once the star ratio reaches
	/// boxIndex/3. With 30 stars in total, the thresholds are 10, 20 and 30 stars.
	/// </summary>
	private void UpdateAchievement(JsonTree area)
	{
		int curStar = m_mainlineCtrl.GetAreaCurStarNum(area);
		int starCount = m_mainlineCtrl.GetAreaStarCount(area);
		// With 12 of 30 stars the ratio is 0.4. That passes the box 1 threshold of 0.333 but not
		// the box 2 threshold of 0.667.
		float awardsProcess = (float)curStar / starCount;

		// 更新星数
		xLabel("AdventureExp").text = curStar.ToString() + '/' + starCount.ToString();

		// 更新进度条
		this.xWidget<XSmoothSlideBar>("StarProcessBar").SetTargetValue(awardsProcess);

		// 更新宝箱
		GameObject awardsList = gameObject.FindSubObjectRecursive("BoxList");
		const int max = 3;

		for (int i = 0; i < max; ++i)
		{
			XBox xbox = awardsList.FindSubObject("Box" + i).GetComponent<XBox>();
			// boxIndex is declared inside the loop, so each listener keeps its own 1-based value.
			int boxIndex = i + 1;
			if (m_mainlineCtrl.IsAreaBoxOpened(area, boxIndex))
			{
				// 宝箱已开启
				xbox.SetBoxOpen(true);

				xbox.GetComponent<UIButton>().SetListener(delegate()
					{
						// need_star 0 is the value the rewards popup treats as "already opened".
						UIMainlineAreaBoxRewards.Show(area.GetString("id"), boxIndex, 0);
					}
				);
			}
			else
			{
				// 宝箱能否开启
				xbox.SetBoxOpen(false);
				if (awardsProcess >= (float)boxIndex / max)
				{
					xbox.SetHighlight(true);

					xbox.GetComponent<UIButton>().SetListener(delegate()
						{
							// After the rewards arrive, UpdateAchievement runs again so this box
							// redraws as opened with its new listener.
							void _OnRewards(JsonTree rewards)
							{
								UIMgr.instance.ShowUI("AreaStarBoxRewardUI", rewards);
								this.UpdateAchievement(area);
							}

							m_mainlineCtrl.OpenAreaStarBox(area, boxIndex, _OnRewards);
						}
					);
				}
				else
				{
					xbox.GetComponent<UIButton>().SetListener(delegate()
						{
							// The cast truncates. With 20 stars in total, box 1 and 5 stars
							// earned: 20 × 0.333 − 5 = 1.67, so 1 is shown.
							int lackStarNum = (int)(starCount * ((float)boxIndex / max) - curStar);
							UIMainlineAreaBoxRewards.Show(area.GetString("id"), boxIndex, lackStarNum);
						}
					);
				}
			}
		}
	}
}
