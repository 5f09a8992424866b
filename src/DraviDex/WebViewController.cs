/*
 * Shows web pages in a UniWebView for the GG platform and watches them for the end of a login
 * flow. Load creates the view on first use, subscribes the handlers and starts loading with the
 * loader shown. OnLoadComplete then shows the page, or hides the loader on failure.
 * HandleOnLoadBegin passes the returned code and token to the platform's handling coroutine, or
 * steps back when permission was denied.
 */
using UnityEngine;
using System;

namespace DraviDex
{ 
	public class WebViewController : MonoBehaviour {
	    public UniWebView webview;
	    public GG platform;
	    public bool enable_ctrl;
	    public GameObject webview_pref;

        public void Load(string url, bool enable_ctrl = false)
        {
            if (webview == null)
            {
                Debug.Log("Webviwe == null");
                Transform new_website = ((GameObject)Instantiate(webview_pref)).transform;
                new_website.parent = transform;
                webview = new_website.GetComponent<UniWebView>();
                // OnEnable already ran while webview was null, so it is called again here to
                // subscribe the new view's events.
                if (isActiveAndEnabled) OnEnable();
            }

            platform = GG.instance;
	        platform.Loading();
	        webview.url = url;
	        webview.Load();
	        webview.HideToolBar(false);
	        webview.toolBarShow = true;
	        this.enable_ctrl = enable_ctrl;
	    }

	    void OnEnable() {
	        if (webview == null) return;
	        webview.OnLoadComplete += OnLoadComplete;
	        webview.OnLoadBegin += HandleOnLoadBegin;
	        webview.OnWebViewShouldClose += HandleOnWebViewShouldClose;
	    }
	    
	    void OnDisable() {
	        if (webview == null) return;
	        webview.OnLoadComplete -= OnLoadComplete;
	        webview.OnLoadBegin -= HandleOnLoadBegin;
	        webview.OnWebViewShouldClose -= HandleOnWebViewShouldClose;
	    }

        /// <summary>
        /// Hides the toolbar, the view and the loader itself, then returns false.
        /// </summary>
        bool HandleOnWebViewShouldClose(UniWebView webView)
        {
            platform.Loading(false);
            webView.HideToolBar(true);
            webview.Hide();
            return false;
        }

        void HandleOnLoadBegin(UniWebView webView, string loadingUrl) {
            string format_url = "http://auth.login.example/Authenticate_V3/TheEnd.aspx?";
            
            // Expects code= first and FBATcode= second, because each value is taken by removing
            // that prefix's length from the first two parameters. Example: code=ab&FBATcode=xy#_=_
            // yields app_code ab and FBAT xy.
            if (loadingUrl.StartsWith(format_url, StringComparison.Ordinal))
            {
                string get_str = loadingUrl;

                get_str = get_str.Remove(0, format_url.Length);

                string[] param_str = get_str.Split('&');

                format_url = "code=";
                string app_code_escape_str = param_str[0].Remove(0, format_url.Length);

                format_url = "FBATcode=";
                string fbat_escape_str = param_str[1].Remove(0, format_url.Length);

                webview.Hide();
                // Destroying the view makes Unity's null check on it true, so a later Load builds
                // a new one from the prefab.
                Destroy(webView);
                platform.app_code = WWW.UnEscapeURL(app_code_escape_str);
                platform.FBAT = WWW.UnEscapeURL(fbat_escape_str).Replace("#_=_", string.Empty);
                platform.StartCoroutine( platform.HandleCodeAndFBAT() );
                platform.Loading(false);
            }
            else if (loadingUrl.Contains("http://auth.login.example/Authenticate_V3/FacebookGateWay.aspx?error=access_denied"))
            {
            	// deny permission
            	webview.Stop();
            	// Going back returns to the earlier page so the user can grant permission again.
            	webview.GoBack();	// URL back to reauthen
            	platform.Loading(false);
            	platform.Popup("Please allow permission to continue.");
            }
        }

        void OnLoadComplete(UniWebView webView, bool success, string errorMessage) {
            // you get callback when loading process is done
            if (success) {
                // next process is that show our website (API point is UniWebView.Show())
                webView.ShowToolBar(true);
                webView.Show();
            } else {
                Debug.LogError("Something wrong in webview loading: " + errorMessage);
                platform.Loading(false);
            }
        }
	}
}
