/*
 * Screen for buying money with diamonds. Show refuses to open once the buy count reaches its
 * maximum. UpdateUI shows used and maximum buys, the diamond cost for the current count, any
 * nation bonus and the money to receive, and wires the buy button to a server request. After the
 * reply it floats a gain tip, and it refreshes itself and the daily task screen only if still
 * active.
 */
using UnityEngine;
using System;

public class UIBuyMoney : XUI
{
	UIBuyMoney()
	{
	}

	protected override void OnStart()
	{
		try{
			base.OnStart();
		}catch(Exception ex) 
		{
            GlobalManager.LogException(ex);
		}
	}
    protected override void OnShow(XEvent e)
    {
        try{
            base.OnShow(e);
			UpdateUI();

        }catch(Exception ex)
        {
            GlobalManager.LogException(ex);
        }
    }
	void UpdateUI()
	{
		try{
			PropController pc = GameObjectComponentEx.GetPropController(GlobalManager.main_actor);
			MainActorController macr = GameObjectComponentEx.GetMainActorController(GlobalManager.main_actor);
			xLabel("buy_times").text = macr.buy_money_times+"/"+macr.max_buy_money_times;
			int times = macr.buy_money_times;
			// The cost config is chosen by how many buys were already made.
			JsonTree buyRes = macr.GetBuyResourceCfg(times);
			xLabel("diamond_count").text = buyRes.GetString("buy_money");
			int nation_add = macr.GetNationAddMoneyCount();
			if(nation_add > 0)
			{
				xLabel("nation_add").text = string.Format(Localization.Get("s_nation_buy_money_added"), nation_add);
			}else{
				xLabel("nation_add").text = string.Empty;
			}

			int buy_money_count = macr.CalulateBuyMoneyCount();
			xLabel("money_count").text = buy_money_count.ToString();
			
			xButton("buy").SetListener(()=>{
				GlobalManager.requestMgr.Request("/vip/buyMoney",new JsonTree(),(url,req,error,res)=>{
                    // A factor above 1 is passed to the tip as a multiplier; the base amount is
                    // the count computed before the request.
                    if(res.GetInt("factor") > 1)
                    {
                        UIFlowTip.FlowGetResourceTip("money", Vector3.zero, buy_money_count, res.GetInt("factor"));
                    }else{
					    UIFlowTip.FlowGetResourceTip("money", Vector3.zero, buy_money_count);
                    }
					if(this.IsActive())
					{
						// Re-reads the counts and sets the buy listener again for the next
						// purchase.
						UpdateUI();
						UIMgr.instance.OnEvent("DailyTaskUI","UpdateUI");
					}
				});
			});
		}catch(Exception ex)
		{
            GlobalManager.LogException(ex);
		}
	}

	public static void Show()
	{
		MainActorController macr = GameObjectComponentEx.GetMainActorController(GlobalManager.main_actor);
		if(macr.buy_money_times >= macr.max_buy_money_times)
		{
			UIMgr.instance.ShowMessage("s_buy_times_used_up");
			return;
		}
		UIMgr.instance.ShowUI("BuyMoneyUI");
	}
}
