/*
 * Tracks server-driven cooldowns on player properties stored under property_cd and decides when to
 * ask the server for fresh values. CheckSync runs every 2 seconds from OnStart. Outside the Login
 * state, it requests a sync once any entry is due, or before the first successful sync. The
 * SYNCING state blocks repeat requests until the reply arrives or 30 seconds pass.
 * GetRemainingSeconds reads the same entries to give the seconds left on one property's cooldown.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

///@file PropertyCDController.cs
///@brief 同步属性cd
///

///@class PropertyCDController
///@brief 同步属性cd
public class PropertyCDController : XActorBehaviour
{
    enum STATE
    {
        IDLE,
        SYNCING
    }

    STATE m_state;
    float m_lastSyncTime = 0;
    /// <summary>
    /// Also serves as the timeout: a SYNCING state older than this many realtime seconds is reset
    /// to IDLE, so a reply that never comes cannot block syncing for good.
    /// </summary>
    float SYNC_INTERVAL = 30;
    bool m_init = false;            //初始化后，才是正常界面，否则还是登陆界面

    protected override void OnStart()
    {
        m_init = false;
        base.OnStart();
        InvokeRepeating("CheckSync", 0, 2);
    }

    /// <summary>
    /// 返回property剩余cd，当该property对应的节点不存在时，返回0
    /// </summary>
    /// <param name="property"></param>
    /// <returns></returns>
    public int GetRemainingSeconds(string property)
    {
        JsonTree propMemberData = gameObject.GetPropController().GetSubJsonTree("property_cd");
        if (propMemberData == null)
        {
            return 0;   //如果数据还没返回，默认不显示CD显示，这种情况发生于首次登陆
        }

        JsonTree prop = propMemberData.GetSubJsonTree(property);
        if (prop == null)
        {
            return 0;
        }

        // Expiry is restore_time plus cd seconds; a cd of 300 expires five minutes after
        // restore_time.
        DateTime expireTime = prop.GetTime("restore_time").AddSeconds(prop.GetInt("cd"));

        // 时间到了， 或者属性满了
        if (expireTime < TimeMgr.instance.serverTime ||
            gameObject.GetPropController().GetInt(prop.GetString("property")) == prop.GetInt("max_value"))
        {
            return 0;
        }

        // Rounded to the nearest whole second, so 4.6 seconds left reads as 5.
        return Mathf.RoundToInt((float)(expireTime - TimeMgr.instance.serverTime).TotalSeconds);
    }

    void CheckSync()
    {
        if (GlobalManager.instance.currentState.name == "Login")
        {
            return;
        }

        PropController propController = gameObject.GetPropController();

        JsonTree propMemberData = gameObject.GetPropController().GetSubJsonTree("property_cd");
        if (propMemberData == null)
        {
            // 还没请求回来数据
            return;
        }

        bool doSync = false;
        float time = Time.realtimeSinceStartup;
        string reason = string.Empty;

        if (m_state == STATE.SYNCING)
        {
            if (time - m_lastSyncTime > SYNC_INTERVAL)
            {
                // 超时
                m_state = STATE.IDLE;
            }
            else
            {
                return;
            }
        }

        foreach (KeyValuePair<string, object> e in propMemberData)
        {
            JsonTree prop = e.Value as JsonTree;
            // An entry marked full_state is due once its property drops below max_value. Other
            // entries are due once their expiry has passed. The first due entry ends the scan and
            // names the reason.
            if (prop.GetBool("full_state"))
            {
                if (propController.GetInt(prop.GetString("property")) < prop.GetInt("max_value"))
                {
                    doSync = true;
                    reason = prop.GetString("property");
                    break;
                }
            }
            else
            {
                DateTime t = prop.GetTime("restore_time").AddSeconds(prop.GetInt("cd"));

                if (TimeMgr.instance.serverTime > t)
                {
                    doSync = true;
                    reason = prop.GetString("property") + " timing";
                    break;
                }
            }
        }

        if (doSync || !m_init)
        {
            // The first sync is not checked, because m_lastSyncTime starts at 0. Later syncs sent
            // less than 5 seconds apart are logged as errors but still sent.
            if (m_lastSyncTime != 0)
            {
                float ds = time - m_lastSyncTime;
                if (ds < 5) // 请求间隔过短时报错
                {
                    Debug.LogError("sync <5 " + reason);
                }
            }
            m_lastSyncTime = time;
            m_state = STATE.SYNCING;
            // 请求更新
            GlobalManager.requestMgr.Request("property_cd/sync", new JsonTree(), delegate(string url, JsonTree req, string error, JsonTree res)
            {
                m_state = STATE.IDLE;
                m_init = true;
                // A reply without server_time reads as DateTime.MaxValue and leaves the clock
                // unsynced.
                DateTime t = res.GetTime("server_time", DateTime.MaxValue);
                if (t != DateTime.MaxValue)
                {
                    TimeMgr.instance.SyncServerTime(t);
                }

                // The refresh event is skipped if the object was destroyed while the request was
                // pending.
                if (gameObject == null) return;
                gameObject.GetEventController().FireEvent("property_cd.refresh", JsonTree.Empty);

            }, false, false);
        }
    }
}
