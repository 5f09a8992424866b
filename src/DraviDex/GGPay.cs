/*
 * Runs an in-game coin shop: a slide-in panel with pages, a coin wallet balance, and two purchase
 * paths against remote payment services. Open moves the panel onto the GG layer, fetches the
 * balance and starts one of the Page0 to Page2 coroutines by name. Page1 loads price plans into
 * every GGPayCoinItemList, whose items call DeductCoin. Page2 requests a transaction id and opens
 * a web view, and closing that view calls DoRequestDLPResult. Each request signs its parameters
 * with an MD5 over pipe-joined values that end in the app secret, and results go out through the
 * static events and the popup.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace DraviDex{
public class GGPay : MonoBehaviour {
	/// <summary>
	/// Set in Awake, so other classes reach whichever GGPay woke last.
	/// </summary>
	public static GGPay instance;
	public static bool 	use_il2cpp;
	/// <summary>
	/// Holds the balance from the last successful wallet reply; every GGPayBar displays this value.
	/// </summary>
	public static int 	coin_balance;

	//Event

	public delegate void GGPayOpen				();
	public delegate void GGPayClose				();
	public delegate void deductCoinSuccess		(string transaction_id, string reference_id, string charged_amount, string coin_balance, string game_money_amount, string game_currency, string other, string unixtimestamp, string hash_value);
	public delegate void deductCoinFail			(string msg);
	public delegate void dlpSuccess 			(string transaction_id, string reference_id, string payment_code, string price, string currency, string ggcoin_amount, string game_money_amount, string game_currency, string other, string unixtimestamp, string hash_value);
	public delegate void dlpFail				(string msg);
	public delegate void openGoogleIAP			();

	/// <summary>
	/// Raised with the raw string fields of the service replies. Each event is checked for null
	/// before it is raised, so having no subscriber is allowed.
	/// </summary>
	public static event GGPayOpen				didGGPayOpen;
	public static event GGPayClose				didGGPayClose;
	public static event deductCoinSuccess		didDeductCoinSuccess;
	public static event deductCoinFail			didDeductCoinFail;
	public static event dlpSuccess				didDlpSuccess;
	public static event dlpFail					didDlpFail;
	public static event openGoogleIAP			didOpenGoogleIAP;

	public Loader		loader;
	public GGPayPopup 	popup;
	public GGPayWebViewController webview_ctrl;
	
	public Transform 	slider;
	public GameObject[] visual;
	public GameObject[] page;
	/// <summary>
	/// Index of the page being shown. Each PageN coroutine loops while this equals N, so setting a
	/// new page ends the old coroutine on its next frame.
	/// </summary>
	public int			current_page;
	/// <summary>
	/// Set by RequestDLPTransactionID and read by RequestDLPResult, so the result query has to
	/// follow a transaction request.
	/// </summary>
	public string 		transaction_id;
	bool is_open = false;
	
	/// <summary>
	/// Handle to the ViewUpdate loop, so Open can stop the previous loop before starting another;
	/// otherwise two loops would both lerp the slider.
	/// </summary>
	Coroutine update;

	//Button alignment
	public GGPayButtonAligner[] button_aligner;

	void Awake () {
		instance = this;
		is_open = false;
	}

	/// <summary>
	/// Only page_no 0 raises didGGPayOpen, so DoMore reopening at page 2 does not count as a new
	/// opening. The page coroutine is started by name, and only 0, 1 and 2 match a coroutine in
	/// this class.
	/// </summary>
	public void Open (int page_no = 0){
		GG.SetLayerRecursively(this.gameObject,GG.layer);
		// The camera shows only the GG layer, which the whole panel was just moved onto.
		camera.cullingMask = 1 << LayerMask.NameToLayer(GG.layer);
		if(page_no == 0 && didGGPayOpen != null)didGGPayOpen();
		StartCoroutine(GetCoinBalance());

		is_open = true;
		if(update != null)StopCoroutine(update);
		update = StartCoroutine(ViewUpdate());
		
		if(ViewController.isPortrait()){
			visual[0].SetActive(true);
			visual[1].SetActive(false);
		}else{
			visual[0].SetActive(false);
			visual[1].SetActive(true);
		}
		StartCoroutine("Page"+page_no);
	}

	/// <summary>
	/// Close only clears is_open. ViewUpdate then slides the panel down, and the current page stays
	/// active.
	/// </summary>
	public void Close (){
		if(didGGPayClose != null)didGGPayClose();
		is_open = false;

		if(ViewController.isPortrait()){
			visual[0].SetActive(true);
			visual[1].SetActive(false);
		}else{
			visual[0].SetActive(false);
			visual[1].SetActive(true);
		}
	}

	/// <summary>
	/// Flags for the coin, more and google buttons. Page0 passes them to the aligners, so
	/// ShowButton has to be called before Open(0) for the flags to take effect.
	/// </summary>
	bool btn_coin = true, btn_more = true, btn_google = true;
	public void ShowButton (bool coin, bool more, bool google){
		btn_coin 	= coin;
		btn_more 	= more;
		btn_google 	= google;
	}

	/// <summary>
	/// Aligners that are inactive or disabled are skipped and keep whatever layout they already
	/// had.
	/// </summary>
	public void InitButtonAligner(){
		foreach(GGPayButtonAligner each in button_aligner){
			if(each.isActiveAndEnabled){
				each.Init(btn_coin,btn_more,btn_google);
			}
		}
	}

	#region Page

	IEnumerator Page0(){
		current_page = 0;
		SetPage(current_page);
		InitButtonAligner();
		while (current_page == 0){
			yield return 0;
		}
	}

	IEnumerator Page1(){
		current_page = 1;
		SetPage(current_page);

		DoCoin();
		while (current_page == 1){
			yield return 0;
		}
	}
	
	IEnumerator Page2(){
		current_page = 2;
		SetPage(current_page);
		
		// Waits for the transaction request, which opens the web view if it succeeds, and then
		// idles until the page changes.
		yield return StartCoroutine(RequestDLPTransactionID("Unity|Pelnetia"));
		while (current_page == 2){
			yield return 0;
		}
	}

	/// <summary>
	/// The page array holds the portrait pages in its first half and the landscape pages in its
	/// second half. For example, with 6 entries, landscape page 1 is index 1 + 3 = 4.
	/// </summary>
	void SetPage (int current_page){
		foreach(GameObject each in page){
			each.SetActive(false);
		}

		if(ViewController.isPortrait()){
			page[current_page].SetActive(true);
		}else{
			page[current_page + page.Length/2].SetActive(true);
		}
	}
	#endregion

	IEnumerator ViewUpdate () {
		while(true){
			if(is_open){
				// Each frame the slider closes a fraction of the remaining gap, so it eases toward
				// the panel's own position. When closed, it uses the slower rate of 6 and a target
				// 20 units below.
				slider.position = Vector3.Lerp(slider.position,transform.position + Vector3.zero			,9f*Time.deltaTime);
			}else{
				slider.position = Vector3.Lerp(slider.position,transform.position + (Vector3.down*20f)	,6f*Time.deltaTime);
			}
			
			yield return 0;
		}
	}

	/// <summary>
	/// Set both by Loading and by GGPayPopup while the popup is up; GGPayItem ignores taps while it
	/// is true.
	/// </summary>
	public bool is_loading;
	public void Loading (bool is_loading) {
		this.is_loading = is_loading;
		loader.gameObject.SetActive(is_loading);
	}

	public void PopupWithText (string description){
		popup.Pop("This is a kuy.\n You okay?");
	}

	public void DoCoin () {
		StartCoroutine(GetPricePlan());
	}
	
	public void DoMore () {
		Debug.Log("DoMore Clicked");
		Open(2);
	}
	
	public void DoGoogle () {
		if(didOpenGoogleIAP != null)didOpenGoogleIAP();
	}

	public void DoRequestDLPResult () {
		StartCoroutine(RequestDLPResult());
	}

	/// <summary>
	/// Hashes the device id, device name, Unix time and seconds since startup together, so repeated
	/// calls give different reference ids.
	/// </summary>
	public static string GenerateRefID () {
		return GG.GetMD5(SystemInfo.deviceUniqueIdentifier + SystemInfo.deviceName + GG.UnixTimestamp() + Time.realtimeSinceStartup);
	}

	/// <summary>
	/// Posts a JSON body with token, app_id and the MD5 of token|app_id|secret. If resp_msg is
	/// anything other than success, it starts itself again at once, with no delay and no limit.
	/// </summary>
	IEnumerator GetCoinBalance (){
		Debug.Log("4. GetCoinBalance...");

		string hash_param		= GG.instance.token+"|"+GG.instance.app_id+"|"+GG.instance.app_secret;
		string hash_value 		= GG.GetMD5(hash_param);

		string url  = Host("http://paymentapi.coinshop.example/GG_wallet/GG_WalletService.svc/GG_Wallet/GetCoinBalanceAPI");

		JSONClass json = new JSONClass();
		json["token"] 		= GG.instance.token;
		json["app_id"] 		= GG.instance.app_id;
		json["hash_value"] 	= hash_value;

		Debug.Log("URL : "+url);

		Debug.Log("json : "+json.ToString());

		// Giving a body makes this a POST, and the header marks the body as JSON.
		WWW request = new WWW(url, EncodeJSON(json), PostHeader());
		yield return request;
		JSONNode N = JSONNode.Parse(request.text);

		Debug.Log("re json : "+N.ToString());

		if(N["resp_msg"].Value == "success") {
			coin_balance=N["coin_balance"].AsInt;
			UpdateCoin();
		}else{
			StartCoroutine(GetCoinBalance());
		}

	}

	public void UpdateCoin () {
		GGPayBar[] bars = FindObjectsOfType<GGPayBar>();
		foreach (GGPayBar each in bars) {
			each.UpdateCoin();
		}
	}

	/// <summary>
	/// Signs app_id|GGCOIN|timestamp|secret and sends the values as a query string. On success,
	/// every GGPayCoinItemList in the scene builds its items from data; otherwise the remark is
	/// shown in a one-button popup.
	/// </summary>
	IEnumerator GetPricePlan () {
		Loading(true);
		Debug.Log("GetPricePlan...");
		
		string payment_code	= "GGCOIN";
		string unixtimestamp= GG.UnixTimestamp();
		string hash_param	= GG.instance.app_id + "|" + payment_code +"|"+ unixtimestamp +"|"+ GG.instance.app_secret;
		string hash_value 	= GG.GetMD5(hash_param);
		string url 			= GGPay.API.get_price_plan;
		url += "app_id="		+ GG.instance.app_id;
		url += "&payment_code="	+ payment_code;
		url += "&unixtimestamp="+ unixtimestamp;
		url += "&hash_value="	+ hash_value;
		
		Debug.Log("URL : "+url);
		
		WWW request = new WWW(url);
		yield return request;
		JSONNode N 	= JSONNode.Parse(request.text);
		
		Debug.Log("re json :"+N.ToString());
		
		if(N["result"].Value == "true"){			// found price plan
			JSONArray data = N["data"].AsArray;
			GGPayCoinItemList[] list = FindObjectsOfType<GGPayCoinItemList>();
			foreach(GGPayCoinItemList l in list){
				l.Generate(data);
			}
			
			Loading(false);
		}else{
			// found something wrong (popup)
			popup.Pop(N["remark"].Value,true);
			Loading(false);
		}
	}

	/// <summary>
	/// Makes two requests in a row. The deduction returns a transaction_id, which is then signed
	/// with a fresh timestamp to fetch the deduction result. Both failure paths raise
	/// didDeductCoinFail with the remark and show it. The loader stays up until the second reply or
	/// the first failure.
	/// </summary>
	public IEnumerator DeductCoin (string charge_amount, string currency, string game_money_amount, string game_currency, string other = "unity|pelnetia") {
		Loading(true);
		Debug.Log("DeductCoin...");
		
		string reference_id	= GenerateRefID();
		string unixtimestamp= GG.UnixTimestamp();
		
		// The IP has to be known before hashing, because it is part of both the hash and the
		// query. UpdateIP does not finish until it has one.
		yield return StartCoroutine(UpdateIP());
		
		// The hash lists the same values in the same order as the query below, and the secret is
		// appended only to the hash.
		string hash_param	= GG.instance.token + "|" + GG.instance.app_id + "|" + reference_id +"|" + charge_amount +"|"+ game_money_amount +"|"+ game_currency +"|"+ other+ "|" + unixtimestamp +"|"+ GG.instance.ip_address +"|"+ GG.instance.app_secret;
		string hash_value 	= GG.GetMD5(hash_param);

		string url 			= GGPay.API.deduct_coin;
		url += "token="			+ GG.instance.token;
		url += "&app_id="		+ GG.instance.app_id;
		url += "&reference_id="	+ reference_id;
		url += "&charge_amount="+ charge_amount;
		url += "&game_money_amount="+ game_money_amount;
		url += "&game_currency="+ game_currency;
		url += "&other="		+ other;
		url += "&unixtimestamp="+ unixtimestamp;
		url += "&ipaddress="	+ GG.instance.ip_address;
		url += "&hash_value="	+ hash_value;
		
		Debug.Log("URL : "+url);

		WWW request = new WWW(url);
		yield return request;
		JSONNode N = JSONNode.Parse(request.text);
		
		Debug.Log("re json :"+N.ToString());
		
		if(N["result"].Value == "true"){	//Request success

			Debug.Log("GetDeductCoinResult...");
			
			unixtimestamp	= GG.UnixTimestamp();
			hash_param		= GG.instance.app_id+"|"+N["data"]["transaction_id"].Value + "|" + unixtimestamp +"|"+ GG.instance.app_secret;
			hash_value 		= GG.GetMD5(hash_param);
			
			url = GGPay.API.get_deduct_coin_result;
			url += "app_id="		+ GG.instance.app_id;
			url += "&transaction_id=" + N["data"]["transaction_id"].Value;
			url += "&unixtimestamp="+ unixtimestamp;
			url += "&hash_value="	+ hash_value;
			
			Debug.Log("URL : "+url);

			request = new WWW(url);
			yield return request;
			N = JSONNode.Parse(request.text);
			
			Debug.Log("re json :"+N.ToString());
			
			if(N["result"].Value == "true"){
				if(didDeductCoinSuccess != null)didDeductCoinSuccess(N["data"]["transaction_id"].Value,
				                                                       N["data"]["reference_id"].Value,
				                                                       N["data"]["charged_amount"].Value,
				                                                       N["data"]["coin_balance"].Value,
				                                                       N["data"]["game_money_amount"].Value,
				                                                       N["data"]["game_currency"].Value,
				                                                       N["data"]["other"].Value,
				                                                       N["data"]["unixtimestamp"].Value,
				                                                       N["data"]["hash_value"].Value);
				
				popup.Pop(N["remark"].Value,true);
				UpdateCoin();
			}else{
				if(didDeductCoinFail != null)didDeductCoinFail(N["remark"].Value);
				popup.Pop(N["remark"].Value,true);
			}
			Loading(false);
		}else{
			if(didDeductCoinFail != null)didDeductCoinFail(N["remark"].Value);

			popup.Pop(N["remark"].Value,true);
			Loading(false);
		}

		// The bars are redrawn from coin_balance whatever the outcome.
		UpdateCoin();
	}
	
	/// <summary>
	/// On success, the transaction_id is stored and a signed payment-page URL is opened in the web
	/// view. The loader is left on, and RequestDLPResult turns it off after the view closes. On
	/// failure, the remark is shown and the loader is cleared.
	/// </summary>
	IEnumerator RequestDLPTransactionID (string other = "") {
		Loading(true);
		Debug.Log("RequestDLPTransactionID...");
		
		string reference_id	= GenerateRefID();
		string unixtimestamp= GG.UnixTimestamp();
		
		yield return StartCoroutine(UpdateIP());
		
		string hash_param	= GG.instance.app_id + "|" + reference_id + "|" + other + "|" + unixtimestamp +"|"+ GG.instance.ip_address +"|"+ GG.instance.app_secret;
		string hash_value 	= GG.GetMD5(hash_param);
		string url 			= GGPay.API.request_dlp_transaction_id;
		url += "app_id="		+ GG.instance.app_id;			
		url += "&reference_id="	+ reference_id;		
		url += "&other="		+ other;			
		url += "&unixtimestamp="+ unixtimestamp;
		url += "&ipaddress="	+ GG.instance.ip_address;
		url += "&hash_value="	+ hash_value;
		
		Debug.Log("URL : "+url);

		WWW request = new WWW(url);
		yield return request;
		JSONNode N = JSONNode.Parse(request.text);
		
		Debug.Log("re json :"+N.ToString());
		
		if(N["result"].Value == "true"){
			//Load request dlp webview
			Debug.Log("transaction_id : "+N["data"]["transaction_id"].Value);
			transaction_id = N["data"]["transaction_id"].Value;
			// The page signature reuses the timestamp of the transaction request.
			hash_param	= GG.instance.app_id + "|" + transaction_id + "|" + unixtimestamp +"|"+ GG.instance.app_secret;
			hash_value 	= GG.GetMD5(hash_param);
			
			url = Host("http://203.0.113.10/platform/requestdlp.php?");
			url +="app_id="			+ GG.instance.app_id;		 
			url +="&transaction_id="+ transaction_id;		
			url +="&unixtimestamp="	+ unixtimestamp;
			url +="&hash_value="	+ hash_value;

			webview_ctrl.Load(url, true);
		}else{
			popup.Pop(N["remark"].Value,true);
			Loading(false);
		}
	}
	
	/// <summary>
	/// Queries the result for the stored transaction_id. On success it raises didDlpSuccess with
	/// eleven reply fields and shows the remark. On failure didDlpFail gets the remark, but the
	/// popup appears only when the remark is exactly Data not found.
	/// </summary>
	IEnumerator RequestDLPResult () {
		Loading(true);

		Debug.Log("RequestDLPResult...");

		string unixtimestamp= GG.UnixTimestamp();
		string hash_param	= GG.instance.app_id + "|" + transaction_id + "|" + unixtimestamp +"|"+ GG.instance.app_secret;
		string hash_value 	= GG.GetMD5(hash_param);
		string url 			= GGPay.API.request_dlp_result;
		url += "app_id="		+ GG.instance.app_id;			
		url += "&transaction_id="	+ transaction_id;		
		url += "&unixtimestamp="+ unixtimestamp;
		url += "&hash_value="	+ hash_value;
		
		Debug.Log("URL : "+url);
		
		WWW request = new WWW(url);
		yield return request;
		JSONNode N = JSONNode.Parse(request.text);

		Debug.Log("re json :"+N.ToString());
		if(N["result"].Value == "true"){
			if(didDlpSuccess != null) didDlpSuccess(N["data"]["transaction_id"].Value,
			                                        N["data"]["reference_id"].Value,
			                                        N["data"]["payment_code"].Value,
			                                        N["data"]["price"].Value,
			                                        N["data"]["currency"].Value,
			                                        N["data"]["ggcoin_amount"].Value,
			                                        N["data"]["game_money_amount"].Value,
			                                        N["data"]["game_currency"].Value,
			                                        N["data"]["other"].Value,
			                                        N["data"]["unixtimestamp"].Value,
			                                        N["data"]["hash_value"].Value);

			popup.Pop(N["remark"].Value,true);

			UpdateCoin();
		}else{
			if(N["remark"] == "Data not found") popup.Pop(N["remark"].Value,true);
			if(didDlpFail != null) didDlpFail(N["remark"].Value);
		}

		Loading(false);
	}

	/// <summary>
	/// Stores the endpoint's reply text in GG.instance.ip_address. On any error it retries at once,
	/// and it finishes only after a success.
	/// </summary>
	IEnumerator UpdateIP () {
		WWW www = new WWW(Host("http://203.0.113.10/platform/getip.php"));
		yield return www;
		if(www.error == null){
			GG.instance.ip_address = www.text;
		}else{
			yield return StartCoroutine(UpdateIP());
		}
	}

	string tmp_hash;

	/// <summary>
	/// Posts GG.GetHashParam(param) and keeps the reply in tmp_hash, retrying on error in the same
	/// way as UpdateIP.
	/// </summary>
	IEnumerator GetHash (string param) {
		WWWForm form = new WWWForm();
		form.AddField("param",GG.GetHashParam(param));

		WWW www = new WWW(Host("http://203.0.113.10/platform/hash.php"),form);
		yield return www;
		if(www.error == null){
			tmp_hash = www.text;

		}else{
			yield return StartCoroutine(GetHash(param));
		}
	}

	public Dictionary<string, string> PostHeader () {
		Dictionary<string, string> item = new Dictionary<string, string>();
		item.Add("Content-Type", "text/json");
		return item;
	}

	public byte[] EncodeJSON(JSONClass c) {
		UTF8Encoding encoding = new UTF8Encoding();
		return encoding.GetBytes(c.ToString());
	}

	// The hosts' base address is a setting (PlayerPrefs "ggpay_base_url"); unset, the URLs stay as written.
	public static string Host (string url) {
		string b = PlayerPrefs.GetString("ggpay_base_url", "");
		return b == "" ? url : b + url.Substring(url.IndexOf('/', 7));
	}

	//Static API Addresses
	static class API {
		/// <summary>
		/// These are initialised once, on first use of API, so a base URL set in PlayerPrefs after
		/// that does not reach them. Each address ends in ? so parameters are appended directly.
		/// </summary>
		public static string get_price_plan 			= Host("http://payment.coinshop.example/payment_gateway/sdkv2/getpriceplan.ashx?");
		public static string deduct_coin 				= Host("http://payment.coinshop.example/payment_gateway/sdkv2/deductcoin/deductcoinapi.ashx?");
		public static string get_deduct_coin_result 	= Host("http://payment.coinshop.example/payment_gateway/sdkv2/deductcoin/getdeductresultAPI.ashx?");
		public static string request_dlp_transaction_id	= Host("http://payment.coinshop.example/payment_gateway/sdkv2/PaymentService/RequestDLPtransactionID.ashx?");
		public static string request_dlp				= Host("http://payment.coinshop.example/payment_gateway/sdkv2/PaymentService/RequestDLP.aspx?");
		public static string request_dlp_result			= Host("http://payment.coinshop.example/payment_gateway/sdkv2/PaymentService/RequestDLPResult.ashx?");
	}
}
}
