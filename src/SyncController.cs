/*
 * Polls the server on two timers: a slow sync every five minutes that also sends the client UTC
 * offset and language, and a quick sync every thirty seconds. Each reply's "sync" subtree is
 * broadcast as a "slow_sync" or "quick_sync" event to listeners registered through the two setter
 * methods. Both syncs are skipped while the global state is named "editor". The slow reply also
 * corrects client time to the server time and stores the server UTC offset.
 */
using UnityEngine;
using System;

// 数据快速异步同步管理器
public class SyncController : XActorBehaviour
{
    private const int SLOW_SYNC_INTERVAL = 300; // 5 分钟
    private const int QUICK_SYNC_INTERVAL = 30; // 30 秒钟
    bool m_firstQuickSync = true; // 第一次快速同步
    bool m_firstSlowSync = true; // 第一次慢速同步

    protected override void OnStart ()
    {
        base.OnStart ();

        // Both timers first fire at time zero, so the first syncs start at once on start rather
        // than after one interval.
        InvokeRepeating("SlowSync", 0f, (float)SLOW_SYNC_INTERVAL);
        InvokeRepeating("QuickSync", 0f, (float)QUICK_SYNC_INTERVAL);
    }

    public void SetSlowSyncListener(MonoBehaviour who, CsCallbackFunc cb)
    {
        gameObject.GetEventController().SetEventListener("slow_sync", who, cb);
    }

    public void SetQuickSyncListener(MonoBehaviour who, CsCallbackFunc cb)
    {
        gameObject.GetEventController().SetEventListener("quick_sync", who, cb);
    }

    // 快速同步事件
    void QuickSync()
    {
        if (GlobalManager.instance.currentState.name == "editor")
        {
            return;
        }

        GlobalManager.requestMgr.Request("/sync/quickSync", JsonTree.Create(
                "first", m_firstQuickSync
        ), delegate(string url, JsonTree req, string error, JsonTree res)
        {
            // The flag is cleared only when a reply arrives, so a second call sent before that
            // also reports first as true.
            m_firstQuickSync = false;
            gameObject.GetEventController().FireEvent("quick_sync", res.GetSubJsonTree("sync"));
        }, false, false);
    }

    // 慢速同步所有事件
    void SlowSync()
    {
        if (GlobalManager.instance.currentState.name == "editor")
        {
            return;
        }

        int utc_offset = TimeMgr.instance.GetClientUtcOffset();
        string language = LocalizationMgr.language;

        GlobalManager.requestMgr.Request("/sync/slowSync", JsonTree.Create(
                "first", m_firstSlowSync,
                "utc_offset", utc_offset,
                "language", language
        ), delegate(string url, JsonTree req, string error, JsonTree res)
        {
            m_firstSlowSync = false;

            DateTime server_time = res.GetTime("server_time", DateTime.MaxValue);
            // DateTime.MaxValue acts as the marker for a missing "server_time", so client time is
            // only adjusted when the server sends it.
            if (server_time != DateTime.MaxValue)
            {
                // 和服务器时间做校正
                TimeMgr.instance.SyncServerTime(server_time);
            }

            int server_utc_offset = res.GetInt("server_utc_offset");
            TimeMgr.instance.utcOffsetServer = server_utc_offset;

            // 通知系统事件
            gameObject.GetEventController().FireEvent("slow_sync", res.GetSubJsonTree("sync"));
        }, false, false);
    }
}
