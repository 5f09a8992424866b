/*
 * Lets the player pick a server region from a list passed in together with a callback. OnShow
 * preselects the region whose name equals the one saved under cur_region_server. UpdateUI runs
 * from OnShow and then every frame from Update, redrawing names, ping values, grades and the
 * selection mark. Clicking a row makes it the selection and saves its name. The select button runs
 * the callback only once a region is selected.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIRegionSelect : XUI {
	List<JsonTree> m_region_list;
	EventDelegate.Callback m_cb;
	/// <summary>
	/// Public and static, so it can be read from outside this screen; it is reset to null on each
	/// show.
	/// </summary>
	public static JsonTree selected = null;

	private UIRegionSelect() {
		modal = MODAL_TYPE.MODAL_WITH_DARK;
	}

	protected override void OnStart() {
		base.OnStart();
	}

	protected override void OnShow(XEvent e) {
		base.OnShow(e);
		m_region_list = e.ps.GetObject("region_list") as List<JsonTree>;
		m_cb = e.ps.GetObject("cb") as EventDelegate.Callback;
		selected = null;
		foreach(var region_info in m_region_list) {
			if(PlayerPrefs.GetString("cur_region_server") == region_info.GetString("name")) {
				selected = region_info;
				break;
			}
		}
		UpdateUI();
	}

	/// <summary>
	/// Redrawing every frame keeps the selection mark current after a click, since the click
	/// handler only changes state.
	/// </summary>
	void Update() {
		UpdateUI();
	}

	void UpdateUI() {
		try {
			var region_list = this.xWidget<XList>("region_list");
			region_list.Resize(m_region_list.Count);
			for(int i = 0; i < region_list.count; i++) {
				var item = region_list[i];
				var region = m_region_list[i];
				item.GetWidget<UILabel>("name").SetTextKey(region.GetString("name"));
				var ping_val_int = region.GetInt("ping_val");
				var ping_val_str = string.Empty;
				// A negative ping means no value; it shows --- and is graded slow. Under 2000 is
				// fast and green, under 5000 is normal and yellow, and anything higher is slow and
				// red, so 3500 ms is normal.
				if(ping_val_int >= 0) {
					ping_val_str = string.Format(" {0} ms", ping_val_int);
				} else {
					ping_val_str = "---";
				}
				item.GetWidget<UILabel>("ping_val").text = ping_val_str;
				var ping_grade_str = string.Empty;
				var ping_grade_spr = string.Empty;
				var ping_grade_item = item.GetWidget<UILabel>("ping_grade");
				if(ping_val_int < 0) {
					ping_grade_str = "s_ping_slow";
					ping_grade_spr = "icon_latency_3";
					ping_grade_item.color = Color.red;
				} else if(ping_val_int < 2000) {
					ping_grade_str = "s_ping_fast";
					ping_grade_item.SetTextKey(ping_grade_str);
					ping_grade_item.color = Color.green;
					ping_grade_spr = "icon_latency_1";
				} else if(ping_val_int < 5000) {
					ping_grade_str = "s_ping_normal";
					ping_grade_spr = "icon_latency_2";
					ping_grade_item.color = Color.yellow;
				} else {
					ping_grade_str = "s_ping_slow";
					ping_grade_spr = "icon_latency_3";
					ping_grade_item.color = Color.red;
				}
				item.GetWidget<UILabel>("ping_grade").SetTextKey(ping_grade_str);
				item.GetWidget<UISprite>("icon_latency").spriteName = ping_grade_spr;
				// Selection is matched by reference to the tree in the passed list.
				if(selected == region) {
					item.gameObject.FindSubObject("selected").SetActive(true);
				} else {
					item.gameObject.FindSubObject("selected").SetActive(false);
				}
				NGUIEx.SetListener(item.gameObject.GetComponent<UIButton>(), () => {
					selected = region;
					PlayerPrefs.SetString("cur_region_server", region.GetString("name"));
				});
			}
			NGUIEx.SetListener(xButton("select"), ()=>{
				if(selected == null) {
					UIMgr.instance.ShowMessage("s_select_region_first");
					return;
				}
				m_cb();
			});
		} catch(Exception ex) {
			Debug.LogException(ex);
		}
	}

	public static void Show(List<JsonTree> region_list, EventDelegate.Callback cb) {
		UIMgr.instance.ShowUI("RegionSelectUI", JsonTree.Create("region_list", region_list, "cb", cb));
	}
}
