/*
 * Holds a list of slow asynchronous message trees with a last-update time, and on start only runs
 * the base start.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

// 异步消息管理器
public class AsyncMsgController : XActorBehaviour
{
    List<JsonTree> m_slowAsyncMsg = new List<JsonTree>(); // 慢速异步消息列表
    DateTime m_slowAsyncMsgUpdateTime = DateTime.MinValue; // 上次慢速异步消息更新时间

    protected override void OnStart ()
    {
        base.OnStart ();
    }
}
