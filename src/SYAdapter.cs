//
// SYAdapter
// 
// 上游SDK接入
//
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
/// <summary>
/// Base MonoBehaviour that routes login and payment to methods on the current Android activity. All
/// state fields are static, so every subclass instance shares one login and pay status.
/// </summary>
public abstract class QuavenorSdkBridge : MonoBehaviour,   ILoginAdapter, IPayAdapter
{
    private static bool isLogin = false;
    private static bool isExit = false;
    /// <summary>
    /// Holds one Java object per class name, so CallStatic constructs each bridge class only once.
    /// The shown code never removes entries.
    /// </summary>
    private static Dictionary<string, AndroidJavaObject> pool = new Dictionary<string, AndroidJavaObject>();
    /// <summary>
    /// Init sets this to READY. StartLogin and StartPay refuse to proceed while it is still
    /// NOT_INITED.
    /// </summary>
    private static LOGIN_ADAPTER_STATE m_loginState = LOGIN_ADAPTER_STATE.NOT_INITED;
    /// <summary>
    /// One result object reused across logins. onLoginSuccess and onLoginFail overwrite its fields
    /// in place.
    /// </summary>
    private static JsonTree m_loginResult = new JsonTree();
    private static JsonTree m_loginReq;
    private static PAY_ADAPTER_STATE m_payState = PAY_ADAPTER_STATE.NOT_INITED;
    /// <summary>
    /// Filled lazily by the paycb_url getter.
    /// </summary>
    private static string m_paycbUrl = null;
    //Plugin架构,反射调用
    public static void CallStatic(string className, string methodName, params object[] args)
    {
        Debug.Log("AN: Using proxy for class: " + className + " method:" + methodName);
        // The method runs later through runOnUiThread. So this catch only logs failures from the
        // class lookup, the bridge construction or the posting itself, not from the Java call.
        try
        {
            AndroidJavaObject bridge;
            if (pool.ContainsKey(className))
            {
                bridge = pool[className];
            }
            else
            {
                bridge = new AndroidJavaObject(className);
                pool.Add(className, bridge);
            }
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            jo.Call("runOnUiThread", new AndroidJavaRunnable(delegate ()
            {
                // AndroidJavaObject.CallStatic calls a static method on the bridge object's Java
                // class. The closure captures methodName and args for when the UI thread runs it.
                bridge.CallStatic(methodName, args);
            }));
        }
        catch (Exception e)
        {
            Debug.LogWarning(e.Message);
        }
    }
    /// <summary>
    /// Every login, pay, logout, ext-data, exit and toast request goes through here. The named
    /// activity method is queued on the UI thread, and this returns before it runs. Errors raised
    /// while queuing are logged as warnings, not rethrown.
    /// </summary>
    public static void CallCurrentActivityMethod(string methodName, params object[] args)
    {
        Debug.Log("CallCurrentActivity method:" + methodName);
        try
        {
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject act = jc.GetStatic<AndroidJavaObject>("currentActivity");
            act.Call("runOnUiThread", new AndroidJavaRunnable(delegate ()
            {
                act.Call(methodName, args);
            }));
        }
        catch (Exception e)
        {
            Debug.LogWarning(e.Message);
        }
    }
    #region 映射Android中会用到的主线程调用和SDK内部调用的方法
    public IEnumerator StartInitLogin(JsonTree ps)
    {
        Init();
        yield return null;
    }
    /// <summary>
    /// Returns early once READY, so a second call registers no duplicate listeners. It marks both
    /// login and pay ready and wires two listeners: on_exit releases native resources, and
    /// main_player_create pushes role info to the SDK.
    /// </summary>
    protected virtual void Init()
    {
        if (m_loginState == LOGIN_ADAPTER_STATE.READY)
            return;

        m_loginState = LOGIN_ADAPTER_STATE.READY;
        m_payState = PAY_ADAPTER_STATE.READY;

		GlobalManager.instance.eventService.SetEventListener("on_exit", this, (XEvent e) => {
			Debug.Log("release resources");
			releaseResource();
		});
		GlobalManager.instance.eventService.SetEventListener("main_player_create", this, (XEvent e)=>{
			OnActorLogin();
		});
        // Reading paycb_url here fills the m_paycbUrl cache from server config.
        Debug.Log("pay_cb_url " + this.paycb_url);
    }
    public void Login(string customparams)
    {
        CallCurrentActivityMethod("login", customparams);
    }
    /// <summary>
    /// Sends the price and opaque callback info as one JSON string. Until onLoginSuccess has set
    /// isLogin, it only shows a toast.
    /// </summary>
    public void pay(int total, string callBackInfo)
    {
        if (isLogin)
        {
            CallCurrentActivityMethod("pay", JsonTree.Create("price", total, "callbackInfo", callBackInfo).ToString());
        }
        else
        {
            ShowToast("please login first");
        }

    }
    public void Logout(string customparms)
    {
        if (isLogin)
        {
            CallCurrentActivityMethod("logout", customparms);
        }
        else
        {
            ShowToast("请先登录");
        }
    }
    public void setExtData(JsonTree ps)
    {
        using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
        {
            CallCurrentActivityMethod("setExtData", ps.ToString());
        }
    }
    public void releaseResource()
    {
        CallCurrentActivityMethod("releaseResource");
    }
    public virtual void exit()
    {
        using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
        {
            CallCurrentActivityMethod("exit");
        }
    }
    public void ShowToast(string info)
    {
        CallCurrentActivityMethod("showToast", info);
    }
    /// <summary>
    /// Unlike the UI-thread helpers, this calls the activity synchronously on the calling thread so
    /// the string can be returned directly.
    /// </summary>
    public string getManifestData(string name)
    {
        using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
        {
            string userData = jo.Call<string>("getMainifestMetaData", name);
            print("The key is:" + name + " The value is:" + userData);
            return userData;
        }
    }
    #region Plugin To Unity主线回调
    /// <summary>
    /// Takes a JSON message from the plugin and marks the user logged in. It copies user name, uid,
    /// channel and token into the shared m_loginResult, storing the channel under both
    /// login_platform_id and channel_id. It then fires third_party_login_on_success with that
    /// object.
    /// </summary>
    private void onLoginSuccess(string msg)
    {
        Debug.Log("onLoginSuccess");
        isLogin = true;
        var info = new JsonTree();
        info.SetJsonString(msg);
        string usn = info.GetString("user_name");
        string uid = info.GetString("uid");
        string channelid = info.GetString("chanell_id");
        string token = (string)info["token"];
        m_loginResult.SetString("userID", uid);
        m_loginResult.SetString("login_platform_id", channelid);
        m_loginResult.SetString("token", token);
        m_loginResult.SetString("channel_id", channelid);
        m_loginResult.SetString("user_name", usn);
        m_loginResult.SetString("error", "ok");
        GlobalManager.instance.eventService.FireEvent("third_party_login_on_success", m_loginResult);
    }
    /// <summary>
    /// Only records the message's error field in m_loginResult. No event is fired from here.
    /// </summary>
    private void onLoginFail(string msg)
    {
        Debug.Log("onLoginFailed" + msg);
        JsonTree errInfo = new JsonTree();
        errInfo.SetJsonString(msg);
        string error_info = errInfo.GetString("error");
        m_loginResult.SetString("error", error_info);
    }
    /// <summary>
    /// Clearing isLogin blocks pay and Logout again. The game then returns to the UserPlatformLogin
    /// state.
    /// </summary>
    private void onLogout(string msg)
    {
        Debug.Log("onLogout" + msg);
        isLogin = false;
        GlobalManager.instance.GotoState("UserPlatformLogin");
    }
    /// <summary>
    /// Protected so subclasses can route exit to the game's own quit confirmation instead of the
    /// native exit.
    /// </summary>
    protected void onNo3rdExiterProvide(string msg)
    {
        Debug.Log("onExitListeningProvid" + msg);
        GlobalManager.instance.AskQuit(null);
    }
    /// <summary>
    /// Quits at once, with no confirmation step.
    /// </summary>
    private void onExit(string msg)
    {
        Debug.Log("onExitListeningExit" + msg);
        GlobalManager.instance.Quit();
    }
    #endregion
    #endregion
    // Update is called once per frame
    void Update()
    {

    }
    /// <summary>
    /// Yields a single JSON result: "state_error" before Init, otherwise "event_mode" after sending
    /// the login request. The real outcome comes later through the onLogin callbacks and the
    /// third_party_login_on_success event.
    /// </summary>
    public IEnumerator StartLogin(JsonTree req)
    {
        if (m_loginState == LOGIN_ADAPTER_STATE.NOT_INITED)
        {
            yield return JsonTree.Create("error", "state_error");
        }
        else
        {
            m_loginReq = req;
            Login("{}");
            m_loginState = LOGIN_ADAPTER_STATE.READY;
            yield return JsonTree.Create("error", "event_mode");
        }
    }
    /// <summary>
    /// Runs on main_player_create. It reports nation id, role name and role id to the native SDK
    /// through setExtData.
    /// </summary>
    public void OnActorLogin()
    {
        Debug.Log("OnActorLogin");
        var actor = GlobalManager.main_actor.GetMainActorController();
        var actor_id = actor.id;
        var actor_name = actor.actor_name;
        JsonTree info = JsonTree.Create(
            "nation_id", actor.nation_id,
            "role_name", actor_name,
            "role_id" , actor.id);
        this.setExtData(info); 
    }
    public IEnumerator StartLogout()
    {
        Logout("{}");
        yield break;
    }
    /// <summary>
    /// exit is virtual, so each subclass decides whether this asks the native side or the game to
    /// quit.
    /// </summary>
    public IEnumerator StartExitGame()
    {
        exit();
        yield return null;
    }

    #region 支付
    /// <summary>
    /// Read from server config on first use and cached in a static field. An empty or missing value
    /// is read again on every access.
    /// </summary>
    string paycb_url
    {
        get
        {
            if (string.IsNullOrEmpty(m_paycbUrl))
            {
                m_paycbUrl = ResourceManager.serverConfig.GetString("pay_cb_url");
            }
            return m_paycbUrl;
        }
    }
    /// <summary>
    /// Parses the native JSON result and republishes it as pay_on_success. onPayFail below does the
    /// same with pay_on_fail.
    /// </summary>
    void onPaySuccess(string msg)
    {
        Debug.Log("payonSuccess=" + msg);
        var callbackInfoJson = new JsonTree();
        callbackInfoJson.SetJsonString(msg);
        GlobalManager.instance.eventService.FireEvent("pay_on_success", callbackInfoJson);
    }
    void onPayFail(string msg)
    {
        Debug.Log("payonFail=" + msg);
        var callbackInfoJson = new JsonTree();
        callbackInfoJson.SetJsonString(msg);
        GlobalManager.instance.eventService.FireEvent("pay_on_fail", callbackInfoJson);
    }
    /// <summary>
    /// Looks up the price in the recharge config by recharge_id. If there is no entry, the price
    /// sent is 0. The whole request JSON travels as callbackInfo so the pay result can be matched
    /// to it. "event_mode" is yielded even when pay declines because the user is not logged in.
    /// </summary>
    public IEnumerator StartPay(JsonTree req)
    {
        if (m_payState == PAY_ADAPTER_STATE.NOT_INITED)
        {
            yield return JsonTree.Create("error", "state_error");
        }
        else
        {
            var cfg = ConfigManager.GetConfig("recharge", req.GetString("recharge_id"));
            if (cfg != null)
            {
                this.pay(cfg.GetInt("price"), req.ToString());
            }
            else
            {
                this.pay(0, req.ToString());
            }

            yield return JsonTree.Create("error", "event_mode");
        }
    }
    #endregion
}
/// <summary>
/// Process-wide singleton. It picks login, pay and social adapters from server config keys and runs
/// their init coroutines on GlobalManager.
/// </summary>
public class UserPlatformMgr
{

    private static UserPlatformMgr s_inst = new UserPlatformMgr();
    public static UserPlatformMgr instance
    {
        get { return s_inst; }
    }
    ILoginAdapter m_loginAdapter;
    IPayAdapter m_payAdapter;
    ISocialSystem m_socialSystem;
    void Awake()
    {

    }
    /// <summary>
    /// Order matters: tracking, then choosing and initialising the login adapter, then choosing and
    /// initialising the social system. It ends by yielding "ok". No pay adapter is chosen here, so
    /// SelectPayPlatformAdapter must be called before currentPayAdapter is used.
    /// </summary>
    public IEnumerator Init()
    {
        InitTrackingSystem();
        //初始化渠道登录模块
        SelectLoginPlatformAdapter();
        if (currentLoginAdapter != null)
        {
            Debug.Log("init login adapter");
            yield return GlobalManager.instance.StartCoroutine(currentLoginAdapter.StartInitLogin(JsonTree.Create()));
        }
        SelectSocialSystem();
        if (socialSystem != null)
        {
            Debug.Log("init socialsystem adapter");
            yield return GlobalManager.instance.StartCoroutine(socialSystem.StartInitSocial(JsonTree.Create()));
        }

        yield return "ok";
    }
    public string curPayChannelID
    {
        get { return ResourceManager.serverConfig.GetString("pay_platform"); }
    }
    /// <summary>
    /// Falls back to the pay channel when recharge_shop_id is empty. For example, an empty
    /// recharge_shop_id with pay_platform "lj" gives "lj".
    /// </summary>
    public string curRechargeShopID
    {
        get
        {
            string shop_id = ResourceManager.serverConfig.GetString("recharge_shop_id");
            if (string.IsNullOrEmpty(shop_id))
                shop_id = curPayChannelID;
            return shop_id;
        }
    }
    public string curLoginChannelID
    {
        get { return ResourceManager.serverConfig.GetString("login_platform"); }
    }

    public ISocialSystem socialSystem
    {
        get { return m_socialSystem; }
    }

    /// <summary>
    /// Maps the login_platform config value to an adapter. "tdp", "xlive" and unknown values assign
    /// nothing, so the adapter keeps its earlier value (null on the first call) and an error is
    /// logged.
    /// </summary>
    void SelectLoginPlatformAdapter()
    {
        string channel = ResourceManager.serverConfig.GetString("login_platform");

        switch (channel)
        {
            case "quavenor":
                currentLoginAdapter = new SYPlatformAdapter();
                break;
            case "ixlero":
                currentLoginAdapter = IxleroSdkAdapter.Instance;
                break;
            case "lj":
                currentLoginAdapter = LJSDK.Instance;
                break;
            case "tdp":
                break;
            case "google-play-talvavel":
                currentLoginAdapter = new GooglePlayLoginAdapter();
                break;
            case "xlive":
                break;
        }
        if (currentLoginAdapter == null)
        {
            Debug.LogError("bad login adapter config!");
        }
        else
        {
            Debug.Log("login platform " + channel);
        }
    }
    /// <summary>
    /// Same mapping for pay_platform. A missing adapter only logs a warning, because pay is
    /// optional.
    /// </summary>
    public void SelectPayPlatformAdapter()
    {
        string channel = ResourceManager.serverConfig.GetString("pay_platform");

        switch (channel)
        {
            case "quavenor":
                currentPayAdapter = new SYPlatformAdapter();
                break;
            case "tdp":
                break;
            case "ixlero":
                currentPayAdapter = IxleroSdkAdapter.Instance;
                break;
            case "lj":
                currentPayAdapter = LJSDK.Instance;
                break;
            case "google-play-talvavel":
                {
                    currentPayAdapter = GooglePayPrimeAdapter.instance;
                    break;
                }
            case "xlive":
                break;
        }
        if (currentPayAdapter == null)
        {
            Debug.LogWarning("no pay adapter config!");
        }
    }
    /// <summary>
    /// With a social_system block, the provider name picks the adapter. An unknown provider gives
    /// null and logs an error. Without the block, the social system is set to null with no log.
    /// </summary>
    void SelectSocialSystem()
    {
        JsonTree social_cfg = ResourceManager.serverConfig.GetSubJsonTree("social_system");
        if (social_cfg != null)//这里会有很多社交系统中的一种
        {
            string social_system_name = social_cfg.GetString("provider");
            switch (social_system_name)
            {
                case "ixlero":
                    m_socialSystem = IxleroSdkAdapter.Instance;
                    break;
                case "quavenor":
                    m_socialSystem = SocialFacebookQuavenor.instance;
                    break;
                default:
                    m_socialSystem = null;
                    break;
            }

            if (m_socialSystem == null)
            {
                Debug.LogError("no social plugin found");
            }
            else
            {
                Debug.Log(social_system_name + " social plugin found");
            }
        }
        else
        {
            m_socialSystem = null;
        }
    }
    void InitTrackingSystem()
    {
        Debug.Log("init tracking system");
        JsonTree appsflyer_cfg = ResourceManager.serverConfig.GetSubJsonTree("appsflyer");
        if (appsflyer_cfg != null)
        {
        }
    }

    public ILoginAdapter currentLoginAdapter
    {
        get { return m_loginAdapter; }
        set { m_loginAdapter = value; }

    }
    public IPayAdapter currentPayAdapter
    {
        get { return m_payAdapter; }
        set { m_payAdapter = value; }

    }
    /// <summary>
    /// Reads the adapter through the singleton and waits for its logout coroutine to finish.
    /// Without an adapter it just yields once.
    /// </summary>
    public IEnumerator StartLogout()
    {
        var lg_adapter = UserPlatformMgr.instance.currentLoginAdapter;
        if (lg_adapter != null)
        {
            yield return GlobalManager.instance.StartCoroutine(lg_adapter.StartLogout());
        }
        yield return null;
    }
    /// <summary>
    /// Same pattern as StartLogout, delegating to the adapter's exit coroutine.
    /// </summary>
    public IEnumerator StartExitGame()
    {
        var lg_adapter = UserPlatformMgr.instance.currentLoginAdapter;
        if (lg_adapter != null)
        {
            yield return GlobalManager.instance.StartCoroutine(lg_adapter.StartExitGame());
        }
        yield return null;
    }
}
