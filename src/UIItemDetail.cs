/*
 * Shows the details of the item passed in the "item" parameter: its name, owned count, header,
 * property lines or description, and two buttons whose labels and actions depend on the item's
 * type, sub_type, quality and owned count. OnShow subscribes to changes of the player's "items"
 * property, so UpdateUI runs again whenever the inventory changes. UpdateUI calls UpdateItemDetail
 * to rebuild the property layout and then configures the sale/use button and the function button.
 */
using System;
using UnityEngine;

public class UIItemDetail : XUI
{
    JsonTree m_item;
    ItemController m_itemCtrl;

    private UIItemDetail()
    {
        animationMode = ANIMATION_MODE.NONE;
    }

    protected override void OnStart()
    {
        base.OnStart();
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);

        // The controller and the item are read again on each show, so a reused instance always
        // reflects the latest parameter.
        m_itemCtrl = GlobalManager.main_actor.GetItemController();
        m_item = e.ps.GetSubJsonTree("item");

        var propCtrl = GlobalManager.main_actor.GetPropController();
        // Any change to the player's items redraws the whole view, which refreshes counts and
        // button states, for example after a sale.
        propCtrl.SetPropertyChangeEventListener("items", this, (xe) =>
        {
            UpdateUI();
        });

        UpdateUI();
    }

    void UpdateUI()
    {
        NGUIEx.SetTextKey(xLabel("EquipName"), m_item.GetString("name"));

        int count = m_itemCtrl.GetItemCount(m_item.GetString("id"));
        xLabel("ItemCount").text = string.Format(Localization.Get("s_has_item_count"), count);

        xWidget<XViewBox>("Header").SetItem(m_item);
        // Type and sub_type are read once here and used by both button blocks below.
        ITEM_TYPE itemType = m_item.GetEnum<ITEM_TYPE>("type");
        int subType = m_item.GetInt("sub_type");

        UpdateItemDetail();

        GameObject SaleBtn = GameObjectEx.FindSubObjectRecursive(gameObject, "SaleBtn");
        GameObject Price = GameObjectEx.FindSubObjectRecursive(gameObject, "Price");
        GameObject singleTitle = GameObjectEx.FindSubObjectRecursive(gameObject, "SinglePriceTitle");
        // The branch order decides the label. A consumable with sub_type 2 is tested before other
        // consumables. A consumable with sub_type 1 fails both consumable tests and is not
        // equipment, so it gets the selling-price labels. Equipment with quality 3 or higher gets
        // decompose labels, while equipment with quality 2 gets sale labels.
        if (m_item.GetBool("can_sale"))
        {
            Price.SetActive(true);
            Price.GetComponentInChildren<XItemPricePanel>().SetPrice(m_item);

            SaleBtn.SetActive(true);
            if (itemType == ITEM_TYPE.CONSUMABLE && subType == 2)
            {
                NGUIEx.SetTextKey(singleTitle.GetComponentInChildren<UILabel>(), "s_use_single_random_can_get");
                NGUIEx.SetTextKey(SaleBtn.GetComponentInChildren<UILabel>(), "s_use");
            }
            else if (itemType == ITEM_TYPE.CONSUMABLE && subType != 1)
            {
                NGUIEx.SetTextKey(singleTitle.GetComponentInChildren<UILabel>(), "s_use_single_can_get");
                NGUIEx.SetTextKey(SaleBtn.GetComponentInChildren<UILabel>(), "s_use");
            }
            else if (itemType == ITEM_TYPE.EQUIP && m_item.GetInt("quality") >= 3)
            {
                NGUIEx.SetTextKey(singleTitle.GetComponentInChildren<UILabel>(), "s_decompose_can_get");
                NGUIEx.SetTextKey(SaleBtn.GetComponentInChildren<UILabel>(), "s_btn_decompose");
            }
            else
            {
                NGUIEx.SetTextKey(singleTitle.GetComponentInChildren<UILabel>(), "s_selling_price");
                NGUIEx.SetTextKey(SaleBtn.GetComponentInChildren<UILabel>(), "s_sale");
            }
            // With zero owned, the button stays visible but is disabled, and no click listener is
            // set in that case.
            if (m_itemCtrl.GetItemCount(m_item.GetString("id")) == 0)
            {
                SaleBtn.GetComponentInChildren<UIButton>().isEnabled = false;
            }
            else
            {
                SaleBtn.GetComponentInChildren<UIButton>().isEnabled = true;
                NGUIEx.SetListener(SaleBtn.GetComponent<UIButton>(), () =>
                {
                    UISaleItem.ShowSaleItemUI(m_item);
                });
            }
        }
        else
        {
            Price.SetActive(false);
            SaleBtn.SetActive(false);
        }

        GameObject funcBtn = GameObjectEx.FindSubObjectRecursive(gameObject, "FuncBtn");
        // Enabled again first on every refresh, because the sub_type 1 branch below may have
        // disabled it during an earlier update.
        funcBtn.GetComponent<UIButton>().isEnabled = true;
        // The compound check comes first, so only equipment that passes IsCanCompoundByOthers gets
        // the compound action. A sub_type 1 item gets Use, which opens AddHeroExpUI and is
        // disabled when the count is 0. Everything else gets the detail label.
        if (itemType == ITEM_TYPE.EQUIP && m_itemCtrl.IsCanCompoundByOthers(m_item))
        {
            NGUIEx.SetTextKey(funcBtn.GetComponentInChildren<UILabel>(), "s_compound");
            NGUIEx.SetListener(funcBtn.GetComponent<UIButton>(), () =>
            {
                UIMgr.instance.ShowUI("EquipCompoundUI", JsonTree.Create("item", m_item));
            });
        }
        else if (subType == 1)
        {
            NGUIEx.SetTextKey(funcBtn.GetComponentInChildren<UILabel>(), "s_use");
            NGUIEx.SetListener(funcBtn.GetComponent<UIButton>(), () =>
            {
                UIMgr.instance.ShowUI("AddHeroExpUI", JsonTree.Create("item", m_item));
            });

            if (count == 0)
            {
                funcBtn.GetComponent<UIButton>().isEnabled = false;
            }
        }
        else
        {
            NGUIEx.SetTextKey(funcBtn.GetComponentInChildren<UILabel>(), "s_detail");
            NGUIEx.SetListener(funcBtn.GetComponent<UIButton>(), () =>
            {
               UIMgr.instance.ShowUI("EquipCompoundUI", JsonTree.Create("item", m_item));
            });
        }
    }

    /// <summary>
    /// Any exception while building the details is logged and swallowed, so UpdateUI still goes on
    /// to set up the price and the buttons afterwards.
    /// </summary>
    void UpdateItemDetail()
    {
        try
        {
            GameObject goDesc = GameObjectEx.FindSubObjectRecursive(gameObject, "Desc");

            XLayout propLayout = xWidget<XLayout>("BaseProperty");
            // The layout is cleared on each call so lines from a previous update do not
            // accumulate.
            propLayout.Clear();
            propLayout.auto_adjust_size = false;

            string desc_str = m_item.GetString("desc");

            JsonTree nprops = m_item.GetSubJsonTree("n_cp");
            // When n_cp has entries, each non-zero value becomes a name/value line and the
            // description goes to the separate Desc label. Otherwise Desc is hidden and the
            // localized description is added to the layout itself.
            if (nprops.Count > 0)
            {
                foreach (var prop in nprops)
                {
                    // Convert.ToSingle accepts both integral and floating values. Zero entries are
                    // skipped: for example, atk 0 and hp 120 produce a single hp line.
                    float val = Convert.ToSingle(prop.Value);
                    if (val == 0)
                    {
                        continue;
                    }

                    XLayout propLine = propLayout.AddHorizontal();
                    propLine.AddHorizontal().SetCSSTag("equip/prop_name").AddTextKey(prop.Key);
                    propLine.AddHorizontal().SetCSSTag("equip/prop_value").AddText(val.ToString());
                }

                goDesc.SetActive(true);
                NGUIEx.SetTextKey(goDesc.GetComponent<UILabel>(), desc_str);
            }
            else
            {
                goDesc.SetActive(false);
                propLayout.AddHorizontal().SetCSSTag("equip/item_desc").AddText(Localization.Get(desc_str));
            }

            // Called once, after all lines have been added, so the layout arranges the final set.
            propLayout.Layout();
        }
        catch (Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    protected override void OnClose(XEvent e)
    {
        base.OnClose(e);
    }
}
