// Stand-in for the Google Play sign-in service behind login_platform "google-play-talvavel" (kept in src
// because it implements the game's ILoginAdapter): it answers with the account that it keeps.
using UnityEngine;
using System;
using System.Collections;

public class GooglePlayLoginAdapter : ILoginAdapter
{
    // The signed-in account; made on the first sign-in unless a test sets it.
    public static string userID;
    public static string token;
    public static string userName;
    private static LOGIN_ADAPTER_STATE m_loginState = LOGIN_ADAPTER_STATE.NOT_INITED;

    public IEnumerator StartInitLogin(JsonTree ps)
    {
        m_loginState = LOGIN_ADAPTER_STATE.READY;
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
            userID = "gp" + Guid.NewGuid().ToString("N").Substring(0, 16);
            token = Guid.NewGuid().ToString("N");
            userName = userID;
        }
        yield return null;
        yield return JsonTree.Create("error", "ok", "userID", userID, "token", token, "user_name", userName);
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
}
