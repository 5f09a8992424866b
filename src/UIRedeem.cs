/*
 * Dialog for entering a redeem code. Pressing redeem sends a non-empty code to /activity/redeem,
 * and the response closes the dialog and shows the returned rewards as flowing tips.
 */
using UnityEngine;
public class UIRedeem : XUI {
	private UIRedeem() {
		modal = MODAL_TYPE.MODAL_WITH_DARK;
	}

	protected override void OnStart() {
		base.OnStart();
		NGUIEx.SetListener(xButton("redeem"), ()=>{
			var redeem_code = xWidget<UIInput>("code").value;
			if(string.IsNullOrEmpty(redeem_code))
				return;
			GlobalManager.requestMgr.Request("/activity/redeem", JsonTree.Create("code", redeem_code), delegate(string url, JsonTree req, string error, JsonTree res) {
				CloseUI();
				var rewards = res.GetSubJsonTree("rewards");
				UIFlowTip.FlowGetRewards(Vector3.zero, rewards);
			});
		});
	}

	protected override void OnShow(XEvent e) {
		base.OnShow(e);
		UpdateUI();
	}

	private void UpdateUI() {
	}
}
