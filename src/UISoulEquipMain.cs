/*
 * Shows a hero's soul equip slots as a list, keeps one activated slot selected, and opens a detail
 * sub-window for that slot. OnShow reads the hero from the event and clears the selection when the
 * hero "id" changes. It then fills the list and opens the detail view. Guide and property
 * listeners refresh only the list and the highlight. The sub-window name lives in the static
 * m_subUIName, which ShowSEquipSubUI sets after every show, so UpdateSEquipInfo reopens whichever
 * view was last used.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class UISoulEquipMain : XUI
{
	JsonTree m_hero;
	/// <summary>
	/// Selection is matched by reference against the entries GetSoulEquipList returns, so a
	/// highlight appears only when that list hands back the same JsonTree objects.
	/// </summary>
	JsonTree m_curSoulEquip;

	SoulEquipController m_soulEquipCtrl;
	ItemController m_itemCtrl;
	PropController m_propCtrl;

	UISoulEquipMain()
	{
		mutexGroup = "Hero";
	}

	protected override void OnStart()
	{
		base.OnStart();
	}

	protected override void OnShow(XEvent xe)
	{
		base.OnShow(xe);

		try
		{
			GameObject main_actor = GlobalManager.main_actor;

			m_soulEquipCtrl = main_actor.GetSoulEquipController();
			m_propCtrl = main_actor.GetPropController();
			m_itemCtrl = main_actor.GetItemController();

			JsonTree hero = xe.ps;

			// Showing the same hero again keeps the current selection. A different hero clears it,
			// so UpdateSoulEquipList picks that hero's first activated slot.
			if (m_hero != null)
			{
				if (m_hero.GetString("id") != hero.GetString("id"))
				{
					m_hero = hero;
					m_curSoulEquip = null;
				}
			}
			else
			{
				m_hero = hero;
				m_curSoulEquip = null;
			}

			// Each show starts from the compound view, so an enchant view left open on an earlier
			// visit is not restored.
			m_subUIName = "SoulEquipCompoundUI";
			UpdateUI();

			GuideController guid = GlobalManager.main_actor.GetComponent<GuideController>();
			// These callbacks redraw the list and the highlight but do not reopen the sub-window.
			guid.SetEventListener("actor.hero", this, delegate(XEvent e)
			{
				UpdateSoulEquipList();
				UpdateSEquipSelectState();
			});

			m_propCtrl.SetPropertyChangeEventListener("hero", this, delegate(XEvent e)
			{
				UpdateSoulEquipList();
				UpdateSEquipSelectState();
			});
		}
		catch (Exception e)
		{
			GlobalManager.LogException(e);
		}
	}

	protected override void OnClose(XEvent e)
	{
		base.OnClose(e);

		// Either sub-window may be open, so both are closed.
		UIMgr.instance.CloseUI("SoulEquipCompoundUI");
		UIMgr.instance.CloseUI("SoulEquipEnchantUI");
	}

	void UpdateUI()
	{
		UpdateSoulEquipList();
		UpdateSEquipInfo();
	}

	void UpdateSoulEquipList()
	{
		GuideController guid = GlobalManager.main_actor.GetComponent<GuideController>();
		string hero_uid = m_hero.GetString("uid");
		XList xList = xWidget<XList>("SoulEquipList");

		List<JsonTree> sEquipList = SoulEquipController.GetSoulEquipList(m_hero);

		xList.Resize(sEquipList.Count);

		// With slots 0 and 1 activated and slots 2 and 3 not, this ends at 1. Slot 2 then shows
		// grayed with its activation level, and slot 3 shows locked. If slot 0 is not activated,
		// it is locked and slot 1 gets the level text.
		int maxActivateIdx = 0;

		for (int i = 0; i < sEquipList.Count; i++)
		{
			XViewBox xViewBox = xList[i].GetComponent<XViewBox>();
			xViewBox.showTip = false;

			JsonTree sEquip = sEquipList[i];

			xViewBox.SetStarLevel(sEquip.GetInt("star_level"));

			if (m_soulEquipCtrl.IsActivate(sEquip))
			{
				xViewBox.SetSoulEquip(sEquip, true, -1);

				if (m_curSoulEquip == null)
				{
					m_curSoulEquip = sEquip;
				}

				maxActivateIdx = i; //;找到当前位置编号最大的激活魂器

				// The closure captures this iteration's sEquip, so each box selects its own slot.
				xViewBox.SetListener(null, delegate(JsonTree o)
				{
					m_curSoulEquip = sEquip;
					UpdateSEquipInfo();
				});

				xViewBox.SetGuidePoint(guid.IsHeroSoulEquipNeedHandle(hero_uid, sEquip.GetString("id")));
			}
			else
			{
				xViewBox.SetSoulEquip(sEquip, false, -1);

				if (i == maxActivateIdx + 1)
				{
					xViewBox.SetEnable(false);
					xViewBox.SetGray(true);
					xViewBox.SetMidText(string.Format(Localization.Get("s_n_level_activate"), sEquip.GetString("activate_level")));
				}
				else
				{
					xViewBox.SetEnable(false);

					xViewBox.icon.SetActive(false);
					xViewBox.SetLock(true);
				}
			}
		}
	}

	void UpdateSEquipSelectState()
	{
		XList xList = xWidget<XList>("SoulEquipList");
		List<JsonTree> sEquipList = SoulEquipController.GetSoulEquipList(m_hero);

		for (int i = 0; i < sEquipList.Count; i++)
		{
			XViewBox xViewBox = xList[i].GetComponent<XViewBox>();
			JsonTree sEquip = sEquipList[i];

			if (m_curSoulEquip == sEquip)
			{
				xViewBox.SetSelected(true);

				// Scrolls the list so the selected box is in view.
				NGUIEx.SetGameObjectOnView(gameObject.GetComponentInChildren<UIScrollView>(), xViewBox.gameObject, false);
			}
			else
			{
				xViewBox.SetSelected(false);
			}
		}
	}

	void UpdateSEquipInfo()
	{
		UpdateSEquipSelectState();

		// The enchant view is kept only for a slot at max star level; any other slot falls back to
		// the compound view.
		if (m_subUIName == "SoulEquipEnchantUI" && !SoulEquipController.IsSoulEquipMaxStarLevel(m_curSoulEquip))
		{
			ShowSEquipSubUI("SoulEquipCompoundUI", m_hero, m_curSoulEquip);
		}
		else
		{
			ShowSEquipSubUI(m_subUIName, m_hero, m_curSoulEquip);
		}
	}

	/// <summary>
	/// Static, so the last shown sub-window name is shared by every instance and by static callers
	/// of ShowSEquipSubUI.
	/// </summary>
	static string m_subUIName;

	public static void ShowSEquipSubUI(string subUIName, JsonTree hero, JsonTree soulEquip)
	{
		UIMgr.instance.ShowUI(subUIName, JsonTree.Create("hero", hero, "soulEquip", soulEquip));

		m_subUIName = subUIName;
	}

	void NotifyUpdateUI()
	{
		UpdateUI();
	}
}
