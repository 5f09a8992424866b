/*
 * On click, hides the controller's webview, calls GGPay Open(0) and clears its loading state, with
 * no loading check first.
 */
using UnityEngine;

namespace DraviDex {
	public class GGPayDoCloseWebview : MonoBehaviour {
		public GGPayWebViewController ctrl;

		public GGPayDoCloseWebview() {
		}

		void OnMouseDown() {
			ctrl.webview.Hide();
			GGPay.instance.Open(0);
			GGPay.instance.Loading(false);
		}
	}
}
