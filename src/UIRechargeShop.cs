/*
 * Shows the recharge shop: the player's VIP level, progress toward the next level, and a panel
 * that switches between purchasable items and the rights of a chosen VIP level. OnShow registers a
 * listener on the recharge_diamond property and runs UpdateUI. UpdateUI refreshes the header and
 * resets the panel to the purchase view through SetShowRule(false). SetShowRule either builds the
 * rule list for m_curVipLevel or refreshes the SKU list and the VIP package list. m_showRule
 * remembers which view is shown, so the vip_rights button can flip it.
 */
using UnityEngine;using System;using System.Collections.Generic;using System.Text;

public class UIRechargeShop : XUI {
	/// <summary>
	/// True while the VIP rights panel is shown, false while the purchase panel is shown.
	/// </summary>
	private bool m_showRule;
	/// <summary>
	/// Level whose rights are shown; it starts at the player's level and is moved one step at a
	/// time by the prev and next buttons.
	/// </summary>
	private int m_curVipLevel;

	private UIRechargeShop() {
		modal = MODAL_TYPE.MODAL_WITH_DARK;
	}

	protected override void OnStart() {
		try {
			base.OnStart();
		} catch(Exception ex) {
			GlobalManager.LogException(ex);
		}
	}

	protected override void OnShow(XEvent e) {
		try {
			base.OnShow(e);
			var player = GlobalManager.main_actor.GetPropController();
			// When recharged diamonds change while the screen is active, the whole UI is rebuilt,
			// which also returns the panel to the purchase view.
			player.SetPropertyChangeEventListener("recharge_diamond", this, delegate(XEvent ev) {
				if(IsActive()) {
					UpdateUI();
				}
			});
			UpdateUI();
		} catch(Exception ex) {
			GlobalManager.LogException(ex);
		}
	}

	private void UpdateUI() {
		var player = GlobalManager.main_actor.GetPropController();
		var vips = ConfigManager.GetConfig("vip");
		var cur_vip = player.GetInt("vip_level");
		var next_vip = player.GetInt("vip_level") + 1;
		// The next level's entry is looked up with its level number as a string key; a missing
		// entry means the player is already at the top level.
		var next = vips.GetSubJsonTree("" + next_vip);
		xLabel("cur_vip").text = "" + cur_vip;
		if(next == null) {
			xLabel("next_vip").text = "";
			var icon_next = gameObject.FindSubObjectRecursive("IconNext");
			icon_next.SetActive(false);

			var max_vip = gameObject.FindSubObjectRecursive("maxVip");
			max_vip.SetActive(true);

			// At the top level there is no target, so the label shows only the recharged total and
			// the slider is full.
			xLabel("vip_progress").text = player.GetString("recharge_diamond");
			xWidget<UISlider>("vip_progress").value = 1f;
		} else {
			var icon_next = gameObject.FindSubObjectRecursive("IconNext");
			icon_next.SetActive(true);
			
			var max_vip = gameObject.FindSubObjectRecursive("maxVip");
			max_vip.SetActive(false);

			xLabel("next_vip").text = "" + next_vip;
			xLabel("vip_progress").text = "" + player.GetInt("recharge_diamond") + "/" + next.GetInt("diamond");
			// The float cast avoids integer division: 150 recharged against 300 needed gives 0.5
			// rather than 0.
			xWidget<UISlider>("vip_progress").value = (float)player.GetInt("recharge_diamond") / next.GetInt("diamond");
		}
		// The listener is reassigned on every refresh, and each press flips between the two views.
		NGUIEx.SetListener(xButton("vip_rights"), ()=>{
			SetShowRule(!m_showRule);
		});

		SetShowRule(false);
	}

	private void SetShowRule(bool b) {
		m_showRule = b;
		if(m_showRule) {
			// 显示vip权限面板
			xLabel("vip_rights").SetTextKey("s_recharge");
			// Browsing always restarts from the player's current VIP level.
			m_curVipLevel = GlobalManager.main_actor.GetMainActorController().vip_level;
			UpdateRule();
		} else {
			// 显示充值面板
			xLabel("vip_rights").SetTextKey("s_vip_rights");
			UpdateInventory();
			UpdatePackageUI();
		}
	}

	private void UpdateRule() {
		var player = GlobalManager.main_actor.GetMainActorController();
		// UpdateInventory passes inventory_area to the same switch object; the object returned
		// here is the root for the lookups below.
		var root = xSubObject("switch").MutualActivate("vip_rule_area");
		root.GetWidget<UILabel>("cur_vip_title").text = string.Format(Localization.Get("s_vip_right_title"), m_curVipLevel);

		// The prev and next buttons keep browsing within 0 to max_vip_level. Each press changes
		// the level by one and rebuilds this panel, which reassigns the listeners.
		if(m_curVipLevel == 0) {
			root.FindSubObject("prev_vip_btn").SetActive(false);
		} else {
			var prev_vip_btn = root.FindSubObject("prev_vip_btn");
			prev_vip_btn.SetActive(true);
			NGUIEx.SetListener(root.GetWidget<UIButton>("prev_vip_btn"), ()=>{
				m_curVipLevel--;
				UpdateRule();
			});
		}
		if(m_curVipLevel >= player.max_vip_level) {
			root.FindSubObject("next_vip_btn").SetActive(false);
		} else {
			root.FindSubObject("next_vip_btn").SetActive(true);
			NGUIEx.SetListener(root.GetWidget<UIButton>("next_vip_btn"), ()=>{
				m_curVipLevel++;
				UpdateRule();
			});
		}

		var layout = root.GetWidget<XLayout>("vip_rule_desc");
		// The layout is cleared and rebuilt on each call, so browsing between levels does not
		// stack rows.
		layout.Clear();
		layout.SetCSSTag("vip_rule_desc");
		layout.auto_adjust_size = false;
		var cfg = ConfigManager.GetConfig("vip", m_curVipLevel);
		var buff = new StringBuilder();
		// Up to three free-text rows come from open_desc_1 to open_desc_3. An empty or absent key
		// skips its row, so a level with only open_desc_2 shows one such row.
		for(int i = 1; i <= 3; i++) {
			var open_key = cfg.GetString("open_desc_" + i);
			if(string.IsNullOrEmpty(open_key))
				continue;
			var line = layout.AddHorizontal().SetCSSTag("vip_rule_desc_line");
			line.AddHorizontal().AddText(Localization.Get(open_key));
		}
		// The remaining rows are fixed; each pairs a localized title with this level's raw value
		// string from the vip config.
		var battle_line = layout.AddHorizontal().SetCSSTag("vip_rule_desc_line");
		battle_line.AddHorizontal().SetCSSTag("vip_rule_desc_title").AddText(Localization.Get("s_vip_buy_stamina_times"));
		battle_line.AddHorizontal().SetCSSTag("vip_rule_desc_value").AddText(cfg.GetString("buy_stamina_times"));
		
		var aciton_line = layout.AddHorizontal().SetCSSTag("vip_rule_desc_line");
		aciton_line.AddHorizontal().SetCSSTag("vip_rule_desc_title").AddText(Localization.Get("s_vip_buy_energy_times"));
		aciton_line.AddHorizontal().SetCSSTag("vip_rule_desc_value").AddText(cfg.GetString("buy_energy_times"));

		var money_line = layout.AddHorizontal().SetCSSTag("vip_rule_desc_line");
		money_line.AddHorizontal().SetCSSTag("vip_rule_desc_title").AddText(Localization.Get("s_vip_buy_money_times"));
		money_line.AddHorizontal().SetCSSTag("vip_rule_desc_value").AddText(cfg.GetString("buy_money_times"));

		var sweep_line = layout.AddHorizontal().SetCSSTag("vip_rule_desc_line");
		sweep_line.AddHorizontal().SetCSSTag("vip_rule_desc_title").AddText(Localization.Get("s_vip_sweep_item_count"));
		sweep_line.AddHorizontal().SetCSSTag("vip_rule_desc_value").AddText(cfg.GetString("sweep_item_count"));

		var add_sp_line = layout.AddHorizontal().SetCSSTag("vip_rule_desc_line");
		add_sp_line.AddHorizontal().SetCSSTag("vip_rule_desc_title").AddText(Localization.Get("s_vip_buy_skill_point_times"));
		add_sp_line.AddHorizontal().SetCSSTag("vip_rule_desc_value").AddText(cfg.GetString("buy_sp_times"));

		var arena_line = layout.AddHorizontal().SetCSSTag("vip_rule_desc_line");
		arena_line.AddHorizontal().SetCSSTag("vip_rule_desc_title").AddText(Localization.Get("s_vip_buy_arena_times"));
		arena_line.AddHorizontal().SetCSSTag("vip_rule_desc_value").AddText(cfg.GetString("buy_arena_times"));

		var twm_line = layout.AddHorizontal().SetCSSTag("vip_rule_desc_line");
		twm_line.AddHorizontal().SetCSSTag("vip_rule_desc_title").AddText(Localization.Get("s_vip_buy_twm_times"));
		twm_line.AddHorizontal().SetCSSTag("vip_rule_desc_value").AddText(cfg.GetString("buy_twm_times"));

		var mainline_line = layout.AddHorizontal().SetCSSTag("vip_rule_desc_line");
		mainline_line.AddHorizontal().SetCSSTag("vip_rule_desc_title").AddText(Localization.Get("s_reset_mainline_boss_level_times"));
		mainline_line.AddHorizontal().SetCSSTag("vip_rule_desc_value").AddText(cfg.GetString("reset_mainline_boss_level_times"));
		
		var blood_line = layout.AddHorizontal().SetCSSTag("vip_rule_desc_line");
		blood_line.AddHorizontal().SetCSSTag("vip_rule_desc_title").AddText(Localization.Get("s_buy_reset_blood_battle_times"));
		blood_line.AddHorizontal().SetCSSTag("vip_rule_desc_value").AddText(cfg.GetString("buy_reset_blood_battle_times"));

		var wml_line = layout.AddHorizontal().SetCSSTag("vip_rule_desc_line");
		wml_line.AddHorizontal().SetCSSTag("vip_rule_desc_title").AddText(Localization.Get("s_buy_wml_power_times"));
		wml_line.AddHorizontal().SetCSSTag("vip_rule_desc_value").AddText(cfg.GetString("buy_wml_power_times"));

		layout.Layout();

		// The scroll view is reset after the layout so the rebuilt content is shown from its reset
		// position.
		gameObject.GetWidget<UIScrollView>("rule_detail").ResetPosition();
	}

	private void UpdateInventory() {
		var player = GlobalManager.main_actor.GetPropController();
		var root = xSubObject("switch").MutualActivate("inventory_area");

		// The list is sized to the active SKUs before the loop, and index walks it in step with
		// the foreach.
		var inventory = PayController.GetActiveSkuList();
		var inventoryList = xWidget<XList>("inventory");
		inventoryList.Resize(inventory.Count);
		int index = 0;

		// The alternative payment button is changed only when the server config has
		// more_pay_options; without it, the button keeps its current state. It is shown on Android
		// or iOS when the matching support flag is set, and it requests a payment with an empty
		// tree.
		var more_pay_options = ResourceManager.serverConfig.GetSubJsonTree("more_pay_options");
		if(more_pay_options != null) {
			var is_android_enable = Application.platform == RuntimePlatform.Android && more_pay_options.GetBool("support_android");
			var is_ios_diable = Application.platform == RuntimePlatform.IPhonePlayer && more_pay_options.GetBool("support_ios");
			if(is_android_enable || is_ios_diable) {
				var alt_payment = xSubObject("alt_payment");
				alt_payment.SetActive(true);
				NGUIEx.SetListener(alt_payment.GetComponent<UIButton>(), ()=>{
					GlobalManager.main_actor.GetPayController().RequestPay(JsonTree.Create());
				});
			} else {
				var alt_payment = xSubObject("alt_payment");
				alt_payment.SetActive(false);
			}
		}

		foreach(var sku in inventory) {
			var item = inventoryList[index++];
			item.GetWidget<UISprite>("item_icon").SetSpriteName(sku.GetString("icon"));
			item.GetWidget<UILabel>("money_count").text = " X " + sku.GetString("diamond");
			var gift_plan = sku.GetString("gift_plan");
			var gift_plan_config = ConfigManager.GetConfig("gift_plan", gift_plan);
			var extra_area = item.gameObject.FindSubObject("extra_area");
			// A SKU counts as a gift plan when its gift_plan value names an entry in the gift_plan
			// config.
			item.gameObject.FindSubObjectRecursive("gift_plan").SetActive(gift_plan_config != null);
			var is_recommand = sku.GetBool("recommend");
			var extra_info = item.gameObject.FindSubObjectRecursive("extra_info");
			if(is_recommand) {
				extra_info.SetActive(true);
				extra_info.GetComponentInChildren<UILabel>().SetTextKey("s_btn_recommend");
			} else {
				extra_info.SetActive(false);
			}
			if(gift_plan_config != null) {
				var gift_plan_desc = extra_area.MutualActivate("gift_plan_desc");
				gift_plan_desc.GetComponentInChildren<UILabel>().SetTextKey(gift_plan_config.GetString("name"));
			} else {
				// Without a gift plan, bonus text appears only when gift_diamond is positive and
				// the player has no history for this SKU id, or that history's times is 0.
				// Otherwise the text is emptied and the recommend tag is hidden too.
				var gift_money_area = extra_area.MutualActivate("gift_money_area");
				var needShow = false;
				if(sku.GetInt("gift_diamond") > 0) {
					var history = player.GetSubJsonTree("pay.history." + sku.GetString("id"));
					if(history == null || history.GetInt("times") == 0) {
						needShow = true;
					}
				}
				if(needShow) {
					gift_money_area.GetWidget<UILabel>("gift_desc").text = string.Format(Localization.Get("s_give_as_gift"), sku.GetInt("gift_diamond"));
				} else {
					gift_money_area.GetWidget<UILabel>("gift_desc").text = "";
					extra_info.SetActive(false);
				}
			}
			var priceRoot = item.gameObject.FindSubObjectRecursive("recharge_value");
			// A non-empty show_price replaces the unit and price, which are otherwise joined by a
			// space.
			if(!string.IsNullOrEmpty(sku.GetString("show_price"))) {
				priceRoot.GetWidget<UILabel>("value").text = sku.GetString("show_price");
			} else {
				priceRoot.GetWidget<UILabel>("value").text = sku.GetString("unit") + " " + sku.GetString("price");
			}
			// 礼包模式特有
			var btn = item.GetComponent<UIButton>();
			if(gift_plan_config != null) {
				// A gift plan with days remaining is shown as bought, with its button disabled and
				// its recommend tag hidden. For other SKUs the button's enabled state is left as
				// it is.
				var remainingDay = GlobalManager.main_actor.GetPayController().GetGiftPlanRemainingDays(gift_plan);
				if(remainingDay > 0) {
					btn.isEnabled = false;
					item.gameObject.FindSubObject("bought").SetActive(true);
					extra_info.SetActive(false);
				} else {
					item.gameObject.FindSubObject("bought").SetActive(false);
					btn.isEnabled = true;
				}
			} else {
				item.gameObject.FindSubObject("bought").SetActive(false);
			}
			// A purchase listener is attached only to enabled buttons, and the SKU tree itself is
			// sent with the pay request.
			if(btn.isEnabled) {
				NGUIEx.SetListener(btn, ()=>{
					GlobalManager.main_actor.GetPayController().RequestPay(sku);
				});
			}
		}
	}

	public static void Show() {
		UIMgr.instance.ShowUI("RechargeShopUI");
	}

	private void UpdatePackageUI() {
		var root = xSubObject("package_ui");
		var packageList = GetPackageList();
		// With no packages the whole package area is hidden and nothing else is filled in.
		if(packageList.Count == 0) {
			root.SetActive(false);
			return;
		} else {
			root.SetActive(true);
		}
		var package_list = root.GetWidget<XList>("package_list");
		package_list.Resize(packageList.Count);
		for(int i = 0; i < package_list.count; i++) {
			var package = packageList[i];
			var item = package_list[i];
			var title = string.Format(Localization.Get("s_vip_package_name"), package.GetInt("level"));
			item.GetWidget<UILabel>("title").text = title;
			item.GetWidget<UISprite>("package_icon").spriteName = package.GetString("package_icon");
			// The discount uses integer arithmetic. Current 30 against original 100 gives 100 -
			// 3000/100 = 70%; current 33 against 70 gives 100 - 3300/70 = 100 - 47 = 53%. The
			// original price must be nonzero.
			item.GetWidget<UILabel>("name_area/discount/val").text = "" + (100 - (package.GetInt("package_cur_price") * 100 / package.GetInt("package_orig_price"))) + "%";
			item.GetWidget<UILabel>("orig_price/value").text = package.GetString("package_orig_price");
			item.GetWidget<UILabel>("cur_price/value").text = package.GetString("package_cur_price");
			// Clicking a package opens the buy dialog with that level's config tree.
			NGUIEx.SetListener(item.gameObject, ()=>{
				UIBuyVipPackage.ShowBuyUI(package);
			});
		}
		package_list.UpdateScroll();
	}

	private List<JsonTree> GetPackageList() {
		var ret = new List<JsonTree>();
		var player = GlobalManager.main_actor.GetMainActorController();
		var vip_info = GlobalManager.main_actor.GetPropController().GetSubJsonTree("vip");
		var packages = vip_info.GetSubJsonTree("package");
		// At most four packages are returned, in the vip config's enumeration order.
		var max_count = 4;
		var count = 0;
		// If the player's vip tree has no package entry, the list stays empty. Otherwise a level
		// is listed when its config has a package_item_list and its key is not already under the
		// player's package tree.
		if(packages != null) {
			var vips = ConfigManager.GetConfig("vip");
			foreach(var vip in vips) {
				var level = vip.Value as JsonTree;
				if(string.IsNullOrEmpty(level.GetString("package_item_list")))
					continue;
				if(packages.GetSubJsonTree(vip.Key) != null)
					continue;
				ret.Add(level);
				count++;
				if(count >= max_count)
					break;
			}
		}
		return ret;
	}
}
