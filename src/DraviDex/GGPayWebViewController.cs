/*
 * Shows GGPay's payment page in a UniWebView and hands control back when the user closes it. Load
 * sets the URL, toolbar and a bottom inset. The view is shown only after a successful load, and
 * closing it triggers GGPay.DoRequestDLPResult.
 */
using UnityEngine;


namespace DraviDex {
public class GGPayWebViewController : MonoBehaviour {
	public UniWebView	webview;
	public GGPay 		gg_pay;
	public bool			enable_ctrl;

	public void Load(string url, bool enable_ctrl = false) {
		Debug.Log("Webview...");
		webview.url = url;
		webview.Load();
		webview.HideToolBar(false);
		webview.toolBarShow = true;
		webview.bouncesEnable = true;
		this.enable_ctrl = enable_ctrl;
		
		if(ViewController.isPortrait()){
			// The bottom inset is 5% of screen height in portrait and 7.5% in landscape; on a
			// 1920-pixel-tall screen that is 96 or 144 pixels.
			webview.insets = new UniWebViewEdgeInsets(0, 0, (int)(Screen.height*0.05f), 0);
		}else{
			webview.insets = new UniWebViewEdgeInsets(0, 0, (int)(Screen.height*0.075f), 0);
		}
	}
	
	/// <summary>
	/// Handlers are added on enable and removed on disable, so enabling the component repeatedly
	/// does not attach them twice.
	/// </summary>
	void OnEnable() {
		webview.OnLoadComplete += OnLoadComplete;
		webview.OnLoadBegin += HandleOnLoadBegin;
		webview.OnWebViewShouldClose += HandleOnWebViewShouldClose;
	}
	
	void OnDisable() {
		webview.OnLoadComplete -= OnLoadComplete;
		webview.OnLoadBegin -= HandleOnLoadBegin;
		webview.OnWebViewShouldClose -= HandleOnWebViewShouldClose;
	}

	/// <summary>
	/// Starts the result query, hides the toolbar and the view itself, and answers false to the
	/// close request.
	/// </summary>
	bool HandleOnWebViewShouldClose (UniWebView webView) {
		GGPay.instance.DoRequestDLPResult();
		webView.HideToolBar(true);
		webview.Hide();
		return false;
	}
	
	void HandleOnLoadBegin (UniWebView webView, string loadingUrl) {

	}

	private void OnLoadComplete(UniWebView webView, bool success, string errorMessage) {
		if (success) {
			webView.ShowToolBar(true);
			webView.Show();
			
		} else {
			Debug.LogError("Something wrong in webview loading: " + errorMessage);
		}
	}
}
}
