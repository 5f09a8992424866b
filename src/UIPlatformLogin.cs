using UnityEngine;
using System.Collections;

public class UIPlatformLogin : XUI {

    private UpdateState m_updateState;
    private UserPlatformLoginState m_state;
    private UILabel m_publish_copyright;

    private UIPlatformLogin()
    {
        uiType = UI_TYPE.FULL_SCREEN;
    }

    protected override void OnStart()
    {
        base.OnStart();
        m_publish_copyright=xLabel("publish_copyright");
        // An empty or absent value leaves the label blank rather than passing an empty key to
        // SetTextKey.
        string publish_copyright=ResourceManager.serverConfig.GetString("publish_copyright");
        if(!string.IsNullOrEmpty(publish_copyright))
        {
            m_publish_copyright.SetTextKey(publish_copyright);
        }
        else
        {
            m_publish_copyright.text=string.Empty;
        }
        xButton("enter_game").SetListener(delegate ()
        {
            // m_state is set only in OnShow, so both buttons rely on Show having supplied a state.
            m_state.EnterGame();
        });

        xButton("switch_account").SetListener(delegate ()
        {
            GlobalManager.instance.StartCoroutine(SwitchAccount());
        });


    }

    IEnumerator SwitchAccount()
    {
        ILoginAdapter loginAdapter = UserPlatformMgr.instance.currentLoginAdapter;
        // With no current login adapter the coroutine ends at once and EnterGame is not called.
        if (loginAdapter != null)
        {
            yield return StartCoroutine(loginAdapter.StartLogout());
            yield return new WaitForSeconds(1.0f);
            m_state.EnterGame();
        }
    }

    protected override void OnShow(XEvent xe)
    {
        try
        {
            base.OnShow(xe);
            m_state = xe.ps.GetObject("state") as UserPlatformLoginState;
            this.xLabel("core_version").text = VersionNo.core_version_string;
            if (ResourceManager.serverConfig.GetBool("show_switch_account_ui", true))
            {
                this.xSubObject("switch_account").SetActive(true);
            }
            else
            {
                this.xSubObject("switch_account").SetActive(false);
            }

        }
        catch (System.Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    public static void Show(UserPlatformLoginState state)
    {
        UIMgr.instance.ShowUI("PlatformLoginUI", JsonTree.Create("state", state));
    }
}
