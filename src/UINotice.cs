/*
 * A dark modal that shows a notice's title and content and sets up its single button from the
 * status field. A status of ok, or no status at all, labels the button s_ok and moves to the
 * UserPlatformLogin state on click. Any other status labels it s_exit_game and quits the game.
 */
using UnityEngine;

public class UINotice : XUI {

    private JsonTree m_notice;

    private UINotice()
    {
        modal = MODAL_TYPE.MODAL_WITH_DARK;
    }

    protected override void OnShow(XEvent ev)
    {
        try
        {
            base.OnShow(ev);
            m_notice = ev.ps;
            xLabel("report_title").text = m_notice.GetString("title");
            this.xLabel("report").text = m_notice.GetString("content");
            var okButton = this.xButton("ok");
            okButton.SetListener(delegate()
                {
                    // The status is read at click time from m_notice, so the action follows the
                    // most recently shown notice.
                    if (m_notice.GetString("status", "ok").Equals("ok"))
                    {
                        GlobalManager.instance.GotoState("UserPlatformLogin", new JsonTree());
                    }
                    else
                    {
                        GlobalManager.instance.Quit();
                    }
                });

            if (m_notice.GetString("status", "ok").Equals("ok"))
            {
                okButton.GetComponentInChildren<UILabel>().SetTextKey("s_ok");
            }
            else
            {
                okButton.GetComponentInChildren<UILabel>().SetTextKey("s_exit_game");
            }
        }
        catch (System.Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    public static void Show(JsonTree notice)
    {
        UIMgr.instance.ShowUI("NoticeUI", notice);
    }
}
