/*
 * Shows a small ticker of incoming chat, one message at a time. OnShow subscribes to "new_chat"
 * and appends the messages of every channel in each event to m_flowMsgList. SmartUpdate checks the
 * clock on each update. Every five seconds it shows the oldest queued message as name and words,
 * or hides the message object when the queue is empty. The chat button opens the full chat window.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class UIChatPortable : XUI
{
    /// <summary>
    /// Messages in arrival order; index 0 is the oldest and the next one shown.
    /// </summary>
    List<JsonTree> m_flowMsgList = new List<JsonTree>();
    UIChatPortable()
    {
    }
    GameObject m_message = null;
    /// <summary>
    /// Looked up once by name and cached, so later calls skip the recursive search.
    /// </summary>
    GameObject message
    {
        get
        {
            if (m_message == null)
            {
                m_message = gameObject.FindSubObjectRecursive("Message");
            }
            return m_message;
        }
    }

    float m_lastFlowTime;
    protected override void OnStart()
    {
        base.OnStart();
        try
        {
            // Starting at zero means the first message appears once game time passes five seconds.
            m_lastFlowTime = 0f;
            StartSmartUpdate();

            NGUIEx.SetListener(xButton("chat"), delegate()
            {
                UIMgr.instance.ShowUI("ChatMainUI");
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
            GlobalManager.main_actor.GetEventController().SetEventListener("new_chat", this, delegate(XEvent ev)
            {
                JsonTree cc = ev.ps;
                if (cc == null)
                {
                    return;
                }

                foreach (var pair in cc)
                {
                    string channel = pair.Key;
                    List<JsonTree> chat_list = cc.GetSubJsonTreeList(channel);
                    m_flowMsgList.AddRange(chat_list);
                }
            });
        }
        catch (Exception ex)
        {
            GlobalManager.LogException(ex);
        }
    }

    protected override void SmartUpdate()
    {
        if (Time.time - m_lastFlowTime > 5f)
        {
            m_lastFlowTime = Time.time;
            PlayChatMessage();
        }
    }

    void PlayChatMessage()
    {
        try
        {
            if (m_flowMsgList.Count == 0)
            {
                // The object is activated first because GetComponentInChildren without
                // includeInactive finds nothing on an inactive object, so the label clear would
                // fail.
                if (!message.activeSelf)
                {
                    message.SetActive(true);
                }
                message.GetComponentInChildren<UILabel>().text = string.Empty;
                message.SetActive(false);
            }
            else
            {
                message.SetActive(true);
                JsonTree msg = m_flowMsgList[0];
                // Removing from the front keeps display order equal to arrival order.
                m_flowMsgList.RemoveAt(0);
                message.GetComponentInChildren<UILabel>().text = string.Format(Localization.Get("s_chat_portable"), msg.GetString("name"), msg.GetString("words"));
            }
        }
        catch (System.Exception ex)
        {
            GlobalManager.LogException(ex);
        }
    }

    public static void Show()
    {
        UIMgr.instance.ShowUI("PortableChatUI");
    }

}
