/*
 * Shows one equipment item's name, owned count, level requirement and properties, with a single
 * action button chosen from the item, the hero and the owned count. With a hero and an owned item
 * lacking "slot_id", it offers equipping into m_slot_id through SoulEquipController. When none is
 * owned, the button opens "EquipCompoundUI" to compound the item or find where it drops. OnRestore
 * reshows the screen and reopens that compound screen, and OnClose closes it.
 */
using System;

public class UIEquipInfo : XUI
{
	private JsonTree m_item;
	private JsonTree m_soulEquip;
	private JsonTree m_hero;
	private int      m_slot_id;

	private ItemController m_itemCtrl;
	private SoulEquipController m_soulEquipCtrl;
	/// <summary>
	/// Set by NotifyItemCompound and cleared on each show; it controls the equip button's
	/// "HightLight" child.
	/// </summary>
	private bool 		m_notifyItemCompoundFlag;

	private UIEquipInfo ()
	{
		modal = XUI.MODAL_TYPE.MODAL_WITH_DARK;
		isNeedGoBack = true;
		isSupportRestore = true;
		AddSwitchUI("FuncBtn", "EquipOnBtn");
		AddSwitchUI("FuncBtn", "OpenCompoundUI");
		AddSwitchUI("FuncBtn", "DetailBtn");
		AddSwitchUI("FuncBtn", "OkBtn");
	}

	protected override void OnStart() 
	{ 
		base.OnStart(); 
	}

	protected override void OnRestore(XEvent e) 
	{
		base.OnRestore (e);

		OnShow (e);

		// After a restore, the compound screen is reopened on top for the same hero and item.
		UIMgr.instance.ShowUI("EquipCompoundUI", JsonTree.Create("hero", m_hero, "item", m_item));
	} 

	protected override void OnShow(XEvent e)
	{
		base.OnShow(e);

		m_itemCtrl = GlobalManager.main_actor.GetItemController();
		m_soulEquipCtrl = GlobalManager.main_actor.GetSoulEquipController();

		m_item = e.ps.GetSubJsonTree("equip");
		m_soulEquip = e.ps.GetSubJsonTree("soulEquip");
		m_hero = e.ps.GetSubJsonTree("hero");
		m_slot_id = e.ps.GetInt ("slot_id");
		m_notifyItemCompoundFlag = false;

		UpdateUI();
	}

	private void UpdateUI()
	{
		// Button choice: with no hero, DetailBtn; with an item that has a slot_id, OkBtn, which
		// just closes. Otherwise owned items get the equip button, and unowned ones get the
		// compound button, labelled "s_compound" when need_item lists materials and
		// "s_item_source" when it doesn't.
		if (m_hero != null)
		{
			string slot_id = m_item.GetString("slot_id");
			if (string.IsNullOrEmpty(slot_id))
			{
				if (m_itemCtrl.GetItemCount(m_item.GetString("id")) > 0)
				{
					ShowEquipBtn();
				}
				else
				{
					SwitchUI("FuncBtn", "OpenCompoundUI");
					var requireItems = m_item.GetStringList("need_item");
					if (requireItems.Count > 0)
					{
						xLabel("OpenCompoundUI").SetTextKey("s_compound");
					}
					else
					{
						xLabel("OpenCompoundUI").SetTextKey("s_item_source");
					}
					xButton("OpenCompoundUI").SetListener(() =>
					{
						UIMgr.instance.ShowUI("EquipCompoundUI", JsonTree.Create("hero", m_hero, "item", m_item));
					});
				}
			}
			else
			{
				SwitchUI("FuncBtn", "OkBtn");
				xButton("OkBtn").SetListener(() =>
				{
					CloseUI();
				});
			}
		}
		else
		{
			SwitchUI("FuncBtn","DetailBtn");
			xButton("DetailBtn").SetListener(()=>{
			});
		}

		xLabel("EquipName").SetTextKey(m_item.GetString("name"));
		xLabel("ItemCount").text = string.Format(Localization.Get("s_has_item_count"), m_itemCtrl.GetItemCount(m_item.GetString("id")));
		int limit_level = m_item.GetInt("limit_level");
		xLabel("LimitLevel").text = string.Format(Localization.Get("s_on_equip_limit_level"), limit_level.ToString());
		// heroLevel is read only when a hero is present; with no hero the requirement shows green.
		if (m_hero != null && heroLevel < limit_level)
		{
			xLabel("LimitLevel").color = UnityEngine.Color.red;
		}
		else
		{
			xLabel("LimitLevel").color = UnityEngine.Color.green;
		}
		xWidget<XViewBox>("Header").SetItem(m_item);

		UpdateEquipDetail();
	}

	private void UpdateEquipDetail()
	{
		try
		{
			UnityEngine.GameObject descObj = gameObject.FindSubObjectRecursive("Desc");
			XLayout baseProperty = xWidget<XLayout>("BaseProperty");
			baseProperty.Clear();
			baseProperty.auto_adjust_size = false;
			baseProperty.SetCSSTag("equip");

			string desc = m_item.GetString("desc");
			JsonTree n_cp = m_item.GetSubJsonTree("n_cp");
			// Items with "n_cp" list each property and value as a row and show desc in the
			// separate Desc label. Others hide that label and put the localized desc into the
			// layout instead.
			if (n_cp != null)
			{
				foreach (var kvp in n_cp)
				{
					XLayout item = baseProperty.AddHorizontal();
					item.AddHorizontal().SetCSSTag("equip/prop_name").AddTextKey(kvp.Key);
					item.AddHorizontal().SetCSSTag("equip/prop_value").AddText(kvp.Value.ToString());
				}

				descObj.SetActive(true);
				descObj.GetComponent<UILabel>().SetTextKey(desc);
			}
			else
			{
				descObj.SetActive(false);
				baseProperty.AddHorizontal().SetCSSTag("equip/item_desc").AddText(Localization.Get(desc));
			}
			
			baseProperty.Layout();
		}
		catch (Exception ex)
		{
			GlobalManager.LogException(ex);
		}
	}

	private void ShowEquipBtn()
	{
		SwitchUI("FuncBtn", "EquipOnBtn");
		UIButton equipBtn = xButton("EquipOnBtn");
		equipBtn.gameObject.FindSubObject("HightLight").SetActive(m_notifyItemCompoundFlag);

		equipBtn.SetListener(() =>
		{
			// On completion, closes this screen and tells "SoulEquipCompoundUI" which slot
			// received which item.
			m_soulEquipCtrl.OnEquip(m_hero, m_soulEquip.GetString("id"), m_item.GetString("id"), m_slot_id, e => 
				{
					CloseUI();
					UIMgr.instance.OnEvent("SoulEquipCompoundUI", "NotifyOnEquip", JsonTree.Create("slot_id", m_slot_id, "item", m_item));
				}
			);
		});			
	}

	/// <summary>
	/// Rebuilds with the highlight flag set, so the equip button is highlighted if it is the one
	/// shown.
	/// </summary>
	private void NotifyItemCompound()
	{
		m_notifyItemCompoundFlag = true;
		UpdateUI();
	}

	protected override void OnClose(XEvent e)
	{
		base.OnClose(e);

		UIMgr.instance.CloseUI ("EquipCompoundUI");
	}

	protected override void OnClickScreen()
	{
		CloseUI ();
	}

	/// <summary>
	/// Requires m_hero; the caller in UpdateUI checks it first.
	/// </summary>
	int heroLevel
	{
		get{
			return m_hero.GetInt("level");
		}
	}
}
