/*
 * Full-screen modal shop for one mall. ShowShop asks the server to open the mall and only then
 * shows ShopUI with the mall name. OnShow then registers a slow-sync listener and builds tabs from
 * the mall's shop_list. Selecting a tab checks the level or VIP requirement and fills the
 * inventory from the player's synced data under shop.<id>, with shop and item configs attached as
 * prototypes. Buying goes through UIBuy and /shop/buyItem, and restocking through a priced
 * confirmation and /shop/restock. All of these share m_curShopID.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;


public class UIShop : XUI
{
    string m_mall;
    string m_curShopID;
    /// <summary>
    /// The player's synced data for the current shop, with the shop config attached as prototype
    /// when none is set.
    /// </summary>
    JsonTree cur_shop
    {
        get
        {
            JsonTree obj = GlobalManager.main_actor.GetPropController().GetSubJsonTree("shop." + m_curShopID);
            if (obj.prototype == null)
            {
                obj.prototype = ConfigManager.GetConfig("shop", m_curShopID);
            }
            return obj;
        }
    }
    UIToggleEx m_shopTab;
    PropController m_propCtrl;
    UIShop()
        : base()
    {
        isNeedGoBack = true;
        modal = MODAL_TYPE.MODAL_WITH_BLUR;
        uiType = UI_TYPE.FULL_SCREEN;
    }

    protected override void OnStart()
    {
        base.OnStart();
        m_shopTab = this.xWidget<UIToggleEx>("shop_tab");
        m_shopTab.SetListener(delegate()
        {
            OnOpenShop();
        });


        NGUIEx.SetListener(xButton("restock"), delegate
        {
            // The cost index is restock_times capped at the last list entry. With refresh_cost
            // [10, 20, 50], count 0 costs 10, count 1 costs 20, and 2 or more cost 50.
            List<int> cost = cur_shop.GetIntList("refresh_cost");
            int count = Math.Min(cost.Count - 1,cur_shop.GetInt("restock_times")); //系统定义的最后一个消耗为以后的消耗
            int price = cost[count];
            string currency = ConfigManager.GetConfig("currency", cur_shop.GetString("refresh_currency")).GetString("name");
            currency = Localization.Get(currency);
            // The prompt receives the price, the localized currency name and the restock count so
            // far.
            string message_box_str = string.Format(Localization.Get("s_restock_prompt"), price, currency, cur_shop.GetInt("restock_times")).ToString();
            UIMgr.instance.ShowMessageBox(message_box_str, MessageBoxMode.OK_CANCEL, delegate(JsonTree result)
            {
                int btnIndex = result.GetInt("btnIndex");
                // Only button index 1 leads to the restock request.
                if (btnIndex == 1)
                {
                    __Restock();
                }
            });
        });

    }

    protected override void OnShow(XEvent ev)
    {
		try
		{
	        // Slow syncs from the server are routed to __OnSlowSync, which reacts to shop
	        // refreshes.
	        GlobalManager.main_actor.GetSyncController().SetSlowSyncListener(this,delegate(XEvent e) {
	                __OnSlowSync(e.ps);
	        });
	
	        m_propCtrl = GlobalManager.main_actor.GetPropController();
	
	
	        base.OnShow(ev);
            UISystemBar.ShowSystemBar();
	        m_mall = ev.ps.GetString("mall");
	        // Clearing the shop id lets UpdateShopTab choose the mall's first shop again.
	        m_curShopID = string.Empty;
	        UpdateUI();
		}
		catch(Exception e)
		{
			GlobalManager.LogException(e);
		}
    }

    void UpdateUI()
    {
		try
		{
	        UpdateShopTab();
	        // Selects the tab named after the first listed shop; the id stays empty when the mall
	        // lists no shops.
	        m_shopTab.SetTab(m_curShopID);
		}
		catch(Exception e)
		{
			GlobalManager.LogException(e);
		}
    }

    void UpdateShopTab()
    {
		try
		{
	        m_curShopID = string.Empty;
	        JsonTree mallCfg = ConfigManager.GetConfig("mall", m_mall);
	        NGUIEx.SetTextKey(xLabel("Title"), mallCfg.GetString("mall_name"));
	        List<string> shop_list = mallCfg.GetStringList("shop_list");
	
	        // Tab slots beyond the mall's shop list are hidden. Used slots are renamed to their
	        // shop id, which OnOpenShop reads back from currentTab.name.
	        for (int i = 0; i < m_shopTab.transform.childCount; i++)
	        {
	            GameObject btn_obj = m_shopTab.transform.GetChild(i).gameObject;
	            if (i >= shop_list.Count)
	            {
	                btn_obj.SetActive(false);
	            }
	            else
	            {
	                string shop_id = shop_list[i];
	                JsonTree shopCfg = ConfigManager.GetConfig("shop", shop_id);
	                btn_obj.SetActive(true);
	                NGUIEx.SetTextKey(btn_obj.GetComponentInChildren<UILabel>(), shopCfg.GetString("name"));
	                btn_obj.name = shop_id;
	                if (m_curShopID == string.Empty)
	                {
	                    m_curShopID = shop_id;
	                }
	            }
	        }
		}
		catch(Exception e)
		{
			GlobalManager.LogException(e);
		}
    }

    void OnOpenShop()
    {
        string shop_id = m_shopTab.currentTab.name;
        // A locked shop leaves m_curShopID unchanged and only shows the required level and VIP
        // level.
        if (IsOpen(shop_id))
        {
            m_curShopID = shop_id;
            UpdateShop();
        }
        else
        {
            JsonTree shopCfg = ConfigManager.GetConfig("shop", shop_id);
            UIMgr.instance.ShowMessage(string.Format(Localization.Get("s_shop_open_level_prompt"), shopCfg.GetInt("open_level"), shopCfg.GetInt("vip_open_level")).ToString());
        }
    }
    void UpdateShop()
    {
		try
		{
				
	         JsonTree shopData = GlobalManager.main_actor.GetPropController().GetSubJsonTree("shop." + m_curShopID);
	        // Without synced data for this shop, the whole screen closes.
	        if (shopData == null)
	        {
	            CloseUI();
	            return;
	        }
	
	        shopData.prototype = ConfigManager.GetConfig("shop", m_curShopID);
	        JsonTree items = shopData.GetSubJsonTree("items");
	
	
	        XList panels = xWidget<XList>("inventory");
	        panels.Resize(items.Count);
	
	        int i = 0;
	        foreach (KeyValuePair<string, System.Object> p in items)
	        {
	            JsonTree item = p.Value as JsonTree;
	            // The item config, looked up by the item's id, is attached once per item.
	            if (item.prototype == null)
	            {
	                item.prototype = ConfigManager.GetConfig("item", item.GetString("id"));
	            }
	            UIWidget ui = panels[i];
	            // item and ui are per-iteration locals, so each slot's click and buy callbacks act
	            // on their own item.
	            NGUIEx.SetListener(ui.gameObject, delegate
	            {
	                UIBuy.Show(item, delegate
	                {
	                    __BuyItem(ui, item);
	                });
	            });
	            NGUIEx.SetTextKey(ui.GetWidget<UILabel>("name"), item.GetString("name"));
	            GameObject xMoneyCount = GameObjectEx.FindSubObject(ui.gameObject, "money_count");
	            JsonTree currencyCfg = ConfigManager.GetConfig("currency", item.GetString("currency"));
	            NGUIEx.SetSpriteName(xMoneyCount.GetWidget<UISprite>("icon"), currencyCfg.GetString("icon"));
	            int own = m_propCtrl.GetInt(currencyCfg.GetString("property"));
	            int cur = item.GetInt("total_price");
	            UILabel xValue = xMoneyCount.GetWidget<UILabel>("value");
	            xValue.text = cur.ToString();
	            // The price turns red when the player's amount of the currency's property is below
	            // total_price, e.g. 80 owned against 100.
	            if (own >= cur)
	            {
	                xValue.color = XColorTable.NameToColor("white");
	            }
	            else
	            {
	                xValue.color = XColorTable.NameToColor("red");
	            }
	            XViewBox vb = ui.GetWidget<XViewBox>("item");
	            vb.showTip = true;
	            vb.showCount = true;
	            vb.showCanUseHero = true;
	            vb.SetItem(item);
	            GameObjectEx.FindSubObject(ui.gameObject, "sold_out").SetActive(item.GetBool("sold"));
	            i++;
	        }
	
	        // refresh_time is formatted with FormatServerHours into the refresh description.
	        List<int> refresh_time = shopData.GetIntList("refresh_time");
	
	        string desc = string.Format(Localization.Get("s_shop_refresh_time"), refresh_time.FormatServerHours());
	        xLabel("desc").text = desc;
	        UpdateCurrency();
	        xWidget<UIScrollView>("inventory_panel").ResetPosition();
		}
		catch(Exception e)
		{
			GlobalManager.LogException(e);
		}
    }

    void UpdateCurrency()
    {
        GameObject xCurrency = xSubObject("currency_count");
        // Only the honor and blood_battle_shop malls show a currency counter, with their own icons
        // and the honor and b_score properties.
        if (m_mall == "honor")
        {
            xCurrency.SetActive(true);
            NGUIEx.SetSpriteName(xCurrency.GetWidget<UISprite>("icon"), "arena_honor");
            xCurrency.GetWidget<UILabel>("value").text = m_propCtrl.GetInt("honor").ToString();
        }
        else if (m_mall == "blood_battle_shop")
        {
            xCurrency.SetActive(true);
            NGUIEx.SetSpriteName(xCurrency.GetWidget<UISprite>("icon"), "blood_battle_score");
            xCurrency.GetWidget<UILabel>("value").text = m_propCtrl.GetInt("honor").ToString();
            xCurrency.GetWidget<UILabel>("value").text = m_propCtrl.GetInt("b_score").ToString();
        }
        else
        {
            xCurrency.SetActive(false);
        }
    }

    #region StaticMethod

    public static void ShowShop(string mall)
    {
        // Runs on GlobalManager, so the coroutine does not depend on a shop object existing.
        GlobalManager.instance.StartCoroutine(ShowShopAsync(mall));
    }

    public static IEnumerator ShowShopAsync(string mall)
    {
        JsonTree cxt = JsonTree.Create("mall", mall);
        Coroutine<ReqResult> r = GlobalManager.instance.StartCoroutine<ReqResult>(GlobalManager.requestMgr.RequestAsync("/shop/openShop", cxt, true));
        yield return r.coroutine;

        // Any error other than "ok" is shown as a message and the shop is not opened. On success,
        // the same context carries mall into OnShow.
        if (r.Value.error != "ok")
        {
            UIMgr.instance.ShowMessage(r.Value.error);
            yield break;
        }
        yield return GlobalManager.instance.StartCoroutine(UIMgr.instance.ShowUIAsync("ShopUI", cxt, false));
    }

    #endregion

    void __BuyItem(UIWidget panel, JsonTree item)
    {
        JsonTree currencyCfg = ConfigManager.GetConfig("currency", item.GetString("currency"));
        string currency = currencyCfg.GetString("property");
        int price = item.GetInt("total_price");
        // A local balance check stops the purchase before any request when the player holds less
        // than total_price.
        PropController ps = GlobalManager.main_actor.GetPropController();
        //请求购买道具，相应后会加进背包
    
		if (ps.GetInt(currency) < price)
        {
			UIMgr.instance.ShowMessage(string.Format(Localization.Get("s_no_enough_some_currency"),Localization.Get(currencyCfg.GetString("name"))));
            return;
        }

        JsonTree cxt = JsonTree.Create("mall", m_mall, "shop_id", m_curShopID, "item_id", item.GetString("id"));
        // On response, the slot's sold_out marker is shown only if result is true; the currency
        // counter refreshes either way.
        GlobalManager.requestMgr.Request("/shop/buyItem", cxt, delegate(string url, JsonTree req, string error, JsonTree res)
        {
			if(res.GetBool("result"))
			{
            	GameObjectEx.FindSubObject(panel.gameObject, "sold_out").SetActive(true);
			}
            UpdateCurrency();
        }, true, false);
    }

    void __OnSlowSync(JsonTree res)
    {
        JsonTree shopData = res.GetSubJsonTree("shop");
        if (shopData == null)
        {
            return;
        }
        // Refresh notices are ignored while the screen is inactive. Otherwise only a refresh of
        // the displayed shop rebuilds it.
        if (IsActive())
        {
            List<string> refresh_list = shopData.GetStringList("refreshed_shop_list");
            foreach (string cur in refresh_list)
            {
                if (cur == m_curShopID)
                {
                    UIMgr.instance.ShowMessage("s_shop_stock_refreshed");
                    UpdateShop();
                }
            }
        }
    }

    void __Restock()
    {
        // The response handler shows the refreshed message and rebuilds the current shop's list.
        GlobalManager.requestMgr.Request("/shop/restock", JsonTree.Create("shop_id", m_curShopID), delegate(string url, JsonTree req, string error, JsonTree res)
        {
            UIMgr.instance.ShowMessage("s_shop_stock_refreshed");
            UpdateShop();
        }, true, false);
    }

    bool IsOpen(string shop_id)
    {
        JsonTree shop_cfg = ConfigManager.GetConfig("shop", shop_id);
        MainActorController ps = GlobalManager.main_actor.GetMainActorController();
        // Either requirement is enough: a player at level 10 with open_level 20 can still enter if
        // vip_level meets vip_open_level.
        if (ps.level >= shop_cfg.GetInt("open_level") || ps.vip_level >= shop_cfg.GetInt("vip_open_level"))
        {
            return true;
        }
        return false;
    }
}
