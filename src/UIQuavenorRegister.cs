/*
 * Registration screen that checks the typed username and password are not empty, then asks
 * SYLoginMgr to register them with type "sy". Show opens it under the name "RegisterUI".
 */
using UnityEngine;

public class UIQuavenorRegister : XUI
{
    private UIQuavenorRegister()
    {
        modal = MODAL_TYPE.MODAL_WITH_DARK;
    }

    protected override void OnStart()
    {
        base.OnStart();
        try
        {
            NGUIEx.SetListener(xButton("register"), () =>
            {
				var username = xWidget<UIInput>("username").value;
				var password = xWidget<UIInput>("password").value;
				// The username is checked before the password, so when both are empty only the
				// username message is shown.
				if (string.IsNullOrEmpty(username))
                {
				    UIMgr.instance.ShowMessage("s_username_can_not_empty");
				    return;
				}
				if (string.IsNullOrEmpty(password))
                {
					UIMgr.instance.ShowMessage("s_password_can_not_empty");
					return;
				}

                SYLoginMgr.instance.SYRequestRegister(username, password, "sy");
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
        UIMgr.instance.ShowUI("RegisterUI");
    }
}
