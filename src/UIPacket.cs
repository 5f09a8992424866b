/*
 * A full-screen inventory that lists every configured item of the selected category, with owned
 * items first. The category toggle maps its tab name through sm_toggleDictionary to an ITEM_TYPE
 * and redraws. OnShow registers a redraw on changes to the items property, caches the item
 * controller and actor level, and selects the consumable tab. UpdateCurrentCategory gets owned,
 * compoundable and remaining items from GetItemsByType and binds them to list slots, marking the
 * ones the player lacks. Tapping an entry moves the selection highlight and opens the item detail
 * UI.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Compared against each item config's type field. GetItemsByType tests equality, so ANY lists only
/// entries whose type reads as 0.
/// </summary>
public enum ITEM_TYPE
{
    ANY = 0,
    CONSUMABLE = 1,
    MATERIAL = 2,
    EQUIP = 3,
    HERO_MEMORY = 5,
    FINDING = 6,
    FRAGMENT = 7,
}

public class UIPacket : XUI
{
    /// <summary>
    /// Stays ANY until a toggle tab maps to a category.
    /// </summary>
    private ITEM_TYPE m_type = ITEM_TYPE.ANY;
    private XViewBox m_selected;
    private UIToggleEx m_toggle;
    private ItemController m_itemCtrl;
    private int m_actorLevel;

    /// <summary>
    /// Maps tab object names to switch cases; FINDING and FRAGMENT have no tab here, so they cannot
    /// be selected.
    /// </summary>
    static Dictionary<string, int> sm_toggleDictionary = new Dictionary<string, int>(4) { { "consumable", 0 }, { "material", 1 }, { "equip", 2 }, { "hero_memory", 3 } };

    private UIPacket()
    {
        isNeedGoBack = true;
        uiType = UI_TYPE.FULL_SCREEN;
    }

    protected override void OnStart()
    {
        base.OnStart();
        try
        {
            m_toggle = this.xWidget<UIToggleEx>("Category");
            m_toggle.SetListener(delegate()
            {
                var name = m_toggle.currentTab.name;
                int switchVal;
                // An unknown or null tab name falls through without changing m_type or redrawing.
                if (name != null && sm_toggleDictionary.TryGetValue(name, out switchVal))
                {
                    switch (switchVal)
                    {
                        case 0:
                            m_type = ITEM_TYPE.CONSUMABLE;
                            UpdateCurrentCategory();
                            break;
                        case 1:
                            m_type = ITEM_TYPE.MATERIAL;
                            UpdateCurrentCategory();
                            break;

                        case 2:
                            m_type = ITEM_TYPE.EQUIP;
                            UpdateCurrentCategory();
                            break;
                        case 3:
                            m_type = ITEM_TYPE.HERO_MEMORY;
                            UpdateCurrentCategory();
                            break;

                        default:
                            break;
                    }
                }
            });
        }
        catch (System.Exception ex)
        {
            GlobalManager.LogException(ex);
        }
    }

    protected override void OnShow(XEvent e)
    {
        try
        {
            base.OnShow(e);
            // Any change to the items property redraws the current category, so counts stay
            // current while the screen is open.
            GlobalManager.main_actor.GetPropController().SetPropertyChangeEventListener("items", this, (xe) => { UpdateCurrentCategory(); });
            m_itemCtrl = GlobalManager.main_actor.GetItemController();
            m_actorLevel = GlobalManager.main_actor.GetMainActorController().level;
            UIMgr.instance.ShowUI("SystemBar", JsonTree.Create("bk_type", "default"));
            // Each show returns to the consumable category.
            m_toggle.SetTab("consumable");
        }
        catch (System.Exception ex)
        {
            GlobalManager.LogException(ex);
        }
    }

    /// <summary>
    /// Wraps UpdateCurrentCategory so that a failure is logged instead of thrown.
    /// </summary>
    private void UpdateUI()
    {
        try
        {
            UpdateCurrentCategory();
        }
        catch (System.Exception ex)
        {
            GlobalManager.LogException(ex);
        }
    }

    private void UpdateCurrentCategory()
    {
        UIScrollView scrollView = this.xWidget<UIScrollView>("Packet");
        scrollView.ResetPosition();
        var items = GetItemsByType(m_type);
        XList list = this.xWidget<XList>("list");
        // The list only grows. A shorter category keeps the extra slots and clears them below:
        // with 12 slots and 5 items, slots 5 to 11 are cleared.
        if (list.count < items.Count)
        {
            list.Resize(items.Count);
        }
        for (int i = 0; i < list.count; ++i)
        {
            XViewBox vb = list[i].GetComponentInChildren<XViewBox>();
            vb.showTip = false;
            if (i < items.Count)
            {
                JsonTree item = items[i];
                string id = item.GetString("id");
                JsonTree itemConfig = ConfigManager.GetConfig("item",id);
                int itemLimitLevel = itemConfig.GetInt("limit_level");
                vb.SetItem(item);
                int itemCount = m_itemCtrl.GetItemCount(id);
                // Owned items show their count. Missing ones are greyed: missing equipment gets
                // the plus mark if it can be compounded, or else a lock with its level if it is
                // above the actor's level. Missing materials only get the level lock.
                if (itemCount > 0)
                {
                    vb.SetGray(false);
                    vb.SetRbText(itemCount.ToString());
                }
                else
                {
                    vb.SetGray(true);
                    ITEM_TYPE type = item.GetEnum<ITEM_TYPE>("type");
                    if (type == ITEM_TYPE.EQUIP)                    
                    {
                        if (m_itemCtrl.IsCanCompound(id))
                        {
                            vb.SetRTPlus(true);
                        }
                        else if (m_actorLevel < itemLimitLevel)
                        {
                            vb.ShowIcon(false);
                            vb.SetLock(true);
                            vb.SetMidText(string.Format(Localization.Get("s_packet_s_n_level_activate"), itemLimitLevel));
                        }
                    }
                    else if (type == ITEM_TYPE.MATERIAL)
                    {
                        if (m_actorLevel < itemLimitLevel)
                        {
                            vb.ShowIcon(false);
                            vb.SetLock(true);
                            vb.SetMidText(string.Format(Localization.Get("s_packet_s_n_level_activate"), itemLimitLevel));
                        }
                    }
                }
                // itemCount and itemLimitLevel are locals of this iteration, so each closure keeps
                // its own slot's values. Tapping a missing item whose limit_level is above the
                // actor's level only shows a message.
                vb.SetListener(null, delegate(JsonTree e)
                {
                    if (itemCount <= 0 && m_actorLevel < itemLimitLevel)
                    {
                        UIMgr.instance.ShowMessage(string.Format(Localization.Get("s_item_no_activate"), itemLimitLevel));
                        return;
                    }

                    // XViewBox.s_current is taken as the tapped box; the old box is unhighlighted
                    // before the new one is marked.
                    if (m_selected != XViewBox.s_current)
                    {
                        if (m_selected != null)
                        {
                            m_selected.SetSelected(false);
                        }
                        m_selected = XViewBox.s_current;
                        if (m_selected != null)
                        {
                            m_selected.SetSelected(true);
                        }
                    }
                    UIMgr.instance.ShowUI("ItemDetailUI", JsonTree.Create("item", item));
                });
            }
            else
            {
                vb.Clear();
            }
        }
    }

    /// <summary>
    /// Walks the item config and keeps entries of the given type. It splits them into owned (using
    /// the controller's item record), equipment the controller can compound, and everything else
    /// (using the config entry). Each group is sorted by limit_level, and the groups are joined in
    /// that order.
    /// </summary>
    private List<JsonTree> GetItemsByType(ITEM_TYPE type)
    {
        List<JsonTree> activeItem = new List<JsonTree>();
        List<JsonTree> composeItem = new List<JsonTree>();
        List<JsonTree> disabledItem = new List<JsonTree>();

        JsonTree configs = ConfigManager.GetConfig("item");
        foreach (var config in configs)
        {
            JsonTree itemConfig = config.Value as JsonTree;
            ITEM_TYPE ItemType = itemConfig.GetEnum<ITEM_TYPE>("type");
            if (ItemType == type)
            {
                string configId = config.Key;

                JsonTree item = m_itemCtrl.GetItemByID(configId);
                if (item == null)
                {
                    if (ItemType == ITEM_TYPE.EQUIP)
                    {
                        if (m_itemCtrl.IsCanCompound(configId))
                        {
                            composeItem.Add(itemConfig);
                        }
                        else
                        {
                            disabledItem.Add(itemConfig);
                        }
                    }
                    else
                    {
                        disabledItem.Add(itemConfig);
                    }
                }
                else
                {
                    activeItem.Add(item);
                }
            }
        }

        // List.Sort is not stable, so items with the same limit_level may appear in any order
        // within a group.
        activeItem.Sort(Comparison);
        composeItem.Sort(Comparison);
        disabledItem.Sort(Comparison);

        List<JsonTree> items = new List<JsonTree>();
        items.AddRange(activeItem);
        items.AddRange(composeItem);
        items.AddRange(disabledItem);

        return items;
    }

    //comparison item-limit-level function
    private int Comparison(JsonTree x, JsonTree y)
    {
        // Sorts in ascending order: limit levels 10 and 20 give -1, 20 and 10 give 1, and equal
        // levels give 0.
        int xLimitLevel = x.GetInt("limit_level");
        int yLimitLevel = y.GetInt("limit_level");
        if (xLimitLevel == yLimitLevel)
        {
            return 0;
        }
        else if (xLimitLevel > yLimitLevel)
        {
            return 1;
        }
        return -1;
    }

    /// <summary>
    /// Redraws without the try/catch that UpdateUI adds.
    /// </summary>
    private void NotifyUpdateUI()
    {
        UpdateCurrentCategory();
    }
}
