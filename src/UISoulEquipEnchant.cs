/*
 * Lets the player choose enchant materials for one soul equip, preview the energy they add on a
 * progress bar, and send them with the Enchant button. m_enchantItems (count per item id),
 * m_energy (their total energy) and m_canEnchantEnergy (the cap) make up the pending selection,
 * and UpdateUI resets it on each show. AddEnchantItem and ReduceEnchantItem keep the counts, the
 * energy total and the progress bar in step, then refresh that material's cell through
 * UpdateCurEnchantState. After an enchant reply, SoulEquipMainUI is told to refresh, and either a
 * level-up screen or a success message appears.
 */
using UnityEngine;

using System;
using System.Collections.Generic;


public class UISoulEquipEnchant : XUI
{
	private JsonTree						m_hero = null;

	private JsonTree						m_curSoulEquip = null;
    /// <summary>
    /// Pending selection, mapping item id to the number of copies chosen. The Enchant button sends
    /// it as it stands.
    /// </summary>
    private JsonTree                        m_enchantItems = null;      // 强化材料堆积
    /// <summary>
    /// Sum of the energy of every selected copy; it rises and falls with each add and reduce.
    /// </summary>
    private int                             m_energy = 0;               // 强化材料能量
    /// <summary>
    /// Adding stops once m_energy reaches this value. The check runs before the add, so the last
    /// item can overshoot: cap 100, energy 90, item worth 30 gives 120.
    /// </summary>
    private int                             m_canEnchantEnergy = 0;     // 最多能增加多少能量
    /// <summary>
    /// Config one level past the highest reachable level, used for the "next enchant" tip; null
    /// when no such level exists.
    /// </summary>
    private JsonTree                        m_maxEnchantCfg = null;     // 最大能强化的等级
    
    private SoulEquipController             m_soulEquipCtrl = null;
    private ItemController                  m_itemCtrl = null;
    /// <summary>
    /// Cached in OnShow; UpdateHeader shows or hides it, and the add and reduce steps move its
    /// progress bar.
    /// </summary>
    private GameObject                      m_enchantProcess = null;
    
	private UISoulEquipEnchant()
	{
		mutexGroup = "SoulEquip";
	}

	/// <summary>
	/// Listeners are bound once, but they read the fields when clicked, so they act on whatever
	/// hero and soul equip the latest OnShow set.
	/// </summary>
	protected override void OnStart()
	{
		base.OnStart();

		NGUIEx.SetListener(this.xButton("Enchant"), delegate()
        {
            // Enchant level, combat power and energy are captured before the request so the
            // level-up screen can show the change.
            int lastEnchantLevel = m_soulEquipCtrl.GetEnchantLevel(m_curSoulEquip);
            int lastCombatPower = HeroController.GetCombatPower(m_hero);  // oldCombatPower
            int lastEnchantEnergy = m_curSoulEquip.GetInt("enchant_energy");
            m_soulEquipCtrl.Enchant(m_hero, m_curSoulEquip, m_enchantItems, delegate()
            {
                UIMgr.instance.OnEvent("SoulEquipMainUI", "UpdateUI");
                int curEnchantLevel = m_soulEquipCtrl.GetEnchantLevel(m_curSoulEquip);
                // The level-up screen opens only when the enchant level actually rose; otherwise a
                // plain success message appears.
                if (lastEnchantLevel < curEnchantLevel)
                {
                    int curCombatPower = HeroController.GetCombatPower(m_hero);
                    UIMgr.instance.ShowUI("EnchantLevelUpUI", JsonTree.Create(new object[] { "curCombatPower", curCombatPower, 
                        "lastCombatPower", lastCombatPower, "lastEnchantEnergy", lastEnchantEnergy, "lastEnchantLevel", lastEnchantLevel, "soulEquip", m_curSoulEquip }));
                }
                else
                {
                    UIMgr.instance.ShowMessage("s_enchant_success");
                }
            });
        });

        NGUIEx.SetListener(this.xButton("BackToCompound"), delegate()
        {
            // Returns to the compound panel for the same hero and soul equip.
            UISoulEquipMain.ShowSEquipSubUI("SoulEquipCompoundUI", m_hero, m_curSoulEquip);
        });
	}

	protected override void OnShow(XEvent xe)
	{
		base.OnShow(xe);

        try
        {
			JsonTree config = ConfigManager.GetConfig("enchant_grow");
			m_soulEquipCtrl = GlobalManager.main_actor.GetComponent<SoulEquipController>();
            m_itemCtrl = GlobalManager.main_actor.GetItemController();

			m_hero = xe.ps.GetSubJsonTree("hero");
			m_curSoulEquip = xe.ps.GetSubJsonTree("soulEquip");

            m_enchantProcess = GameObjectEx.FindSubObjectRecursive(gameObject, "EnchantProcess");

			this.UpdateUI();
		}
		catch (Exception e)
		{
			GlobalManager.LogException(e);
		}
	}

    /// <summary>
    /// Resets the pending selection before UpdateEnchantItems reads it, and sets up the progress
    /// bar in UpdateHeader before any material is added.
    /// </summary>
    private void UpdateUI()
    {
        m_enchantItems = new JsonTree();
        m_energy = 0;
        m_canEnchantEnergy = m_soulEquipCtrl.GetCanEnchantEnergy(m_hero, m_curSoulEquip);

		int maxEnchantLevel = m_soulEquipCtrl.GetMaxEnchantLevel(m_hero, m_curSoulEquip);
		// Key is the max reachable level plus one: a max of 5 reads level 6's config.
		m_maxEnchantCfg = ConfigManager.GetConfig("enchant_grow", maxEnchantLevel + 1);

		this.UpdateHeader();
		this.UpdateSEquipProp();
        this.UpdateEnchantItems();
    }

    /// <summary>
    /// When enchanting is possible, it shows the progress bar at the soul equip's stored energy.
    /// The bar's level-change callback relabels current and next level as the preview crosses
    /// levels. Otherwise it shows either the activation level and name of the next enchant, or the
    /// max-level text.
    /// </summary>
    private void UpdateHeader()
    {
        GameObject xSEquipPanel = GameObjectEx.FindSubObjectRecursive(gameObject, "SEquipEnchantPanel");
        XViewBox headVb = NGUIEx.GetWidget<XViewBox>(xSEquipPanel, "SEquipHead");
		headVb.showTip = false;
        headVb.SetSoulEquip(m_curSoulEquip, false);

        NGUIEx.SetTextKey(NGUIEx.GetWidget<UILabel>(xSEquipPanel, "SEquipName"), m_curSoulEquip.GetString("name"));
        
        GameObject xEnchantTips = GameObjectEx.FindSubObjectRecursive(xSEquipPanel, "EnchantTips");
        
        int curEnchantLevel = m_soulEquipCtrl.GetEnchantLevel(m_curSoulEquip);
        if (m_soulEquipCtrl.IsCanEnchant(m_hero, m_curSoulEquip))
        {
            m_enchantProcess.SetActive(true);
            xEnchantTips.SetActive(false);
            
            // Stored energy is read only when the current level has a config entry; otherwise the
            // bar starts at 0.
            int curEnchantEnergy = 0;
            JsonTree cfg = ConfigManager.GetConfig("enchant_grow", curEnchantLevel);
            if (cfg != null)
            {
                curEnchantEnergy = m_curSoulEquip.GetInt("enchant_energy");
            }

            this.UpdateEnchantProcessInfo(curEnchantLevel);

            XGrowSlideBar xSlideBar = NGUIEx.GetWidget<XGrowSlideBar>(m_enchantProcess, "ProcessBar");
			xSlideBar.SetTargetValue(curEnchantEnergy, m_soulEquipCtrl.GetEnchantLevel(m_curSoulEquip), m_soulEquipCtrl.GetMaxEnchantLevel(m_hero, m_curSoulEquip), 
                                     SoulEquipController.s_enchantGrowList);
            xSlideBar.SetLevelChangeCallback(delegate(JsonTree ps)
                                             {
                                                 this.UpdateEnchantProcessInfo(ps.GetInt("level"));
                                             });
        }
        else
        {
            m_enchantProcess.SetActive(false);
            xEnchantTips.SetActive(true);

			JsonTree nextEnchantCfg = m_soulEquipCtrl.GetEnchantNextLevelCfg(m_curSoulEquip);
			if (nextEnchantCfg != null)
			{
				xEnchantTips.GetComponentInChildren<UILabel>().text = string.Format(Localization.Get("s_activate_next_enchant_tips"), 
                                                                                    nextEnchantCfg.GetInt("activate_level"),
                                                                                    Localization.Get(nextEnchantCfg.GetString("name")));
			}
			else
            {
                NGUIEx.SetTextKey(xEnchantTips.GetComponentInChildren<UILabel>(), "s_had_enchant_max_level");
            }
        }
    }

    /// <summary>
    /// Labels show the names for enchantLevel and enchantLevel+1, so level 3 shows entries "3" and
    /// "4". A level with no config clears its label.
    /// </summary>
    private void UpdateEnchantProcessInfo(int enchantLevel)
    {
        JsonTree curEnchantCfg = ConfigManager.GetConfig("enchant_grow", enchantLevel);
        if (curEnchantCfg != null)
        {
            NGUIEx.SetTextKey(NGUIEx.GetWidget<UILabel>(m_enchantProcess, "CurEnchant"), curEnchantCfg.GetString("name"));
        }
        else
        {
            NGUIEx.GetWidget<UILabel>(m_enchantProcess, "CurEnchant").text = string.Empty;
        }

        JsonTree nextEnchantCfg = ConfigManager.GetConfig("enchant_grow", enchantLevel + 1);
        if (nextEnchantCfg != null)
        {
            NGUIEx.SetTextKey(NGUIEx.GetWidget<UILabel>(m_enchantProcess, "NextEnchant"), nextEnchantCfg.GetString("name"));
        }
        else
        {
            NGUIEx.GetWidget<UILabel>(m_enchantProcess, "NextEnchant").text = string.Empty;
        }
    }

    /// <summary>
    /// Rows come only from the current star level's properties, so at star level 0 the list is
    /// empty. An enchant bonus above zero is appended in yellow.
    /// </summary>
    private void UpdateSEquipProp()
    {
        GameObject xSEquipPanel = GameObjectEx.FindSubObjectRecursive(gameObject, "SEquipEnchantPanel");
        XLayout xPropLayout = NGUIEx.GetWidget<XLayout>(xSEquipPanel, "PropLayout");

        xPropLayout.Clear();
        xPropLayout.auto_adjust_size = true; // pm: 暂时先使用自动调整大小算法
        xPropLayout.SetCSSTag("soul_equip");

        //------------加载属性列表-------------
        XLayout xRow;

        int starLevel = m_curSoulEquip.GetInt("star_level");
        List<string> starLevelIDs = m_curSoulEquip.GetStringList("star_level_ids");
        JsonTree enchantItemNcp = m_soulEquipCtrl.GetEnchantAddNcp(m_curSoulEquip, -1);               // 魂器强化加的属性
        JsonTree activateStarLevelNcp = new JsonTree();
        if (starLevel > 0)
        {
            JsonTree config = m_soulEquipCtrl.GetStarLevelCfg(m_curSoulEquip.GetString("id"), starLevel);
            activateStarLevelNcp.AddNumberic(config.GetSubJsonTree("n_cp"));
        }
        foreach (KeyValuePair<string, object> pair in activateStarLevelNcp)
        {
            string prop = pair.Key;
            xRow = xPropLayout.AddHorizontal();

            UILabel xLabel;
            xRow.AddHorizontal().SetCSSTag("soul_equip/prop_name").AddTextKey(prop, out xLabel);
            xLabel.color = XColorTable.NameToColor("white");

            float propValue = Convert.ToSingle(pair.Value);
            xRow.AddHorizontal().SetCSSTag("soul_equip/prop_value").AddText(LocalizationMgr.FormatPropValue(prop, propValue), out xLabel);
            xLabel.color = XColorTable.NameToColor("white");

            float enchantNcpValue = enchantItemNcp.GetFloat(prop);
            if (enchantNcpValue > 0)
            {
                xRow.AddHorizontal().SetCSSTag("soul_equip/prop_add_value").AddText(" +" + LocalizationMgr.FormatPropValue(prop, enchantNcpValue), out xLabel);
                xLabel.color = XColorTable.NameToColor("yellow");
            }
        }

        xPropLayout.Layout();
        NGUIEx.GetWidget<UIScrollView>(xSEquipPanel, "PropInfo").ResetPosition();
    }

    /// <summary>
    /// One cell per enchant_item config entry, in enumeration order; count is the cell index. Owned
    /// materials show "used/owned", and a click adds one copy. Unowned ones show gray "0/0", and a
    /// click explains which item is missing. Reduce buttons start hidden because the selection was
    /// just reset.
    /// </summary>
    private void UpdateEnchantItems()
    {
        GameObject xSEquipPanel = GameObjectEx.FindSubObjectRecursive(gameObject, "SEquipEnchantPanel");
        JsonTree enchantItemCfg = ConfigManager.GetConfig("enchant_item");

        XList xList = NGUIEx.GetWidget<XList>(xSEquipPanel, "EnchantItems");
        xList.Resize(enchantItemCfg.Count);

        int count = 0;
        foreach (KeyValuePair<string, object> pair in enchantItemCfg)
        {
            string itemID = pair.Key;
            JsonTree itemCfg = pair.Value as JsonTree;

            GameObject xEnchantItem = xList[count].gameObject;
            XViewBox xVb = xEnchantItem.GetComponentInChildren<XViewBox>();
			xVb.showTip = false;
            GameObject xReduceBtn = GameObjectEx.FindSubObjectRecursive(xEnchantItem, "ReduceBtn");
            
            int itemCount = m_itemCtrl.GetItemCount(itemID);
            int usedCount = m_enchantItems.GetInt(itemID);
            if (itemCount > 0)
            {
                xVb.SetItem(pair.Key, itemCount);
                xVb.SetBottomText(usedCount + "/" + itemCount.ToString());
                xVb.SetListener(null, delegate(JsonTree ps)
                {
                    AddEnchantItem(itemID, xEnchantItem);
                });
            }
            else
            {
                xVb.SetItem(itemID);
                xVb.SetBottomText("0/0");
                xVb.SetGray(true);
                xVb.SetListener(null, delegate(JsonTree ps)
                {
                    // Uses the entry's "id" field for the item lookup, while the cell itself is
                    // keyed by the config key.
                    JsonTree itemInfo = ConfigManager.GetConfig("item", itemCfg.GetString("id"));
                    UIMgr.instance.ShowMessage(string.Format(Localization.Get("s_no_enough_enchant_item"), Localization.Get(itemInfo.GetString("name"))));
                });
            }

            xReduceBtn.SetActive(false);
            ++count;
        }
    }

    /// <summary>
    /// Shows the reduce button while at least one copy is selected and binds it to this item and
    /// cell again each time. It also refreshes the "used/owned" text.
    /// </summary>
    private void UpdateCurEnchantState(string itemID, GameObject xEnchantItem)
    {
        bool isReduceBtnActive = true;
        GameObject xReduceBtn = GameObjectEx.FindSubObjectRecursive(xEnchantItem, "ReduceBtn");
        int itemCount = m_itemCtrl.GetItemCount(itemID);
        int usedCount = m_enchantItems.GetInt(itemID);
        if (usedCount == 0)
        {
            if (xReduceBtn.activeSelf)
            {
                xReduceBtn.SetActive(false);
            }
        }
        else
        {
            xReduceBtn.SetActive(true);
            GlobalManager.Assert(xReduceBtn.activeSelf == isReduceBtnActive);
            NGUIEx.SetListener(xReduceBtn.GetComponentInChildren<UIButton>(), delegate()
            {
                ReduceEnchantItem(itemID, xEnchantItem);
            });
        }
        xEnchantItem.GetComponentInChildren<XViewBox>().SetBottomText(usedCount + "/" + itemCount.ToString());
    }

    /// <summary>
    /// Refuses when the energy cap is reached, with the next-level tip if one exists or the
    /// max-level message. It also refuses when every owned copy is already selected. Otherwise it
    /// adds one copy, its energy, and an animated bar step.
    /// </summary>
    private void AddEnchantItem(string itemID, GameObject xEnchantItem)
    {
        JsonTree enchantItemCfg = ConfigManager.GetConfig("enchant_item", itemID);

        //                                         满则不添加
        if (m_energy >= m_canEnchantEnergy)
        {
            if (m_maxEnchantCfg != null)
            {
                UIMgr.instance.ShowMessage(string.Format(Localization.Get("s_activate_next_enchant_tips"), m_maxEnchantCfg.GetInt("activate_level"), 
                    Localization.Get(m_maxEnchantCfg.GetString("name"))));
            }
            else
            {
                UIMgr.instance.ShowMessage("s_error_sequip_enchant_max_level");
            }
            return;
        }

        int itemCount = m_itemCtrl.GetItemCount(itemID);
        int usedCount = m_enchantItems.GetInt(itemID);
        // Owning 3 copies with 3 already selected gives the use-up message.
        if (itemCount <= usedCount)
        {
            UIMgr.instance.ShowMessage("s_error_enchant_item_use_up");
            return;
        }        

        int itemEnergy = enchantItemCfg.GetInt("energy");
        m_enchantItems.AddInt(itemID, 1);
        m_energy += itemEnergy;

        NGUIEx.GetWidget<XGrowSlideBar>(m_enchantProcess, "ProcessBar").AddValue(itemEnergy, true);
        this.UpdateCurEnchantState(itemID, xEnchantItem);
    }

    /// <summary>
    /// Mirrors AddEnchantItem and does nothing when no copy of this item is selected, so the count
    /// and energy never go below their starting values.
    /// </summary>
    private void ReduceEnchantItem(string itemID, GameObject xEnchantItem)
    {
        JsonTree enchantItemCfg = ConfigManager.GetConfig("enchant_item", itemID);
        int itemEnergy = enchantItemCfg.GetInt("energy");
        if (m_enchantItems.GetInt(itemID) > 0)
        {
            m_enchantItems.AddInt(itemID, -1);
            m_energy -= itemEnergy;
            NGUIEx.GetWidget<XGrowSlideBar>(m_enchantProcess, "ProcessBar").ReduceValue(itemEnergy, true);
            this.UpdateCurEnchantState(itemID, xEnchantItem);
        }
    }
}
