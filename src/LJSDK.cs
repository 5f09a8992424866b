// Stand-in for the LJ channel SDK behind login_platform/pay_platform "lj" (kept in src because it
// implements the game's ILoginAdapter and IPayAdapter): sign-in answers with the account that it
// keeps; a purchase answers unpaid.
using UnityEngine;
using System;
using System.Collections;

public class LJSDK : ILoginAdapter, IPayAdapter
{
    private static LJSDK s_instance = new LJSDK();
    public static LJSDK Instance
    {
        get { return s_instance; }
    }

    // The signed-in account; made on the first sign-in unless a test sets it.
    public static string userID;
    public static string token;
    public static string userName;
    public static string channelID = "lj";
    private LOGIN_ADAPTER_STATE m_loginState = LOGIN_ADAPTER_STATE.NOT_INITED;
    private PAY_ADAPTER_STATE m_payState = PAY_ADAPTER_STATE.NOT_INITED;

    public IEnumerator StartInitLogin(JsonTree ps)
    {
        m_loginState = LOGIN_ADAPTER_STATE.READY;
        m_payState = PAY_ADAPTER_STATE.READY;
        yield return null;
    }

    public IEnumerator StartLogin(JsonTree req)
    {
        if (m_loginState == LOGIN_ADAPTER_STATE.NOT_INITED)
        {
            yield return JsonTree.Create("error", "state_error");
            yield break;
        }
        if (string.IsNullOrEmpty(userID))
        {
            userID = "lj" + Guid.NewGuid().ToString("N").Substring(0, 16);
            token = Guid.NewGuid().ToString("N");
            userName = userID;
        }
        yield return null;
        yield return JsonTree.Create("error", "ok", "userID", userID, "token", token,
            "user_name", userName, "channel_id", channelID);
    }

    public IEnumerator StartLogout()
    {
        GlobalManager.instance.GotoState("UserPlatformLogin");
        yield return null;
    }

    public IEnumerator StartExitGame()
    {
        GlobalManager.instance.AskQuit(null);
        yield return null;
    }

    public IEnumerator StartPay(JsonTree req)
    {
        if (m_payState == PAY_ADAPTER_STATE.NOT_INITED)
        {
            yield return JsonTree.Create("error", "state_error");
            yield break;
        }
        yield return null;
        yield return JsonTree.Create("error", "purchase_unpaid");
    }
}
