// Replaces the GG sign-in and billing platform SDK (the GG singleton) with what src/DraviDex and GoodGameExample call: it keeps the app keys, the signed-in account and its profile, and records each call in calls; it takes no payment.
// Open shows its sign-in page (portal, its button GGSignIn) where a user signs in with a name and a password; the signed-in account's bar (manage_bar) shows after.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public class GG : MonoBehaviour
{
    static GG s_instance;

    public static string layer = "Default";

    public static event Action<string> didSuccessCode;
    public static event Action<string> didFailureCode;
    public static event Action<string> didSuccessToken;
    public static event Action<string> didFailureToken;
    public static event Action<string> didSuccessUserProfile;
    public static event Action<string> didFailureUserProfile;
    public static event Action didLoginSuccess;
    public static event Action<string> didLoginFailure;
    public static event Action onExited;
    public static event Action<string> didSuccessEditUserProfile;
    public static event Action<string> didFailureEditUserProfile;
    public static event Action<string> didCloseRewardCenter;
    public static event Action didLoggedOut;

    public string app_id;
    public string app_secret;
    public ProductionState production_state;
    public bool use_il2cpp;
    public LoginType login_type;
    public string app_code;
    public string FBAT;
    public string ip_address;
    public string uid;
    public string token;
    // The country of the accounts that sign in here (their profile's UserInfo.Nationality).
    public string nationality = "Thailand";
    public JSONNode user_profile = new JSONClass();
    public bool is_open;
    public bool isLoading;
    public float loader_delay;
    public ParticleSystem loader;
    public string popup_text;
    public GameObject portal;
    public GameObject manage_bar;
    public readonly List<string> calls = new List<string>();

    // The platform object is made on first use when no scene brought one.
    public static GG instance
    {
        get
        {
            if (s_instance == null)
            {
                // The SDK's prefab (Resources "GG": this object with the GGPay screens) when there is one.
                GameObject prefab = Resources.Load<GameObject>("GG");
                GameObject go = prefab != null ? (GameObject)Instantiate(prefab) : new GameObject("GG");
                DontDestroyOnLoad(go);
                s_instance = go.GetComponent<GG>() ?? go.AddComponent<GG>();
            }
            return s_instance;
        }
    }

    // The payment hosts are the billing stand-in on this machine: GGPay reads their base address from PlayerPrefs "ggpay_base_url".
    void Awake()
    {
        s_instance = this;
        PlayerPrefs.SetString("ggpay_base_url", GGBilling.Start());
    }

    public void Init(string app_id, string app_secret, string option, ProductionState state)
    {
        calls.Add("Init");
        this.app_id = app_id;
        this.app_secret = app_secret;
        production_state = state;
        lock (GGBilling.apps) GGBilling.apps[app_id] = app_secret;
    }

    public void SetLayer(string layerName)
    {
        layer = layerName;
    }

    public void Open()
    {
        calls.Add("Open");
        is_open = true;
        if (portal != null)
            portal.SetActive(true);
    }

    public void Exit()
    {
        calls.Add("Exit");
        is_open = false;
        if (portal != null)
            portal.SetActive(false);
        if (onExited != null)
            onExited();
    }

    public void ExitAndCloseKeyboard()
    {
        Exit();
    }

    public void Loading(bool show = true)
    {
        isLoading = show;
        if (show && loader != null)
            loader.enableEmission = true;
    }

    public void Popup(string text)
    {
        popup_text = text;
    }

    public string GetStar(int count)
    {
        return new string('*', count);
    }

    // The account pages (register, forgotten password, Facebook) are web pages the stand-in does not open.
    public void Register()
    {
        calls.Add("Register");
    }

    public void ForgotPwd()
    {
        calls.Add("ForgotPwd");
    }

    public void LoginFacebook()
    {
        calls.Add("LoginFacebook");
    }

    // Signs in whoever gives a name and a password; the account id comes from the name.
    public IEnumerator AuthenSSO(string name, string pwd)
    {
        calls.Add("AuthenSSO");
        Loading();
        yield return null;
        Loading(false);
        if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(pwd))
        {
            if (didLoginFailure != null)
                didLoginFailure("Please enter username and password.");
            yield break;
        }
        SignIn("sso|" + name, WWW.UnEscapeURL(name));
        if (didLoginSuccess != null)
            didLoginSuccess();
    }

    // Guest account of this device; CompleteGuestLogin finishes it.
    public IEnumerator AuthenGT()
    {
        calls.Add("AuthenGT");
        Loading();
        yield return null;
        Loading(false);
        SignIn("guest|" + SystemInfo.deviceUniqueIdentifier, "Guest");
    }

    public void CompleteGuestLogin()
    {
        calls.Add("CompleteGuestLogin");
        if (!string.IsNullOrEmpty(token) && didLoginSuccess != null)
            didLoginSuccess();
    }

    // The code and Facebook token that the web view handed over are exchanged for a sign-in.
    public IEnumerator HandleCodeAndFBAT()
    {
        calls.Add("HandleCodeAndFBAT");
        yield return null;
        if (string.IsNullOrEmpty(app_code) || string.IsNullOrEmpty(FBAT))
        {
            if (didFailureCode != null)
                didFailureCode("No code received.");
            yield break;
        }
        if (didSuccessCode != null)
            didSuccessCode(app_code);
        SignIn("fb|" + FBAT, "Facebook");
        if (didLoginSuccess != null)
            didLoginSuccess();
    }

    void SignIn(string account, string userName)
    {
        uid = GetMD5(account).Substring(0, 16);
        token = Guid.NewGuid().ToString("N");
        JSONClass data = new JSONClass();
        data["Username"] = userName;
        data["CodeName"] = "CusNo" + uid;
        data["AvatarURL"] = GGBilling.BaseUrl + "/avatar/" + uid + ".png";
        JSONClass info = new JSONClass();
        info["Nationality"] = nationality;
        data["UserInfo"] = info;
        JSONClass profile = new JSONClass();
        profile["Data"] = data;
        user_profile = profile;
        lock (GGBilling.apps) { GGBilling.tokens[token] = uid; GGBilling.names[uid] = userName; }
        if (manage_bar != null)
            manage_bar.SetActive(true);
        if (didSuccessToken != null)
            didSuccessToken(token);
        if (didSuccessUserProfile != null)
            didSuccessUserProfile(user_profile.ToString());
    }

    public static string GetMD5(string text)
    {
        byte[] hash = MD5.HashData(Encoding.UTF8.GetBytes(text ?? string.Empty));
        return Convert.ToHexString(hash).ToLowerInvariant();
    }

    public static string UnixTimestamp()
    {
        return DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
    }

    public static string GetHashParam(string param)
    {
        return param;
    }

    public static void SetLayerRecursively(GameObject go, string layerName)
    {
        go.layer = LayerMask.NameToLayer(layerName);
        for (int i = 0; i < go.transform.childCount; i++)
            SetLayerRecursively(go.transform.GetChild(i).gameObject, layerName);
    }
}
