using UnityEngine;
using System.Collections;

// The game's own login and pay platform ("quavenor"), on top of SYLoginMgr: stored guest
// credentials or the LoginUI/RegisterUI dialogs, then quavenorUserMgr/login|register. The
// states are static like QuavenorSdkBridge's, because UserPlatformMgr creates one instance for
// login and another one for pay.
public class SYPlatformAdapter : ILoginAdapter, IPayAdapter, ISyPlatformListener
{
    private static LOGIN_ADAPTER_STATE m_loginState = LOGIN_ADAPTER_STATE.NOT_INITED;
    private static PAY_ADAPTER_STATE m_payState = PAY_ADAPTER_STATE.NOT_INITED;
    private JsonTree m_loginResult;
    private string m_payResult;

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
        m_loginResult = null;
        SYLoginMgr.instance.StartLogin(this);
        // Without stored guest credentials SYLoginMgr opens the sign-in dialog.
        bool dialog = UIMgr.instance.IsUIActive("LoginUI");
        while (m_loginResult == null)
        {
            // The player closed the dialogs without signing in.
            if (dialog && !UIMgr.instance.IsUIActive("LoginUI") && !UIMgr.instance.IsUIActive("RegisterUI"))
            {
                yield return JsonTree.Create("error", "login_cancelled");
                yield break;
            }
            yield return null;
        }
        yield return m_loginResult;
    }

    public void OnLoginReturn(string error, string userID, string token)
    {
        if (error == "ok")
        {
            UIMgr.instance.CloseUI("RegisterUI");
            UIMgr.instance.CloseUI("LoginUI");
            m_loginResult = JsonTree.Create("error", error, "userID", userID, "token", token);
        }
        else if (UIMgr.instance.IsUIActive("LoginUI") || UIMgr.instance.IsUIActive("RegisterUI"))
        {
            // A refused sign-in keeps the dialog open for another try, as an SDK's login screen does.
            UIMgr.instance.ShowMessage(error);
        }
        else
        {
            m_loginResult = JsonTree.Create("error", error);
        }
    }

    // Forgets the stored credentials and goes back to the login screen, as an SDK's onLogout does.
    public IEnumerator StartLogout()
    {
        yield return SYLoginMgr.instance.Logout();
        GlobalManager.instance.GotoState("UserPlatformLogin");
    }

    // There is no platform exit dialog, so the game's own quit prompt is shown.
    public IEnumerator StartExitGame()
    {
        GlobalManager.instance.AskQuit(null);
        yield return null;
    }

    // The order goes to quavenorUserMgr/pay; the server's answer is the result.
    public IEnumerator StartPay(JsonTree req)
    {
        if (m_payState == PAY_ADAPTER_STATE.NOT_INITED)
        {
            yield return JsonTree.Create("error", "state_error");
            yield break;
        }
        m_payResult = null;
        SYLoginMgr.instance.StartPay(req, this);
        while (m_payResult == null)
        {
            yield return null;
        }
        yield return JsonTree.Create("error", m_payResult);
    }

    public void OnPayReturn(string userID, string error)
    {
        m_payResult = error;
    }
}
