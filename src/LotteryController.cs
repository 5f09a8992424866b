/*
 * Tracks free-draw cooldowns for the money and diamond lotteries from the player's "lottery"
 * subtree and sends draw requests. SmartUpdate, run on an interval set in OnStart, updates two
 * guide handle flags while the current state is "City": the diamond flag when its free draw is off
 * cooldown, and the money flag when free draws remain and its cooldown has passed. StartLottery
 * checks money and diamond costs before requesting, then refreshes the UI, the flags and the
 * reward window on reply. Config entry "1" is the money lottery and "2" the diamond one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LotteryController :XActorBehaviour
{
	private GuideController m_guideCtrl;

	private JsonTree m_lottery;


	protected override void OnStart()
	{
		base.OnStart();

		m_lottery = GlobalManager.main_actor.GetPropController().GetSubJsonTree("lottery");
		m_guideCtrl = GlobalManager.main_actor.GetGuideController();
		// Sets the inherited wait interval before the smart update loop starts.
		m_waitInterval = 5f;
		this.StartSmartUpdate();
	}

	protected override void SmartUpdate()
	{
		base.SmartUpdate();
		// Handle flags are updated only while the current state is named "City".
		if (GlobalManager.instance.currentScene != null &&
			GlobalManager.instance.currentState.name != "City")
		{
			return;
		}
		this.CheckIsLotteryNeedHandle();
	}

	private void CheckIsLotteryNeedHandle()
	{
		m_guideCtrl.SetHandleState("actor.lottery.diamond", !this.IsDiamondLotteryInCD());
		m_guideCtrl.SetHandleState("actor.lottery.money", (this.moneyLotteryFreeTimes > 0 && !this.IsMoneyLotteryInCD()));
	}

	/// <summary>
	/// 钻石抽奖是否在CD
	/// </summary>
	/// <returns></returns>
	public bool IsDiamondLotteryInCD()
	{
		// free_cd is in minutes; the draw is in cooldown while at least one second remains, so
		// with free_cd 10 (600 s), 590.5 s elapsed leaves 9.5 and counts as cooldown while 599.5 s
		// leaves 0.5 and does not.
		JsonTree cfg = ConfigManager.GetConfig("lottery", "2");
		DateTime lastTime = this.diamond_lottery.GetTime("free_lottery_time");
		TimeSpan span = GlobalManager.serverTime - lastTime;
		int totalSeconds = cfg.GetInt("free_cd") * 60;
		double leftSeconds = totalSeconds - span.TotalSeconds;
		return (leftSeconds >= 1);
	}

	/// <summary>
	/// 金币抽奖是否在CD
	/// </summary>
	/// <returns></returns>
	public bool IsMoneyLotteryInCD()
	{
		JsonTree cfg = ConfigManager.GetConfig("lottery", "1");
		DateTime lastTime = this.money_lottery.GetTime("free_lottery_time");
		TimeSpan span = GlobalManager.serverTime - lastTime;
		int totalSeconds = cfg.GetInt("free_cd") * 60;
		double leftSeconds = totalSeconds - span.TotalSeconds;
		return (leftSeconds >= 1);
	}

	public void StartLottery(string lottery_id, bool consec_ten)
	{
		JsonTree cfg = ConfigManager.GetConfig("lottery", lottery_id);
		// A zero cost skips that check; a ten-draw costs round(10 × consec_discount × base), so
		// base 100 with discount 0.9 costs 900.
		if (cfg.GetInt("need_money") != 0)
		{
			int need_money = cfg.GetInt("need_money");
			if (consec_ten)
			{
				need_money = Mathf.RoundToInt(10 * cfg.GetFloat("consec_discount") * need_money);
			}
			// A failed money or diamond check returns before any request is sent.
			if (!UIMgr.CheckHaveMoney(need_money))
			{
				return;
			}
		}
		if (cfg.GetInt("need_diamond") != 0)
		{
			int need_diamond = cfg.GetInt("need_diamond");
			if (consec_ten)
			{
				need_diamond = Mathf.RoundToInt(10 * cfg.GetFloat("consec_discount") * need_diamond);
			}
			if (!UIMgr.CheckHaveDiamond(need_diamond))
			{
				return;
			}
		}
		GlobalManager.requestMgr.Request("/lottery/drop", JsonTree.Create("lottery_id", lottery_id, "consec_ten", consec_ten),
											(url, req, error, res) =>
											{
												// On reply the lottery UI and handle flags are
												// refreshed before the reward window opens with the
												// drops and gifts.
												UIMgr.instance.OnEvent("LotteryUI", "UpdateUI", null);
												this.CheckIsLotteryNeedHandle();

												UIBoxReward.OpenBoxRewardUI("lottery", res.GetSubJsonTreeList("drops"), null, JsonTree.Create("lottery_id", lottery_id, "consec_ten", consec_ten, "gifts", res.GetSubJsonTreeList("gifts")));

											}, true);
	}

	public int moneyLotteryFreeTimes
	{
		get
		{
			return this.money_lottery.GetInt("free_times");
		}
	}

	public JsonTree money_lottery
	{
		get
		{
			return this.m_lottery.GetSubJsonTree("money");
		}
	}

	public JsonTree diamond_lottery
	{
		get
		{
			return this.m_lottery.GetSubJsonTree("diamond");
		}
	}

	public List<JsonTree> shenshiList
	{
		get
		{
			List<JsonTree> shenshiList = new List<JsonTree>();
			// Built anew on each access; ids without an "item" config are dropped.
			List<string> shenshiIDs = this.m_lottery.GetStringList("shenshi_ids");
			foreach (var id in shenshiIDs)
			{
				JsonTree shenshi = ConfigManager.GetConfig("item", id);
				if (shenshi == null)
				{
					continue;
				}
				shenshiList.Add(shenshi);
			}
			return shenshiList;
		}
	}
}
