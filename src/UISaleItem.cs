/*
 * Dialog for selling, using or breaking down a chosen quantity of one item, whose config tree
 * arrives as the show event's parameters. OnShow stores the tree and the item controller, then
 * fills the header, labels and price panels. The confirm button opens a random box for consumables
 * of sub_type 2 and sells through SaleItem for everything else, closing the dialog when the call
 * reports back. A screen click also closes it.
 */
using UnityEngine;
public class UISaleItem : XUI {
	JsonTree m_item;
	ItemController m_itemCtrl;

	private UISaleItem() {
		modal = MODAL_TYPE.MODAL_WITH_DARK;
	}

	protected override void OnStart() {
		base.OnStart();
		NGUIEx.SetListener(xButton("SaleBtn"), () => {
			var type = m_item.GetEnum<ITEM_TYPE>("type");
			var sub_type = m_item.GetString("sub_type");
			var selectNumWidget = this.xWidget<XSelectNumWidget>("SelectNum");
			// Only consumables of sub_type 2 take the random box path; items that get the other
			// use or break-down labels in UpdateTitleDesc still go through SaleItem.
			if(type == ITEM_TYPE.CONSUMABLE && sub_type == "2") {
				m_itemCtrl.OpenRandomBox(m_item.GetString("id"), selectNumWidget.GetNum(), new UIEventCallback(delegate(JsonTree retmsg) {
					UIFlowTip.FlowGetRewards(Vector3.zero, retmsg);
					CloseUI();
				}));
			} else {
				m_itemCtrl.SaleItem(m_item.GetString("id"), selectNumWidget.GetNum(), () => { CloseUI(); });
			}
		});
	}

	protected override void OnShow(XEvent e) {
		base.OnShow(e);
		m_itemCtrl = GlobalManager.main_actor.GetItemController();
		m_item = e.ps;
		UpdateUI();
	}

	void UpdateUI() {
		UpdateHeader();
		UpdateTitleDesc();
		UpdateContent();
	}

	void UpdateHeader() {
		xLabel("EquipName").SetTextKey(m_item.GetString("name"));
		xLabel("ItemCount").text = string.Format(Localization.Get("s_has_item_count"), m_itemCtrl.GetItemCount(m_item.GetString("id")));
		this.xWidget<XViewBox>("Header").SetItem(m_item);
	}

	void UpdateTitleDesc() {
		var singlePriceTitle = gameObject.GetWidget<UILabel>("SinglePriceTitle");
		var selectCountTitle = gameObject.GetWidget<UILabel>("SelectCountTitle");
		var btn_desc = gameObject.GetWidget<UILabel>("SaleBtn");
		var desc_1 = gameObject.GetWidget<UILabel>("TotalPriceTitle");
		var type = m_item.GetEnum<ITEM_TYPE>("type");
		var sub_type = m_item.GetString("sub_type");
		// Label cases are tested in order: random box, other consumables except sub_type 1,
		// equipment of quality 3 or more, then plain sale for the rest, including consumables of
		// sub_type 1.
		if(type == ITEM_TYPE.CONSUMABLE && sub_type == "2") {
			singlePriceTitle.SetTextKey("s_use_single_random_can_get");
			selectCountTitle.SetTextKey("s_select_use_count");
			btn_desc.SetTextKey("s_make_sure_use");
			desc_1.SetTextKey("s_use_single_random_can_get");
		} else if(type == ITEM_TYPE.CONSUMABLE && sub_type != "1") {
			singlePriceTitle.SetTextKey("s_use_single_can_get");
			selectCountTitle.SetTextKey("s_select_use_count");
			btn_desc.SetTextKey("s_make_sure_use");
			desc_1.SetTextKey("s_can_get");
		} else if(type == ITEM_TYPE.EQUIP && m_item.GetInt("quality") >= 3) {
			singlePriceTitle.SetTextKey("s_decompose_can_get");
			selectCountTitle.SetTextKey("s_select_decompose_count");
			btn_desc.SetTextKey("s_make_sure_decompose");
			desc_1.SetTextKey("s_can_get");
		} else {
			singlePriceTitle.SetTextKey("s_selling_price");
			selectCountTitle.SetTextKey("s_select_sale_count");
			btn_desc.SetTextKey("s_make_sure_sale");
			desc_1.SetTextKey("s_can_get");
		}
	}

	void UpdateContent() {
		var Price = gameObject.FindSubObjectRecursive("Price");
		// The unit price panel is shown only for items with can_sale set.
		if(m_item.GetBool("can_sale")) {
			Price.GetComponent<XItemPricePanel>().SetPrice(m_item);
		} else {
			Price.SetActive(false);
		}
		var CurPrice = gameObject.FindSubObjectRecursive("CurPrice");
		var SelectNum = this.xWidget<XSelectNumWidget>("SelectNum");
		// The count can be chosen from 1 up to the number held, and each change redraws the total
		// price panel for that count.
		SelectNum.SetSelectNumWidget(1, m_itemCtrl.GetItemCount(m_item.GetString("id")), new UIEventCallback(delegate(JsonTree e) {
			var number = e.GetInt("num");
			CurPrice.GetComponent<XItemPricePanel>().SetPrice(m_item, number);
		}));
	}

	public static void ShowSaleItemUI(JsonTree item) {
		UIMgr.instance.ShowUI("SaleItemUI", item);
	}

	protected override void OnClickScreen() {
		base.OnClickScreen();
		CloseUI();
	}
}
