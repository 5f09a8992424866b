/*
 * Login screen that prefills the saved username and password from PlayerPrefs and passes its
 * buttons to SYLoginMgr. Login sends the typed credentials, guest registers with empty credentials
 * and type "guest", and Register opens the registration screen. Show opens this screen under the
 * name "LoginUI".
 */
using UnityEngine;

public class UIQuavenorLogin : XUI
{
    private UIQuavenorLogin()
    {
        modal = MODAL_TYPE.MODAL_WITH_DARK;
    }

    protected override void OnStart()
    {
        base.OnStart();
        try
        {
            // Missing keys fall back to empty strings, leaving the inputs blank.
            xWidget<UIInput>("username").value = PlayerPrefs.GetString("username", string.Empty);
            xWidget<UIInput>("password").value = PlayerPrefs.GetString("password", string.Empty);
            NGUIEx.SetListener(xButton("Register"), () =>
            {
                UIQuavenorRegister.Show();
            });
            NGUIEx.SetListener(xButton("guest"), () =>
            {
                SYLoginMgr.instance.SYRequestRegister(string.Empty, string.Empty, "guest");
            });
            NGUIEx.SetListener(xButton("Login"), () =>
            {
                string username = xWidget<UIInput>("username").value;
                string password = xWidget<UIInput>("password").value;
                // The credentials are sent as typed, with no empty check, unlike the registration
                // screen.
                SYLoginMgr.instance.SYRequestLogin(username, password);
            });
        }
        catch (System.Exception e) { GlobalManager.LogException(e); }
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);
        UpdateUI();
    }

  
    void UpdateUI()
    {
        try
        {
           
        }
        catch (System.Exception e) { GlobalManager.LogException(e); }
    }

    public static void Show()
    {
        UIMgr.instance.ShowUI("LoginUI");
    }
}
