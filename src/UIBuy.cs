/*
 * Purchase confirmation for one shop item. Show passes the item and a callback, OnShow stores
 * them, and UpdateUI fills the icon, name, owned count, price, description and bought count. It
 * also lists heroes that can equip the item. The buy button, wired once in OnStart, runs the
 * stored callback and then closes the screen.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UIBuy : XUI
{
	public UIBuy()
	{

	}

    #region event handlers

	protected override void OnStart()
	{
		base.OnStart();

        // 放在这里保证了是在点击buy后才回调，其他不回调
		xButton("buy").SetListener(()=>{
			// With no callback the button does nothing and the screen stays open.
			if(m_buyCB != null)
			{
				m_buyCB();

                // 尽早关闭，避免有些流程中对UI进行了不当操作，如被炸了一下
				CloseUI();
			}
		});
	}

    EventDelegate.Callback m_buyCB;
    JsonTree m_context;

    protected override void OnShow(XEvent ev)
    {
        try{
            base.OnShow(ev);
            m_context = ev.ps;
            
            m_buyCB = m_context.GetObject("cb") as EventDelegate.Callback;

            UpdateUI();
        }catch(Exception e)
        {
            GlobalManager.LogException(e);
        }
    }
	#endregion

    void UpdateUI()
    {
        JsonTree item = m_context.GetObject("item") as JsonTree;
        XViewBox vb = xWidget<XViewBox>("vb");
        vb.SetItem(item);
        xWidget<UILabel>("name").SetTextKey(item.GetString("name"));
        // Shows how many of this item the main actor already owns.
        xLabel("ItemCount").text = string.Format(Localization.Get("s_has_item_count"),GameObjectComponentEx.GetItemController(GlobalManager.main_actor).GetItemCount(item.GetString("id")));
        GameObject price_area = gameObject.FindSubObjectRecursive("price_area");
        // The price icon comes from the currency config named by the item's currency field.
        price_area.GetWidget<UISprite>("icon").SetSpriteName(ConfigManager.GetConfig("currency",item.GetString("currency")).GetString("icon"));
        price_area.GetWidget<UILabel>("total_price").text = "X " + item.GetString("total_price");

        xWidget<UILabel>("desc").SetTextKey(item.GetString("desc"));
        xWidget<UILabel>("buy_desc").text = string.Format(Localization.Get("s_buy_n_item"),item.GetInt("count")).ToString();
        updateCanUseHeroList(item);
    }

    /// <summary>
    /// Asks the soul equip controller which heroes can equip this item and shows each one. Heroes
    /// at or above the item's level get a plus mark and lower ones a gray plus; a level 10 hero
    /// against a level 12 item is gray. A null or empty list hides the whole panel.
    /// </summary>
    void updateCanUseHeroList(JsonTree item)
    {
        GameObject canUseHeroList = gameObject.FindSubObjectRecursive("canUseHeroList");
        string item_id = item.GetString("id");
        GameObject actor = GlobalManager.main_actor;
        HeroController hc = GameObjectComponentEx.GetHeroController(actor);
        SoulEquipController sc = GameObjectComponentEx.GetSoulEquipController(actor);	        
        List<string> mmList = sc.GetItemCanOnEquipHeroList(item_id);
        if(mmList != null && mmList.Count > 0)
        {
            canUseHeroList.SetActive(true);
            XList xl = canUseHeroList.GetWidget<XList>("heroList");
            xl.Resize(mmList.Count);
            for(int i=0;i<mmList.Count;i++)
            {
                JsonTree hero = hc.GetHeroByID(mmList[i]);
                xl[i].GetComponent<XViewBox>().SetHero(hero);
                if(hero.GetInt("level") >= item.GetInt("level"))
                {
                    xl[i].GetComponent<XViewBox>().SetRTPlus(true);
                }else{
                    xl[i].GetComponent<XViewBox>().SetRTPlusGray(true);
                }
            }	
            canUseHeroList.GetComponentInChildren<UIScrollView>().ResetPosition();
        }else{
            canUseHeroList.SetActive(false);
        }
    }

    public static void Show(JsonTree item, EventDelegate.Callback cb)
    {
        JsonTree ps = JsonTree.Create(new object[]{
            "item",item,
            "cb",cb
        });
        UIMgr.instance.ShowUI("BuyUI", ps);
    }
}
