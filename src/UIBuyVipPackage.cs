/*
 * Shows one VIP package passed by ShowBuyUI: a name built from the VIP level, the icon, the
 * original and current price, item slots, and an optional reward hero. Buying sends the package's
 * VIP level to the server. The reply closes this screen, refreshes the recharge shop screen and
 * floats the returned rewards, then shows the hero rewards.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UIBuyVipPackage : XUI
{

	UIBuyVipPackage()
	{
	}

	protected override void OnStart()
    {
        base.OnStart();
    }

    JsonTree m_package;

    protected override void OnShow(XEvent ev)
    {
        try{
            base.OnShow(ev);
            m_package = ev.ps;
            UpdateUI();
        }catch(Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    void UpdateUI()
    {
        string name = string.Format(Localization.Get("s_vip_package_name"), m_package.GetInt("level"));
        xWidget<UILabel>("package_name").text = name;

        xWidget<UISprite>("package_icon").spriteName = m_package.GetString("package_icon");
        
        xWidget<UILabel>("orig_price/value").text = m_package.GetString("package_orig_price");
        xWidget<UILabel>("cur_price/value").text = m_package.GetString("package_cur_price");

        XList xl = xWidget<XList>("item_list");
        List <ID_Count> item_id_counts = JsonTree.ToID_CountArray(m_package.GetStringList("package_item_list"));
        string hero_id = m_package.GetString("package_hero_id");

        // The item list is not resized here, so it must already have a slot for each item, plus
        // one when a hero is set; slots after the items are cleared.
        for (int i = 0; i < item_id_counts.Count; i++)
        {
            UIWidget p = xl[i];
            ID_Count ic = item_id_counts[i];
            var viewbox = p.GetComponentInParent<XViewBox>();
            viewbox.showCount = true;
            viewbox.SetItem(ic.id, ic.count);
        }

        for (int i = item_id_counts.Count; i < xl.count; i++)
        {
            UIWidget p = xl[i];
            var viewbox = p.GetComponentInParent<XViewBox>();
            viewbox.Clear();
        }
        
        // if has reward hero
        if (!string.IsNullOrEmpty(hero_id))
        {
            // The hero takes the first slot after the items, which is index 3 when there are three
            // items.
            UIWidget p = xl[item_id_counts.Count];
            var viewbox = p.GetComponentInParent<XViewBox>();
            viewbox.SetHero(ConfigManager.GetConfig("object", hero_id));
        }
 

        xWidget<UIButton>("buy").SetListener(()=>{
			GlobalManager.requestMgr.Request("/vip/buyVipPackage",
                                             JsonTree.Create(new object[]{
    			"vip_level",	m_package.GetInt("level"),
    		}),(url,req,error,res)=>{
                CloseUI();
                UIMgr.instance.OnEvent("RechargeShopUI", "UpdateUI");
                // 动态添加奖励
                JsonTree rewards = res.GetSubJsonTree("rewards");
                // Rewards are shown only if the reply contains them; hero rewards are shown from
                // the FlowGetRewards callback.
                if (rewards != null) {
                    UIFlowTip.FlowGetRewards(Vector3.zero, rewards,
                    () => {
                        UIGetHero.ShowGetHeroRewards(rewards);
                    });
                }

            });
        });

    }

    public static void ShowBuyUI(JsonTree package)
    {
        UIMgr.instance.ShowUI("BuyVipPackageUI", package);
    }

}
