/*
 * Configures and opens the GG and GGPay SDKs, then logs each event they raise. Awake caps the
 * frame rate. Start calls Init, sets options, shows the GGPay floating button and finally calls
 * Open. OnEnable and OnDisable attach and detach the same handler set on the static events of GG
 * and GGPay. Each handler only writes to the Unity log, except login success, which also calls
 * ExitAndCloseKeyboard.
 */
using UnityEngine;
using DraviDex;

public class GoodGameExample : MonoBehaviour
{
	void Awake()
	{
		// Set in Awake so the 60 frames per second cap is already in place when Start runs.
		Application.targetFrameRate = 60;
	}

	// Use this for initialization
	void Start()
	{
		// ค่า App Id, App Key 
		string app_id = "YOUR_APP_ID";
		string app_key = "YOUR_APP_KEY";

		// setup ค่าให้ SDK ทำงาน
		GG.instance.Init (app_id, app_key, string.Empty, ProductionState.Published);

		// Assigned after Init and before Open, so the option is set before Open is called.
		GG.instance.use_il2cpp = true;

		// setup layer
		GG.instance.SetLayer ("Pelnetia");

		// setup การแสดงผล Floatting Menu ของ GGPay
		GGPay.instance.ShowButton (true, true, true);

		// debug log
		LogGuy.instance.Push ("Enable logging");

		// เปิด GG
		GG.instance.Open ();
	}

	// กำหนด callbacks
	void OnEnable()
	{
		// These events are static, so they hold a reference to this component. Every handler added
		// here must be removed in OnDisable, or a disabled or destroyed object would keep
		// receiving callbacks.
		GG.didSuccessCode += didSuccessCode;
		GG.didFailureCode += didFailureCode;
		GG.didSuccessToken += didSuccessToken;
		GG.didFailureToken += didFailureToken;
		GG.didSuccessUserProfile += didSuccessUserProfile;
		GG.didFailureUserProfile += didFailureUserProfile;
		GG.didLoginSuccess += didLoginSuccess;
		GG.didLoginFailure += didLoginFailure;
		GG.onExited += onExited;
		GG.didSuccessEditUserProfile += didSuccessEditUserProfile;
		GG.didFailureEditUserProfile += didFailureEditUserProfile;
		GG.didCloseRewardCenter += didCloseRewardCenter; // callback ตัว้ Reward Center
		GG.didLoggedOut += HandledidLoggedOut;
		GGPay.didDeductCoinSuccess += HandledidDeductCoinSuccess;
		GGPay.didDeductCoinFail += HandledidDeductCoinFail;
		GGPay.didDlpSuccess += HandledidDlpSuccess;
		GGPay.didDlpFail += HandledidDlpFail;
		GGPay.didGGPayOpen += HandledidGGPayOpen;
		GGPay.didGGPayClose += HandledidGGPayClose;
		GGPay.didOpenGoogleIAP += HandledidOpenGoogleIAP;
	}
	void OnDisable()
	{
		// Mirrors OnEnable handler for handler, because Unity calls OnDisable before each later
		// OnEnable. Keeping the two lists the same prevents a handler from being subscribed twice
		// after the object is re-enabled.
		GG.didSuccessCode -= didSuccessCode;
		GG.didFailureCode -= didFailureCode;
		GG.didSuccessToken -= didSuccessToken;
		GG.didFailureToken -= didFailureToken;
		GG.didSuccessUserProfile -= didSuccessUserProfile;
		GG.didFailureUserProfile -= didFailureUserProfile;
		GG.didLoginSuccess -= didLoginSuccess;
		GG.didLoginFailure -= didLoginFailure;
		GG.onExited -= onExited;
		GG.didSuccessEditUserProfile -= didSuccessEditUserProfile;
		GG.didFailureEditUserProfile -= didFailureEditUserProfile;
		GG.didCloseRewardCenter -= didCloseRewardCenter;
		GG.didLoggedOut -= HandledidLoggedOut;
		GGPay.didDeductCoinSuccess -= HandledidDeductCoinSuccess;
		GGPay.didDeductCoinFail -= HandledidDeductCoinFail;
		GGPay.didDlpSuccess -= HandledidDlpSuccess;
		GGPay.didDlpFail -= HandledidDlpFail;
		GGPay.didGGPayOpen -= HandledidGGPayOpen;
		GGPay.didGGPayClose -= HandledidGGPayClose;
		GGPay.didOpenGoogleIAP -= HandledidOpenGoogleIAP;
	}

	// ต่อไปเป็น callback ที่ถ้าไม่ต้องการใช้ ก็ไม่จำเป็นต้องแก้
	void didLoginSuccess ()
	{
		Debug.Log ("didLoginSuccess");
		Debug.Log ("GG UID : " + GG.instance.uid);
		// Only whether a token exists is logged, so the token value never reaches the log.
		Debug.Log ("GG Token : " + (string.IsNullOrEmpty (GG.instance.token) ? "none" : "received"));
		// Walks the profile node through the keys Data, UserInfo and Nationality and logs that
		// entry's Value. The profile must already be filled in when this event fires.
		Debug.Log ("Country : " + GG.instance.user_profile ["Data"]["UserInfo"]["Nationality"].Value);

		// เอาไว้เสร็จิแล้ว exit กลับ web view หรือกดปุ่ม exit
		GG.instance.ExitAndCloseKeyboard ();
	}

	void didLoginFailure (string msg)
	{
		Debug.Log ("didLoginFailure : " + msg);
	}

	void didSuccessCode (string code)
	{
		Debug.Log ("didSuccessCode : " + code);
	}

	void didFailureCode (string msg)
	{
		Debug.Log ("didFailureCode : " + msg);
	}

	void didSuccessToken(string token)
	{
		// Same pattern as the login log: it records only whether a token arrived, not the token
		// itself.
		Debug.Log ("didSuccessToken : " + (string.IsNullOrEmpty (token) ? "none" : "received"));
	}

	void didFailureToken (string msg)
	{
		Debug.Log ("didFailureToken : " + msg);
	}

	void didSuccessUserProfile (string account_map)
	{
		Debug.Log ("didSuccessUserProfile : " + account_map);
	}

	void didFailureUserProfile (string msg)
	{
		Debug.Log ("didFailureUserProfile : " + msg);
	}

	void didSuccessEditUserProfile (string edit_url)
	{
		Debug.Log ("didSuccessEditUserProfile : " + edit_url);
	}

	void didFailureEditUserProfile (string msg)
	{
		Debug.Log ("didFailureEditUserProfile : " + msg);
	}

	void onExited()
	{
		Debug.Log ("onExited");
	}

	void didCloseRewardCenter (string msg)
	{
		Debug.Log ("didCloseRewardCenter : " + msg);
	}

	void HandledidLoggedOut()
	{
		Debug.Log ("GG Event : Logged out");
	}

	void HandledidOpenGoogleIAP()
	{
		Debug.Log ("GG Event : didOpenGoogleIAP" );
	}

	/// <summary>
	/// Every field comes in as a string and is logged unparsed, one "name : value" line per field,
	/// all in a single Debug.Log entry.
	/// </summary>
	void HandledidDeductCoinSuccess(string transaction_id, string reference_id, string charged_amount, string coin_balance, string game_money_amount, string game_currency, string other, string unixtimestamp, string hash_value)
	{
		Debug.Log ("GG Event : didDeductCoinSuccess\n" +
			"transaction_id : " + transaction_id + "\n" +
			"reference_id : " + reference_id + "\n" +
			"charged_amount : " + charged_amount + "\n" +
			"coin_balance : " + coin_balance + "\n" +
			"game_money_amount : " + game_money_amount + "\n" +
			"game_currency : " + game_currency + "\n" +
			"other : " + other + "\n" +
			"unixtimestamp : " + unixtimestamp + "\n" +
			"hash_value : " + hash_value + "\n" );
	}

	void HandledidDeductCoinFail(string msg)
	{
		Debug.Log ("GG Event : didDeductCoinFail\n..." + msg);
	}

	void HandledidGGPayOpen()
	{
		Debug.Log ("GG Event : didGGPayOpen");
	}

	void HandledidGGPayClose()
	{
		Debug.Log ("GG Event : didGGPayClose");
	}

	/// <summary>
	/// Uses the same one-line-per-field layout as the coin deduction log. It adds payment_code,
	/// price, currency and ggcoin_amount.
	/// </summary>
	void HandledidDlpSuccess(string transaction_id, string reference_id, string payment_code, string price, string currency, string ggcoin_amount, string game_money_amount, string game_currency, string other, string unixtimestamp, string hash_value)
	{
		Debug.Log ("GG Event : didDlpSuccess\n" +
			"transaction_id : " + transaction_id + "\n" +
			"reference_id : " + reference_id + "\n" +
			"payment_code : " + payment_code + "\n" +
			"price : " + price + "\n" +
			"currency : " + currency + "\n" +
			"ggcoin_amount : " + ggcoin_amount + "\n" +
			"game_money_amount : " + game_money_amount + "\n" +
			"game_currency : " + game_currency + "\n" +
			"other : " + other + "\n" +
			"unixtimestamp : " + unixtimestamp + "\n" +
			"hash_value : " + hash_value + "\n" );
	}

	void HandledidDlpFail(string msg)
	{
		Debug.Log ("GG Event : didDlpFail\n" + msg);
	}
}
