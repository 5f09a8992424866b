/*
 * Gives the main actor's stats from its property controller and VIP limits from the "vip" config
 * row for the current vip_level. It also runs the buy flows and action commands. OnStart caches
 * the controllers and the starting level and vip level, then listens for property changes to show
 * level-up screens. Each Buy method compares the times already bought ("vip.*" props) with the VIP
 * maximum and picks a cost row from "buy_resource" by that count. It shows a confirm box and sends
 * the request only on OK. Money, energy and stamina purchases add a nation bonus percent on top of
 * the base amount.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class MainActorController : XActorBehaviour
{
	PropController m_psCtrl;
    HeroController m_heroCtrl;
	EventController m_eventCtrl;
    NationController m_nationCtrl;
	GuideController m_guideCtrl;

    /// <summary>
    /// The last level shown to the player. The level-up listener compares new values against it,
    /// and it is updated only after the level-up UI is shown.
    /// </summary>
    int m_curLevel;
    int m_curVipLevel;
	
    protected override void OnStart()
    {
		base.OnStart ();
		m_psCtrl = gameObject.GetPropController();
		m_eventCtrl = gameObject.GetEventController();
        m_nationCtrl = gameObject.GetNationCotroller();
		m_guideCtrl = gameObject.GetGuideController();
        m_heroCtrl = gameObject.GetHeroController();

		m_curLevel = m_psCtrl.GetInt("level");
        m_curVipLevel = m_psCtrl.GetInt("vip_level");
		// The prototype is reloaded from "actor_grow" on every level property change, even when
		// the level value itself did not move.
		m_eventCtrl.SetEventListener("property_change.level", this, (e) =>
		{
			int curLevel = m_psCtrl.GetInt("level");
			m_psCtrl.SetPrototype(ConfigManager.GetConfig("actor_grow", curLevel));

			if (curLevel != m_curLevel)
			{
				curLevel = m_psCtrl.GetInt("level");
                AnalysisMgr.instance.OnLevelChange(curLevel);

				m_guideCtrl.OnLevelUp();

				// Deferred by one frame. m_curLevel is only updated inside the callback, so the UI
				// still gets the old value as lastLevel. For example, going from 9 to 10 sends
				// lastLevel 9 and curLevel 10, and then m_curLevel becomes 10.
				NextFrame((o) =>
				{
					UIMgr.instance.ShowUI("LevelUpUI", JsonTree.Create("lastLevel", m_curLevel, "curLevel", curLevel));
                    m_curLevel = curLevel;
				});
			}
		});

        m_eventCtrl.SetEventListener("property_change.vip_level", this, (e) =>
		{
			int curLevel = m_psCtrl.GetInt("vip_level");

            // Works like the level listener, but without reloading a prototype, reporting to
            // analytics or updating the guide.
            if (curLevel != m_curVipLevel)
            {
                NextFrame((o) =>
                {
                    UIMgr.instance.ShowUI("VIPLevelUpUI", JsonTree.Create("lastLevel", m_curVipLevel, "curLevel", curLevel));
                    m_curVipLevel = curLevel;
                });
            }
        });
	}

    void Update()
    {
    }

	public string uid
	{
		get
		{
			return m_psCtrl.GetString("uid");
		}
	}
	
	public string id
	{
		get
		{
			return m_psCtrl.GetString("id");
		}
	}
	
	public string actor_name
	{
		get
		{
			return m_psCtrl.GetString("name");
		}
	}
	
	public string nation_name
	{
		get
		{
			// Looks up the nation controller on every read instead of using the cached
			// m_nationCtrl.
			return gameObject.GetNationCotroller().nationName;
		}
	}
	
	public string nation_id
	{
		get
		{
			return gameObject.GetNationCotroller().nationID;
		}
	}

    public int level
    {
        get
        {
            return m_psCtrl.GetInt("level");
        }
    }
    public int honor
    {
        get
        {
            return m_psCtrl.GetInt("honor");
        }
    }

    public int vip_level
    {
        get
        {
            return m_psCtrl.GetInt("vip_level");
        }
    }

    /// <summary>
    /// One less than the number of "vip" config entries, so 16 entries give 15.
    /// </summary>
    public int max_vip_level
    {
        get
        {
            return ConfigManager.GetConfig("vip").Count - 1;
        }
    }


    public int max_buy_money_times
    {
        get
        {
            JsonTree vip_cfg = ConfigManager.GetConfig("vip", vip_level);
            return vip_cfg.GetInt("buy_money_times");
        }
    }

    public int buy_money_times
    {
        get
        {
            return m_psCtrl.GetInt("vip.buy_money_times");
        }
    }

    public int max_buy_energy_times
    {
        get
        {
            JsonTree vip_cfg = ConfigManager.GetConfig("vip", vip_level);
            return vip_cfg.GetInt("buy_energy_times");
        }
    }

    public int max_gift_sweep_item_count
    {
        get
        {
            JsonTree vip_cfg = ConfigManager.GetConfig("vip", vip_level);
            return vip_cfg.GetInt("sweep_item_count");
        }
    }

    public int buy_energy_times
    {
        get
        {
            return m_psCtrl.GetInt("vip.buy_energy_times");
        }
    }

    public int max_buy_stamina_times
    {
        get
        {
            JsonTree vip_cfg = ConfigManager.GetConfig("vip", vip_level);
            return vip_cfg.GetInt("buy_stamina_times");
        }
    }

	public int max_buy_sp_times
	{
		get
		{
            JsonTree vip_cfg = ConfigManager.GetConfig("vip", vip_level);
            return vip_cfg.GetInt("buy_sp_times");
		}
	}

	public int max_buy_wml_power_times
	{
		get
		{
			JsonTree vip_cfg = ConfigManager.GetConfig("vip", vip_level);
			return vip_cfg.GetInt("buy_wml_power_times");
		}
	}

	public int buy_sp_times
	{
		get
		{
			return m_psCtrl.GetInt("vip.buy_sp_times");
		}
	}

	public int max_buy_arena_times
	{
		get
		{
            JsonTree vip_cfg = ConfigManager.GetConfig("vip", vip_level);
            return vip_cfg.GetInt("buy_arena_times");
		}
	}

	public int max_buy_twm_times
	{
		get
		{
			JsonTree vip_cfg = ConfigManager.GetConfig("vip", vip_level);
			return vip_cfg.GetInt("buy_twm_times");
		}
	}

	public int buy_arena_times
	{
		get
		{
			return m_psCtrl.GetInt("vip.buy_arena_times");
		}
	}

	public int buy_twm_times
	{
		get
		{
			return m_psCtrl.GetInt("vip.buy_twm_times");
		}
	}
	
    public int buy_stamina_times
    {
        get
        {
            return m_psCtrl.GetInt("vip.buy_stamina_times");
        }
    }

	public int buy_wml_power_times
	{
		get
		{
			return m_psCtrl.GetInt("vip.buy_wml_power_times");
		}
	}

    public int buy_reset_blood_battle_times
    {
        get
        {
            return m_psCtrl.GetInt("vip.buy_reset_blood_battle_times");
        }
    }

    public int max_reset_mainline_boss_level_times
    {
        get
        {
            JsonTree vip_cfg = ConfigManager.GetConfig("vip", vip_level);
            return vip_cfg.GetInt("reset_mainline_boss_level_times");
        }
    }
	
    public int max_buy_reset_blood_battle_times
    {
        get
        {
            JsonTree vip_cfg = ConfigManager.GetConfig("vip", vip_level);
            return vip_cfg.GetInt("buy_reset_blood_battle_times");
        }
    }

    /// <summary>
    /// Steps times down until a row exists. With rows 0 to 9 and times 12, it returns row 9, so
    /// purchases past the table reuse the last price. It returns null when no row is found even at
    /// 0.
    /// </summary>
    public JsonTree GetBuyResourceCfg(int times)
    {
        JsonTree buy_res_cfg = ConfigManager.GetConfig("buy_resource", times);
        while (buy_res_cfg == null && times > 0)
        {
            times--;
            buy_res_cfg = ConfigManager.GetConfig("buy_resource", times);
        }
        return buy_res_cfg;
    }


	public int money
	{
		get
		{
			return m_psCtrl.GetInt("money");
		}
	}
	
	public int stamina
	{
		get
		{
			return m_psCtrl.GetInt("stamina");
		}
	}

    public int diamond
    {
        get
        {
            return m_psCtrl.GetInt("diamond");
        }
    }

    public int maxStamina
    {
        get
        {
            return actorGrowCfg.GetInt("max_stamina");
        }
    }

	
	public int energy
	{
		get
		{
			return m_psCtrl.GetInt("energy");
		}
	}

    public int maxEnergy
    {
        get
        {
            return actorGrowCfg.GetInt("max_energy");
        }
    }
	
	public int needExp
	{
		get
		{
			return actorGrowCfg.GetInt("need_exp");
		}
	}

	public JsonTree actorGrowCfg
	{
		get
		{
			return ConfigManager.GetConfig("actor_grow", m_psCtrl.GetString("level"));
		}
	}

    public int maxFriendCount
    {
        get
        {
            return actorGrowCfg.GetInt("max_friend");
        }
    }

    public JsonTree nobiltiy
    {
        get
        {
            return gameObject.GetArenaController().nobility;
        }
    }

  
    /// <summary>
    /// Inclusive, so having exactly the needed stamina counts as enough.
    /// </summary>
    public bool IsStaminaEnough(int needStamina)
    {
        return stamina >= needStamina;
    }

    
    /// <summary>
    /// The purchase count so far picks both the cost row and the prompt. Convert.ToInt32 rounds the
    /// bonus to the nearest integer, with halves going to the even value. For example, base 100 at
    /// 0.15 gives a bonus of 15 and a prompt total of 115.
    /// </summary>
    public void BuyEnergy()
    {
        if (buy_energy_times >= max_buy_energy_times)
        {
            UIMgr.instance.ShowMessage("s_buy_times_used_up");
            return;
        }

        JsonTree buy_res_cfg = GetBuyResourceCfg(buy_energy_times);
        int baseMoney = buy_res_cfg.GetInt("buy_energy_count");
		int energyAdd = System.Convert.ToInt32(m_nationCtrl.energyAddPercent * baseMoney);

		string msg = string.Format(Localization.Get("s_buy_energy_prompt"), buy_res_cfg.GetInt("buy_energy"), baseMoney + energyAdd, energyAdd, buy_energy_times);
        UIMgr.instance.ShowOKCancelMessageBox(msg.ToString(), delegate ()
        {
            // The reply is not handled here.
            GlobalManager.requestMgr.Request("/vip/buyEnergy", new JsonTree());
        }, null);
    }


    public void BuyStamina()
    {
        if (buy_stamina_times >= max_buy_stamina_times)
        {
            UIMgr.instance.ShowMessage("s_buy_times_used_up");
            return;
        }

		JsonTree buy_res_cfg = GetBuyResourceCfg(buy_stamina_times);
        int baseMoney = buy_res_cfg.GetInt("buy_stamina_count");
		int staminaAdd = System.Convert.ToInt32(m_nationCtrl.staminaAddPercent * baseMoney);
		string msg = string.Format(Localization.Get("s_buy_stamina_prompt"), buy_res_cfg.GetInt("buy_stamina"), baseMoney + staminaAdd, staminaAdd, buy_stamina_times).ToString();
        
        UIMgr.instance.ShowOKCancelMessageBox(msg.ToString(), delegate ()
        {
            GlobalManager.requestMgr.Request("/vip/buyStamina", new JsonTree());
        }, null);
    }


	public void BuyWmlPower(EventDelegate.Callback cb)
	{
		if (buy_wml_power_times >= max_buy_wml_power_times)
		{
			UIMgr.instance.ShowMessage("s_buy_times_used_up");
			return;
		}
		
		JsonTree buy_res_cfg = GetBuyResourceCfg(buy_wml_power_times);
        // The prompt shows the amount needed to refill to "max_wml_power". For example, a max of
        // 10 with 3 held shows 7.
        int realBuyCount = ConfigManager.misc.GetInt("max_wml_power") - m_psCtrl.GetInt("wml_power");

        string msg = string.Format(Localization.Get("s_buy_wml_prompt"), buy_res_cfg.GetInt("buy_wml_power"), realBuyCount, buy_wml_power_times).ToString();
		
		UIMgr.instance.ShowOKCancelMessageBox(msg.ToString(), delegate ()
		                                      {
			// cb is called whenever the request callback runs, whatever the error argument holds.
			GlobalManager.requestMgr.Request("/vip/buyWmlPower", new JsonTree(), delegate (string url, JsonTree req, string error, JsonTree ret)
			{
				if (cb != null)
				{
					cb();
				}
			});
		}, null);
	}


    public void ShowBuyStaminaMessageBox()
    {
        UIMgr.instance.ShowMessageBox("s_buy_stamina_tip", MessageBoxMode.OK_CANCEL, (e) =>
            {
                // Only button index "1" goes on to BuyStamina; any other button closes the box
                // without a purchase.
                if (e.GetString("btnIndex") == "1")
                {
                    BuyStamina();
                }
            });
    }


    public void BuyResetBloodBattleTimes(EventDelegate.Callback cb)
    {
        if (buy_reset_blood_battle_times >= max_buy_reset_blood_battle_times)
        {
            UIMgr.instance.ShowMessage("s_buy_times_used_up");
            return;
        }


        JsonTree buy_res_cfg = GetBuyResourceCfg(buy_reset_blood_battle_times);
        string msg = string.Format(Localization.Get("s_buy_reset_blood_battle_times_prompt"), buy_res_cfg.GetInt("buy_reset_blood_battle"), buy_reset_blood_battle_times);

        UIMgr.instance.ShowOKCancelMessageBox(msg, delegate ()
        { 
            GlobalManager.requestMgr.Request("/vip/buyResetBloodBattleTimes", new JsonTree(), delegate (string url,JsonTree req,string error,JsonTree ret)
			{
				if (cb != null)
				{
					cb();
				}
			});
        }, null);
    }

    int __CalulateBuyMoneyCount()
    {
        JsonTree formula = ConfigManager.formula;
        float factor_1 = formula.GetFloat("buy_money_factor_1");
        float factor_2 = formula.GetFloat("buy_money_factor_2");
        float factor_3 = formula.GetFloat("buy_money_factor_3");
        // level / factor_2 is float division because the factors are floats. For example, factor_1
        // 1000, factor_2 10, factor_3 5, level 20 and 2 purchases give 1000 × 3 × 1.4 = 4200.
        float buyMoney = factor_1 * (1f + level / factor_2) * (1f + buy_money_times / factor_3);
        
		return System.Convert.ToInt32(buyMoney);
    }


	/// <summary>
	/// Base amount plus nation bonus. GetNationAddMoneyCount recomputes the same base and returns
	/// only the bonus, so the two agree while level and purchase count are unchanged.
	/// </summary>
	public int CalulateBuyMoneyCount()
	{
		int baseCount = __CalulateBuyMoneyCount();

		int moneyAdd = System.Convert.ToInt32(m_nationCtrl.moneyAddPercent * baseCount);

		return baseCount + moneyAdd;
	}

    public int GetNationAddMoneyCount()
    {
        int baseCount = __CalulateBuyMoneyCount();
        int moneyAdd = System.Convert.ToInt32(m_nationCtrl.moneyAddPercent * baseCount);
        return moneyAdd;
    }

	public void ExecuteAction(JsonTree action)
	{
		StartCoroutine(ExecuteActionAsync(action));
	}

	/// <summary>
	/// "open_ui" takes priority over "cmd", and an unknown or empty cmd does nothing. Each branch
	/// waits for the coroutine it starts, so ExecuteActionAsync finishes only when that step
	/// completes.
	/// </summary>
	public IEnumerator ExecuteActionAsync(JsonTree action)
	{
		string open_ui = action.GetString("open_ui");
		if (!string.IsNullOrEmpty(open_ui))
		{
			yield return StartCoroutine(UIMgr.instance.ShowUIAsync(open_ui, action));
		}
		else
		{
			string cmd = action.GetString("cmd");
			if(!string.IsNullOrEmpty(cmd))
			{
				switch(cmd)
				{
				case "explore":
                    yield return StartCoroutine(GlobalManager.main_actor.GetExploreController().EnterExploreAsync());
					break;
				case "shop":
					yield return StartCoroutine(UIShop.ShowShopAsync(action.GetString("param_1")));
					break;
				case "level":
					yield return StartCoroutine(GlobalManager.main_actor.GetMainlineController().ShowLevelUIAsync(action.GetString("param_1")));
					break;
				}
			}
		}
	}

    /// <summary>
    /// Sums the combat power of every entry the hero controller enumerates, and returns 0 when
    /// there are none.
    /// </summary>
    public int GetTeamCombatPower()
    {
        int combatPower = 0;
        foreach (JsonTree hero_grid in m_heroCtrl)
        {
            combatPower += HeroController.GetCombatPower(hero_grid);
        }
        return combatPower;
    }
}
