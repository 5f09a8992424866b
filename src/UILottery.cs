/*
 * Fills a full-screen lottery window with three draws, read from lottery configs "1", "2" and "3",
 * and sets each draw's single and ten-times buttons to start a draw through the lottery
 * controller. OnShow caches the two controllers and the anchors before UpdateUI runs, because the
 * updaters and button callbacks use them. The first two updaters work out the remaining free-draw
 * cooldown from the player's lottery properties and the server time. They start a countdown whose
 * callback reruns the same updater while the window is active. The third draw is hidden below a
 * VIP threshold, and whether it is visible decides which anchor the window moves to.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UILottery : XUI
{
	LotteryController m_lotteryCtrl;
	MainActorController m_actorCtrl;

	GameObject m_anchor2;
	GameObject m_anchor3;

	private UILottery()
	{
		modal = MODAL_TYPE.MODAL_WITH_DARK;
		uiType = XUI.UI_TYPE.FULL_SCREEN;
		isNeedGoBack = true;
	}

	protected override void OnStart()
	{
		try{
			base.OnStart();
		}catch(Exception e){
			GlobalManager.LogException(e);
		}
	}

	protected override void OnShow( XEvent ev )
	{
		try{
			// Controllers are fetched again on every show and before UpdateUI, since the updaters
			// and the draw buttons' callbacks read these fields.
			m_lotteryCtrl = GlobalManager.main_actor.GetLotteryController();
			m_actorCtrl = GlobalManager.main_actor.GetMainActorController();
			base.OnShow( ev );

			UIMgr.instance.ShowUI("SystemBar");

			// Both anchors must be looked up before UpdateUI, which moves the window to one of
			// them.
			m_anchor2 = xSubObject("anchor_2");
			m_anchor3 = xSubObject("anchor_3");
			UpdateUI();
		}catch(Exception e){
			GlobalManager.LogException(e);
		}
	}

	void UpdateUI()
	{
		UpdateMoneyLottery();
		UpdateDiamondLottery();
		UpdateShenshiLottery();

		// UpdateShenshiLottery has already set this object active or inactive from the VIP level,
		// so three visible draws use anchor_3 and two use anchor_2.
		var gShenshi = xSubObject("lottery_shenshi");
		if(gShenshi.activeSelf){
			MoveTo(m_anchor3.GetPosition());
		}else{
			MoveTo(m_anchor2.GetPosition());
		}
	}

	/// <summary>
	/// Looked up again through the prop controller on each access rather than cached, so later
	/// reads see the current property tree.
	/// </summary>
	public JsonTree money_lottery{
		get{
			return GlobalManager.main_actor.GetPropController().GetSubJsonTree("lottery.money");
		}
	}

	public JsonTree diamond_lottery{
		get{
			return GlobalManager.main_actor.GetPropController().GetSubJsonTree("lottery.diamond");
		}
	}

	void UpdateMoneyLottery()
	{
		try{
			var goMoney = xWidget<UIWidget>("lottery_money");
			var cfg = ConfigManager.GetConfig("lottery", "1");
			goMoney.GetWidget<UILabel>("lottery_name").SetTextKey(cfg.GetString("name"));
			goMoney.GetWidget<UILabel>("lottery_desc").SetTextKey(cfg.GetString("desc"));
			goMoney.GetWidget<UILabel>("lbl_money_count_once").text = cfg.GetString("need_currency");
			// The ten-draw price is ten single prices scaled by consec_discount and rounded; for
			// example need_currency 200 and consec_discount 0.9 give 10 * 0.9 * 200 = 1800.
			goMoney.GetWidget<UILabel>("lbl_money_count_ten").text = Math.Round(10*cfg.GetFloat("consec_discount")*cfg.GetInt("need_currency")).ToString();

			var goFreeArea = goMoney.gameObject.FindSubObject("free_area");
			// Zero or a negative count both show the used-up view, and no cooldown is worked out.
			int times = money_lottery.GetInt("free_times");
			if(times <= 0){
				UIMgr.MutualActivate(goFreeArea, "times_used_up");
			}else{
				var goCdArea = UIMgr.MutualActivate(goFreeArea, "cd_area");
				// Remaining cooldown in seconds is free_cd minutes minus the time since the last
				// free draw; free_cd 10 gives 600 s, so a draw 450 s ago leaves 150 s.
				var last_lottery_time = money_lottery.GetTime("free_lottery_time");
				var spanBetween = GlobalManager.serverTime - last_lottery_time;
				var interval = cfg.GetInt("free_cd") * 60;
				var real_cd = interval - spanBetween.TotalSeconds;
				// Anything under one second counts as ready, so a countdown never starts at zero;
				// the ready view shows free_times over the misc maximum and sets the single price
				// label to 0.
				if(real_cd < 1){
					var no_cd = UIMgr.MutualActivate(goCdArea, "no_cd");
					no_cd.GetWidget<UILabel>("free_times").text = times + "/" 
						+ ConfigManager.misc.GetInt("max_lottery_money_free_times");
					goMoney.GetWidget<UILabel>("lbl_money_count_once").text = "0";
				}else{
					var in_cd = UIMgr.MutualActivate(goCdArea, "in_cd");
					// The cast truncates, so 150.7 s counts down from 150; when it ends the
					// section is rebuilt only if the window is still active, which then shows the
					// ready view.
					in_cd.GetWidget<XCountdown>("times_cd").StartCountdown((int)real_cd, XCountdown.MODE.H_M_S, ()=>{
						if(IsActive()){
							UpdateMoneyLottery();
						}
					});
				}
			}

			// Listeners are set again on each run of this method; the second argument true picks
			// the ten-times draw.
			goMoney.GetWidget<UIButton>("buy").SetListener(()=>{
				m_lotteryCtrl.StartLottery("1", false);
			});

			goMoney.GetWidget<UIButton>("buy_ten").SetListener(()=>{
				m_lotteryCtrl.StartLottery("1", true);
			});
		}catch(Exception e){
			GlobalManager.LogException(e);
		}
	}

	void UpdateDiamondLottery()
	{
		try{
			var goMoney = xWidget<UIWidget>("lottery_diamond");
			var cfg = ConfigManager.GetConfig("lottery", "2");
			goMoney.GetWidget<UILabel>("lottery_name").SetTextKey(cfg.GetString("name"));
			goMoney.GetWidget<UILabel>("lottery_desc").SetTextKey(cfg.GetString("desc"));
			goMoney.GetWidget<UILabel>("lbl_money_count_once").text = cfg.GetString("need_currency");
			goMoney.GetWidget<UILabel>("lbl_money_count_ten").text = Math.Round(10*cfg.GetFloat("consec_discount")*cfg.GetInt("need_currency")).ToString();

			// The first-draw tip shows only while the diamond draw count is exactly zero.
			goMoney.gameObject.FindSubObject("first_lottery_tip").SetActive(diamond_lottery.GetInt("times") == 0);
			var goFreeArea = goMoney.gameObject.FindSubObject("free_area");
			// Unlike the money draw there is no free-times check here; only the cooldown decides
			// between the ready view and the countdown.
			var last_lottery_time = diamond_lottery.GetTime("free_lottery_time");
			var spanBetween = GlobalManager.serverTime - last_lottery_time;
			var interval = cfg.GetInt("free_cd") * 60;
			var real_cd = interval - spanBetween.TotalSeconds;
			if(real_cd < 1){
				var no_cd = UIMgr.MutualActivate(goFreeArea, "no_cd");
				goMoney.GetWidget<UILabel>("lbl_money_count_once").text = "0";
			}else{
				var in_cd = UIMgr.MutualActivate(goFreeArea, "in_cd");
				in_cd.GetWidget<XCountdown>("times_cd").StartCountdown((int)real_cd, XCountdown.MODE.H_M_S, ()=>{
					if(IsActive()){
						UpdateDiamondLottery();
					}
				});
			}

			goMoney.GetWidget<UIButton>("buy").SetListener(()=>{
				m_lotteryCtrl.StartLottery("2", false);
			});

			goMoney.GetWidget<UIButton>("buy_ten").SetListener(()=>{
				m_lotteryCtrl.StartLottery("2", true);
			});
		}catch(Exception e){
			GlobalManager.LogException(e);
		}
	}

	void UpdateShenshiLottery()
	{
		try{
			var goShenshi = xSubObject("lottery_shenshi");
			var cfg = ConfigManager.GetConfig("lottery", "3");
			// Below show_vip_level the section is hidden and nothing else is filled, which also
			// makes UpdateUI pick anchor_2.
			if(m_actorCtrl.vip_level < cfg.GetInt("show_vip_level")){
				goShenshi.SetActive(false);
				return;
			}else{
				goShenshi.SetActive(true);
			}
			goShenshi.GetWidget<UILabel>("lottery_name").SetTextKey(cfg.GetString("name"));
			goShenshi.GetWidget<UILabel>("lottery_desc").SetTextKey(cfg.GetString("desc"));
			goShenshi.GetWidget<UILabel>("lbl_money_count_once").text = cfg.GetString("need_currency");
			goShenshi.GetWidget<UILabel>("lbl_money_count_ten").text = Math.Round(10*cfg.GetFloat("consec_discount")*cfg.GetInt("need_currency")).ToString();

			// The box_4 entry is an object config id, and that object's name is shown as the hero
			// description.
			var hero = cfg.GetString("box_4");
			var hero_cfg = ConfigManager.GetConfig("object", hero);
			goShenshi.GetWidget<UILabel>("lottery_hero_desc").SetTextKey(hero_cfg.GetString("name"));

			GameObject goMask = goShenshi.gameObject.FindSubObject("open_tip");
			// This is a second threshold: a player at or above show_vip_level but below vip_level
			// sees the section with both buttons disabled and a tip naming the required level.
			bool enbale = m_actorCtrl.vip_level >= cfg.GetInt("vip_level");
			goMask.SetActive(!enbale);
			if(goMask.activeSelf){
				goMask.GetComponentInChildren<UILabel>().text = string.Format(Localization.Get("s_shenshi_lottery_open_tip"), cfg.GetInt("vip_level")).ToString();
			}

			XList listView = xWidget<XList>("item_list");
			List<JsonTree> jtList = m_lotteryCtrl.shenshiList;
			// The list is sized to the controller's shenshiList, and row i shows entry i.
			listView.Resize(jtList.Count);
			for(int i = 0 ; i < jtList.Count ; i ++){
				var obj = listView[i];
				var item = jtList[i];
				obj.GetComponent<XViewBox>().SetItem(item);
			}

			var btnBuy = goShenshi.GetWidget<UIButton>("buy");
			btnBuy.isEnabled = enbale;
			btnBuy.SetListener(()=>{
				m_lotteryCtrl.StartLottery("3", false);
			});

			var btnBuyTen = goShenshi.GetWidget<UIButton>("buy_ten");
			btnBuyTen.isEnabled = enbale;
			btnBuyTen.SetListener(()=>{
				m_lotteryCtrl.StartLottery("3", true);
			});

		}catch(Exception e){
			GlobalManager.LogException(e);
		}
	}
}
