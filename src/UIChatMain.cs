/*
 * Runs the chat window with three channels, private, world and nation, switched by a tab control
 * whose tab names double as channel keys. OnStart wires the tab listener once. OnShow picks the
 * opening tab: private when a "private_chat" target is passed, otherwise world if that feature is
 * open, else nation. OnShow also subscribes to "new_chat" events. UpdateChatList does the
 * redrawing: it records m_curChannel, shows one of three list objects and fills its rows. It also
 * updates the private-target label and the world-chat cost line, and rebinds the send button for
 * that channel. The event handler redraws only when the event carries messages for the current
 * channel.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class UIChatMain : XUI
{
    /// <summary>
    /// Tab object names ("world", "private", "nation") are passed straight to UpdateChatList as
    /// channel keys.
    /// </summary>
    UIToggleEx m_categoryTab;

    /// <summary>
    /// Null when the window opens without a target; sending on the private channel is then refused
    /// with a message.
    /// </summary>
    JsonTree m_privateChatTarget;
    /// <summary>
    /// Set only by UpdateChatList. The event handler uses it to decide whether to redraw, and the
    /// tab listener uses it to restore the previous tab.
    /// </summary>
    string m_curChannel;

    ChatController m_chatCtrl;
    FriendController m_friendCtrl;
    PropController m_propCtrl;
    FeatureController m_featureCtrl;

    UIChatMain()
    {
        modal = MODAL_TYPE.MODAL_WITH_DARK;
    }

    protected override void OnStart()
    {
        base.OnStart();
        try
        {
            m_categoryTab = xWidget<UIToggleEx>("category");
            m_categoryTab.SetListener(delegate()
            {
                // Selecting the world tab while world chat is closed shows the feature's open
                // condition and switches back to the last channel drawn, so no list redraw
                // happens.
                if (m_categoryTab.currentTab.name == "world" && !m_featureCtrl.IsFeatureOpen("world_chat"))
                {
                    UIMgr.instance.ShowMessage(m_featureCtrl.GetFeatureOpenStr("world_chat"));
                    m_categoryTab.SetTab(m_curChannel);
                }
                else
                {
                    UpdateChatList(m_categoryTab.currentTab.name);
                }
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

            var actor = GlobalManager.main_actor;
            m_chatCtrl = actor.GetChatController();
            m_friendCtrl = actor.GetFriendController();
            m_propCtrl = actor.GetPropController();
            m_featureCtrl = actor.GetFeatureController();

            // When a target is passed, as StartPrivateChat does, the private tab is selected so
            // the target's conversation is ready to send to.
            m_privateChatTarget = e.ps.GetSubJsonTree("private_chat");
            if (m_privateChatTarget != null)
            {
                m_categoryTab.SetTab("private");
            }
            else if (m_featureCtrl.IsFeatureOpen("world_chat"))
            {
                m_categoryTab.SetTab("world");
            }
            else
            {
                m_categoryTab.SetTab("nation");
            }
            
            // The lock overlay reflects whether world chat is open, regardless of which tab ends
            // up selected.
            var tab_world = m_categoryTab.gameObject.FindSubObject("world");
            if (m_featureCtrl.IsFeatureOpen("world_chat"))
            {
                tab_world.FindSubObject("lock").SetActive(false);
            }
            else
            {
                tab_world.FindSubObject("lock").SetActive(true);
            }

            // The event payload maps channel names to message lists. For example, while viewing
            // world, an event with only private messages causes no redraw and just lights the
            // private tab's indicator.
            GlobalManager.main_actor.GetEventController().SetEventListener("new_chat", this, delegate(XEvent ev)
            {
                List<JsonTree> chat_list = ev.ps.GetSubJsonTreeList(m_curChannel);
                if (chat_list != null && chat_list.Count > 0)
                {
                    UpdateChatList(m_curChannel);
                }
                if(m_curChannel != "private")
                {
                    chat_list = ev.ps.GetSubJsonTreeList("private");
                    if (chat_list != null && chat_list.Count>0)
                    {
                        xButton("private").gameObject.FindSubObject("indicator").SetActive(true);
                    }
                }
            });
        }
        catch (Exception ex)
        {
            GlobalManager.LogException(ex);
        }
    }

    void UpdateUI()
    {
    }

    /// <summary>
    /// Clears the text in the speak area by resetting the UIInput behind the words label.
    /// </summary>
    void SendFinish()
    {
        UILabel words = xWidget<UIWidget>("speak_area").GetWidget<UILabel>("words");
        words.GetComponent<UIInput>().value = string.Empty;
    }

    void UpdateChatList(string channel)
    {
        try
        {
            // The local player's uid decides, for private rows, whether a message was addressed to
            // this player.
            string uid = m_propCtrl.GetString("uid");
            m_curChannel = channel;
            if (m_curChannel == "private")
            {
                // Opening the private channel clears the unread indicator that the new_chat
                // handler lights.
                xButton("private").gameObject.FindSubObject("indicator").SetActive(false);
            }
            List<JsonTree> chatList = GlobalManager.main_actor.GetChatController().GetChatList(channel);
            GameObject chatListGameObj = gameObject.FindSubObjectRecursive("chat_list");
            GameObject pChatListGameObj = gameObject.FindSubObjectRecursive("private_chat_list");
            GameObject nationChatListGameObj = gameObject.FindSubObjectRecursive("nation_chat_list");

            // Exactly one of the three list objects stays active. Any channel other than "private"
            // or "world" is drawn in the nation list.
            GameObject needFlushChatGameObj;
            if (m_curChannel == "private")
            {
                chatListGameObj.SetActive(false);
                nationChatListGameObj.SetActive(false);
                pChatListGameObj.SetActive(true);
                needFlushChatGameObj = pChatListGameObj;
            }
            else if (m_curChannel == "world")
            {
                chatListGameObj.SetActive(true);
                nationChatListGameObj.SetActive(false);
                pChatListGameObj.SetActive(false);
                needFlushChatGameObj = chatListGameObj;
            }
            else
            {
                chatListGameObj.SetActive(false);
                nationChatListGameObj.SetActive(true);
                pChatListGameObj.SetActive(false);
                needFlushChatGameObj = nationChatListGameObj;
            }

            XList chatList_ = needFlushChatGameObj.GetComponentInChildren<XList>();
            // The XList is resized to the message count so that row i matches message i.
            chatList_.Resize(chatList.Count);
            for (int i = 0; i < chatList.Count; ++i)
            {
                JsonTree msg = chatList[i];
                UIWidget w = chatList_[i];
                GameObject sender = w.gameObject.FindSubObject("sender");
                var chat_sprite = sender.GetWidget<UISprite>("icon_nobility");
                // The sender's nobility level from the message selects the icon from the
                // "nobility" config.
                chat_sprite.SetSpriteName(ConfigManager.GetConfig("nobility", (msg.GetInt("nobility"))).GetString("icon"));
                sender.GetWidget<UILabel>("name").text = msg.GetString("name");
                // Only the world channel fills the nation label, since players there can come from
                // different nations. An unknown nation id leaves the label empty.
                if (m_curChannel == "world")
                {
                    string nationID = msg.GetString("nation_id");
                    JsonTree nationData = NationMgr.instance.GetNationData(nationID);
                    UILabel nationLabel = sender.GetWidget<UILabel>("nation");
                    if (nationData!=null)
                    {
                        nationLabel.SetTextKey(NationMgr.instance.GetNationName(nationID));
                        nationLabel.color = XColorTable.NameToColor(nationData.GetString("color", "white"));
                    }
                    else
                    {
                        nationLabel.text = string.Empty;
                    }
                }
                w.GetWidget<UILabel>("words").text = msg.GetString("words");

                // Clicking a row opens the sender popup, except for the player's own messages,
                // which are matched by uid.
                NGUIEx.SetListener(w.gameObject.GetComponent<UIButton>(), delegate()
                {
                    if (msg.GetString("uid") != GlobalManager.main_actor.GetPropController().GetString("uid"))
                    {
                        UIChatTarget.Show(msg);
                    }
                });

                // On private rows the target side shows the recipient. It uses the player's own
                // arena.nobility and name when the message was sent to them, and the friend's data
                // when the recipient is a friend. Otherwise it stays hidden.
                if(m_curChannel == "private")
                {
                    GameObject target = w.gameObject.FindSubObject("target");
                    string targetUid = msg.GetString("target_uid");
                    if (targetUid == uid)
                    {
                        target.SetActive(true);
                        JsonTree tJson = ConfigManager.GetConfig("nobility", m_propCtrl.GetInt("arena.nobility"));
                        target.GetWidget<UISprite>("icon_nobility").SetSpriteName(tJson.GetString("icon"));
                        target.GetWidget<UILabel>("name").text = m_propCtrl.GetString("name");
                    }
                    else
                    {
                        JsonTree fri = m_friendCtrl.GetFriend(targetUid);
                        if (fri != null)
                        {
                            target.SetActive(true);
                            JsonTree tJson = ConfigManager.GetConfig("nobility", fri.GetInt("nobility"));
                            target.GetWidget<UISprite>("icon_nobility").SetSpriteName(tJson.GetString("icon"));
                            target.GetWidget<UILabel>("name").text = fri.GetString("name");
                        }
                        else
                        {
                            target.SetActive(false);
                        }
                    }
                }
            }

            // The target label shows the chosen private target's name or a localized placeholder;
            // it is blank on the other channels.
            if (channel == "private")
            {
                if (m_privateChatTarget != null)
                {
                    xLabel("private_target").text = m_privateChatTarget.GetString("name");
                }
                else
                {
                    xLabel("private_target").text = Localization.Get("s_no_private_chat_target");
                }
            }
            else
            {
                xLabel("private_target").text = string.Empty;
            }

            GameObject freeTimesObj = gameObject.FindSubObjectRecursive("worldChatFreeTimes");
            GameObject diamondTimesObj = gameObject.FindSubObjectRecursive("worldChatCostDiamonds");
            if (channel == "private")
            {
                freeTimesObj.SetActive(false);
                diamondTimesObj.SetActive(false);
            }else if (channel == "nation")
            {
                freeTimesObj.SetActive(false);
                diamondTimesObj.SetActive(false);
            }
            else
            {
                // World chat shows remaining free messages while any are left, otherwise the
                // diamond cost. For example, 0 free times and a cost of 5 shows "X 5".
                var times = m_chatCtrl.worldChatFreeTimes;
                if (times > 0)
                {
                    diamondTimesObj.SetActive(false);
                    freeTimesObj.SetActive(true);
                    freeTimesObj.GetComponent<UILabel>().text = string.Format(Localization.Get("s_world_chat_free_times"), times);
                }else{
                    diamondTimesObj.SetActive(true);
                    freeTimesObj.SetActive(false);
                    diamondTimesObj.GetComponentInChildren<UILabel>().text = "X " + m_chatCtrl.worldChatNeedDiamond;
                }
            }

            // The send listener is rebound on every redraw and captures this call's channel, so it
            // always sends to the channel currently shown.
            NGUIEx.SetListener(xButton("send"), delegate()
            {
                UILabel words = xWidget<UIWidget>("speak_area").GetWidget<UILabel>("words");
                string w = words.text;
                // Input that is empty after trimming whitespace is rejected with a message before
                // any channel is chosen.
                if (w.Trim().Length == 0)
                {
                    UIMgr.instance.ShowMessage("s_input_is_empty");
                    return;
                }
                // A channel other than the three named ones falls through every branch and sends
                // nothing.
                if (channel == "private")
                {
                    if (m_privateChatTarget == null)
                    {
                        UIMgr.instance.ShowMessage("s_no_private_chat_target");
                        return;
                    }
                    GlobalManager.main_actor.GetChatController().SpeakPrivate(m_privateChatTarget.GetString("uid"), w);
                }
                else if (channel == "world")
                {
                    GlobalManager.main_actor.GetChatController().SpeakWorld(w);
                }
                else if (channel == "nation")
                {
                    GlobalManager.main_actor.GetChatController().SpeakNation(w);
                }
            });
        }
        catch (Exception ex)
        {
            GlobalManager.LogException(ex);
        }
    }
    /// <summary>
    /// Opens the chat window with "private_chat" set, so OnShow selects the private tab with this
    /// target.
    /// </summary>
    public static void StartPrivateChat(JsonTree target)
    {
        UIMgr.instance.ShowUI("ChatMainUI", JsonTree.Create("private_chat", target));
    }
}
