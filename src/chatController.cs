/*
 * Keeps client-side lists of recent chat messages for the world, nation and private channels, and
 * sends new messages to the server. Incoming messages reach RefreshChatList from two places:
 * quick-sync pushes that carry a chat subtree, and the reply to each send, where the returned
 * message is wrapped under its channel key. RefreshChatList trims each channel to the configured
 * maximum and appends new messages newest first, skipping any whose sn is already listed. It fires
 * new_chat when any channel received messages.
 */
using System;
using UnityEngine;
using System.IO;
using System.Collections.Generic;

///@file ChatController.cs
///@brief 聊天控制器
///

///@class  ChatController
///@brief 聊天控制器
public class ChatController : XActorBehaviour
{
    FeatureController m_featureCtrl;
    JsonTree m_chatProp;
    Dictionary<string, List<JsonTree>> m_chats = new Dictionary<string, List<JsonTree>>();

    ChatController()
    {
    }

    protected override void OnStart()
    {
        base.OnStart();
        m_featureCtrl = GlobalManager.main_actor.GetFeatureController();
        PropController propCtrl = GlobalManager.main_actor.GetPropController();
        m_chatProp = propCtrl.GetSubJsonTree("chat");
        // Only these three channels exist. Any other channel key makes the dictionary indexer
        // throw; inside RefreshChatList that exception is caught and logged.
        m_chats["world"] = new List<JsonTree>();
        m_chats["nation"] = new List<JsonTree>();
        m_chats["private"] = new List<JsonTree>();

        gameObject.GetSyncController().SetQuickSyncListener(this, delegate(XEvent e)
        {
            JsonTree js = e.ps.GetSubJsonTree("chat");
            if (js == null) return;

            RefreshChatList(js);

        });
    }

    public List<JsonTree> GetChatList(string channel)
    {
        return m_chats[channel];
    }

    public static int max_channel_show_count { get { return ConfigManager.misc.GetInt("max_client_chat_show_count"); } }

    public void SpeakPrivate(string target_uid, string words)
    {
        JsonTree msg = JsonTree.Create("channel", "private", "words", words, "target_uid", target_uid);
        __SendWords(msg);
    }

    void __SendWords(JsonTree msg)
    {
        //客户端直接去掉换行符，不等服务器处理
        string s = msg.GetString("words");
        if (!string.IsNullOrEmpty(s))
        {
            // CRLF pairs are removed first and then lone LF characters, so a\r\nb becomes ab.
            s = s.Replace("\r\n", string.Empty); 
            msg.SetString("words",s.Replace("\n", string.Empty));
        }
        GlobalManager.requestMgr.Request(
            "/chat/speak",
            msg,
            delegate(string url, JsonTree req, string error, JsonTree res)
            {
                List<JsonTree> list = new List<JsonTree>();
                list.Add(res.GetSubJsonTree("msg"));

                // The reply is wrapped as {channel: [msg]}, so it goes through the same merge as
                // synced messages.
                JsonTree js = JsonTree.Create(msg.GetString("channel"), list);
                RefreshChatList(js);

                UIMgr.instance.OnEvent("ChatMainUI", "SendFinish", null);

            }, true, false);
    }

    public void SpeakWorld(string words)
    {
        if (!m_featureCtrl.IsFeatureOpen("world_chat"))
        {
            UIMgr.instance.ShowMessage(m_featureCtrl.GetFeatureOpenStr("world_chat"));
            return;
        }

        JsonTree msg = JsonTree.Create("channel", "world", "words", words);
        // With no free world messages left, the player must confirm the diamond cost before the
        // send goes out. Cancelling sends nothing.
        if (worldChatFreeTimes <= 0)
        {
            string tip = string.Format(Localization.Get("s_world_chat_cost_diamond_prompt"), worldChatNeedDiamond);
            UIMgr.instance.ShowOKCancelMessageBox(tip, delegate()
            {
                __SendWords(msg);
            }, null);
        }
        else
        {
            __SendWords(msg);
        }
    }

    public void SpeakNation(string words)
    {
        JsonTree msg = JsonTree.Create("channel", "nation", "words", words);

        __SendWords(msg);
    }

    void RefreshChatList(JsonTree chats)
    {
        try
        {
            bool new_msg_arrival = false;
            foreach (KeyValuePair<string, object> i in chats)
            {
                string channel = i.Key;

                List<JsonTree> new_chats = chats.GetSubJsonTreeList(channel);

                if (new_chats.Count == 0)
                {
                    continue;
                }
                else
                {
                    new_msg_arrival = true;
                }

                List<JsonTree> my_channels = m_chats[channel];
                // The oldest entries are removed first to make room. With a limit of 50, 48
                // messages held and 5 new, the 3 oldest are dropped; the removal is capped at the
                // number held.
                if (my_channels.Count + new_chats.Count > max_channel_show_count)
                {
                    int count = my_channels.Count + new_chats.Count - max_channel_show_count;
                    if (count > my_channels.Count) count = my_channels.Count;

                    if (count > 0)
                        my_channels.RemoveRange(0, count);
                }

                new_chats.Reverse(); // 前端显示，先显示最新公告

                for (int j = 0; j < new_chats.Count; j++)
                {
                    JsonTree c = new_chats[j];
                    // 检测一下有没有重复
                    if (-1 == my_channels.FindIndex(delegate(JsonTree e) { return e.GetInt("sn") == c.GetInt("sn"); }))
                    {
                        my_channels.Add(c);
                    }
                }
            }

            if (new_msg_arrival) // show chat cell activate
            {
                // Listeners receive the whole incoming tree, including channels that had no new
                // messages.
                GlobalManager.main_actor.GetEventController().FireEvent("new_chat", chats);
            }
        }
        catch (Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    public int worldChatFreeTimes
    {
        get
        {
            return m_chatProp.GetInt("world_chat_free_times");
        }
    }

    public DateTime lastWorldChatTime
    {
        get
        {
            // Falls back to DateTime.MinValue when the chat data has no last world chat time.
            return m_chatProp.GetTime("last_world_chat_time", DateTime.MinValue);
        }
    }

    public int worldChatNeedDiamond
    {
        get
        {
            return ConfigManager.misc.GetInt("world_chat_cost_diamond");
        }
    }
}
