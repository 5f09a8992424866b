/*
 * Shows a popup about a chat message's sender: nobility icon and title, player name, nation, and
 * actions. The message tree passed to Show becomes m_msg in OnShow. It drives both UpdateUI and
 * the private-chat button wired once in OnStart. Private chat is allowed only with friends, and it
 * closes this popup before opening the chat window on the private tab. The add-friend button
 * appears only for senders who are not friends and belong to the player's own nation.
 */
using UnityEngine;
using System;

public class UIChatTarget : XUI
{
    JsonTree m_msg;
    UIChatTarget()
    {
    }

    protected override void OnStart()
    {
        base.OnStart();
        try
        {
            NGUIEx.SetListener(xButton("private_chat"), delegate()
            {
                var friendCtrl = GlobalManager.main_actor.GetFriendController();
                string uid = m_msg.GetString("uid");
                // Friendship is checked by uid here, while the add-friend button below checks by
                // name.
                if (friendCtrl.GetFriend(uid) == null)
                {
                    UIMgr.instance.ShowMessage("s_error_private_chat_not_friend");
                    return;
                }
                CloseUI();
                UIChatMain.StartPrivateChat(m_msg);
            });
        }
        catch (Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    protected override void OnShow(XEvent e)
    {
        try
        {
            base.OnShow(e);

            m_msg = e.ps;
            UpdateUI();
        }
        catch (Exception ex)
        {
            GlobalManager.LogException(ex);
        }
    }

    void UpdateUI()
    {
        try
        {
            var friendCtrl = GlobalManager.main_actor.GetFriendController();

            string name = m_msg.GetString("name");
            string uid = m_msg.GetString("uid");

            NGUIEx.SetSpriteName(xWidget<UISprite>("icon_nobility"), ConfigManager.GetConfig("nobility", m_msg.GetInt("nobility")).GetString("icon"));
            xWidget<UILabel>("name").text = name;
            NGUIEx.SetTextKey(xWidget<UILabel>("nobility_name"), ConfigManager.GetConfig("nobility", m_msg.GetInt("nobility")).GetString("name"));

            string nationID = m_msg.GetString("nation_id");
            NGUIEx.SetTextKey(xWidget<UILabel>("nation"), NationMgr.instance.GetNationName(nationID));

            var add = gameObject.FindSubObjectRecursive("add_friend");
            var nationCtrl = GlobalManager.main_actor.GetNationCotroller();
            // The add button is offered only when no friend has this name and the sender shares
            // the player's nation id.
            if (friendCtrl.GetFriendByName(name) == null && nationID == nationCtrl.nationID)
            {
                add.SetActive(true);
                NGUIEx.SetListener(add, delegate()
                {
                    // Button index 1 is treated as confirm. The request's callback reruns UpdateUI
                    // so the button state follows the updated friend list, and it rebinds this
                    // listener.
                    UIMgr.instance.ShowMessageBox(string.Format(Localization.Get("s_make_sure_request_add_friend"), name), MessageBoxMode.OK_CANCEL, delegate(JsonTree sel)
                    {
                        if (sel.GetInt("btnIndex") == 1)
                        {
                            friendCtrl.RequestAddFriend(uid, delegate()
                            {
                                UpdateUI();
                            });
                        }
                    });
                });
            }
            else
            {
                add.SetActive(false);
            }
        }
        catch (Exception ex)
        {
            GlobalManager.LogException(ex);
        }
    }

    public static void Show(JsonTree msg)
    {
        UIMgr.instance.ShowUI("ChatTargetUI", msg);
    }
}
