/*
 * Tracks whether the player's daily sign-in needs attention and sends the sign-in requests to the
 * server. OnStart caches the "signin" property subtree and then sets the guide controller's
 * "signin" flag. It re-evaluates that flag whenever the "signin" property changes and on every
 * SmartUpdate tick. The flag is true when a normal sign-in is due, when an extra VIP sign-in is
 * allowed, or when at least three consecutive sign-ins are available to claim. Sign-in state is
 * read from the cached subtree against GlobalManager.serverTime. The month's entries come from the
 * "signin" and "signin_list" configs.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SignInController : XActorBehaviour
{
    private JsonTree m_signInProp = null;
    private PropController m_propCtrl = null;
    protected override void OnStart()
    {
        // Must be assigned before CheckIsNeedHandle runs, because every check reads sign-in times
        // from this subtree.
        m_signInProp = gameObject.GetPropController().GetSubJsonTree("signin");
        m_propCtrl = gameObject.GetPropController();
        
        CheckIsNeedHandle();

        // Re-evaluates the flag whenever the server changes the "signin" property, for example
        // after a sign-in or reward response.
        m_propCtrl.SetPropertyChangeEventListener("signin", this, (e)=>{
            CheckIsNeedHandle();
        });

        m_waitInterval = 600;
        StartSmartUpdate();
    }

    void CheckIsNeedHandle()
    {
        GuideController guideCtrl = gameObject.GetGuideController();
        bool isHandled = false;
        var signInTime = m_signInProp.GetTime("signin_time", DateTime.MinValue);
        // The branches are tried in order and the first true one wins; every branch sets the same
        // flag, so the order only decides how much work is skipped.
        if (IsCanNormalSignIn())
            isHandled = true;
        else if (IsCanVipSignIn(m_propCtrl.GetInt("vip_level")))
            isHandled = true;
        else if (consecSignInCount >= 3)
            isHandled = true;

        guideCtrl.SetHandleState("signin", isHandled);
    }
    protected override void SmartUpdate()
    {
        base.SmartUpdate();
        CheckIsNeedHandle();
    }
    public List<JsonTree> GetSignInList()
    {
        List<JsonTree> signInList = new List<JsonTree>();
        // The month is picked by the reset boundary, not the calendar date. With a reset hour of
        // 5, a call at 03:00 on the 1st counts as the previous day, so the previous month's config
        // is used.
        DateTime todayZeroTime = this.todayZeroTime;
        int year = todayZeroTime.Year;
        int month = todayZeroTime.Month;
        string cfgName = year + "_" + month;

        JsonTree cfg = ConfigManager.GetConfig("signin", cfgName);
        int beginID = cfg.GetInt("begin_id");
        int totalDays = DateTime.DaysInMonth(year, month);
        // endID is exclusive. For example, begin_id 100 in a 30-day month yields entries 100
        // through 129.
        int endID = beginID + totalDays;

        JsonTree signInListCfg = ConfigManager.GetConfig ("signin_list");
        for (int i = beginID; i < endID; i++) {
            JsonTree signInCfg = signInListCfg.GetSubJsonTree (i.ToString ());
            signInList.Add (signInCfg);
        }

        return signInList;
    }
    public void SignIn(UIEventCallback cb)
    {
        JsonTree req = JsonTree.AllocateJsonTree();
            req.Clear();
        GlobalManager.requestMgr.Request ("/signin/signin", req, (url, req2, e, data) => {
            // The pooled request tree is freed only in the response callback, so it is not handed
            // back while the request is in flight.
            JsonTree.FreeJsonTree(req);

            if (cb != null) {
                cb(data);
            }
        });
    }
    public bool IsCanNormalSignIn()
    {
        var nowTime = GlobalManager.serverTime;
        // A missing time defaults to DateTime.MinValue.
        var signInTime = m_signInProp.GetTime ("signin_time", DateTime.MinValue);
        var hoursGap = signInTime.GetHoursBetween(nowTime);
        if (hoursGap >= 24.0d) {
            return true;
        }
        return false;
    }
    public bool IsCanPromptVipSignIn()
    {
        // Passing int.MaxValue makes any level requirement pass. The result then only reflects
        // whether today's entry has a VIP bonus that has not been taken yet.
        return IsCanVipSignIn(int.MaxValue);
    }
    public bool IsCanVipSignIn(int myVipLevel)
    {
        var nowTime = GlobalManager.serverTime;
        var signInTime = m_signInProp.GetTime ("signin_time", DateTime.MinValue);
        var vipSignInTime = m_signInProp.GetTime("vip_signin_time", DateTime.MinValue);

        // A VIP sign-in is only considered within 24 hours of a normal sign-in, and at most once
        // per such window.
        if (signInTime.GetHoursBetween(nowTime) <= 24.0d) {
            // 今天普通签过了
            if (vipSignInTime.GetHoursBetween(nowTime) <= 24.0d) {
                // 今天vip也签过了
                return false;
            }

            // The config month is taken from the last sign-in time, not from the current time.
            int year = signInTime.Year;
            int month = signInTime.Month;
            string cfgName = year + "_" + month;

            JsonTree cfg = ConfigManager.GetConfig("signin", cfgName);
            int beginID = cfg.GetInt("begin_id");

            // The stored count already includes the latest normal sign-in, so minus one selects
            // its entry; e.g. count 5 with begin_id 100 reads entry 104.
            JsonTree signInCfg = ConfigManager.GetConfig("signin_list", beginID + m_signInProp.GetInt("signin_count") - 1);

            int vipLevel = signInCfg.GetInt("vip");
            // A vip value of 0 means the entry has no VIP bonus.
            if (vipLevel > 0 && myVipLevel >= vipLevel)
                return true;
        }

        return false;
    }
    public int signInCount { get { 
        int cnt = m_signInProp.GetInt("signin_count");
        var signInTime = m_signInProp.GetTime ("signin_time", DateTime.MinValue);
        // Only the month numbers are compared, so a sign-in recorded in an earlier month reads as
        // a count of 0.
        if (signInTime.Month != GlobalManager.serverTime.Month)
            return 0;

        return cnt; 
    } }

    public int consecSignInCount { get {
        int cnt = m_signInProp.GetInt("consec_signin_count");
        var signInTime = m_signInProp.GetTime ("signin_time", DateTime.MinValue);
        if (signInTime.Month != GlobalManager.serverTime.Month)
            return 0;

        return cnt;
    } }
    public int todaySignInDate { get {
        DateTime signInTime = m_signInProp.GetTime("signin_time", DateTime.MinValue);
        // Within 24 hours of signing in, the result is one less than the count, so it points at
        // the entry already claimed today. For example, count 5 signed two hours ago gives 4.
        if (signInTime.GetHoursBetween(GlobalManager.serverTime) < 24f)
            return (signInCount - 1);
        else
            return signInCount;
    } }
    private DateTime todayZeroTime { get {
        DateTime zeroTime = XDateEx.GetSpecifiedHourTime(ConfigManager.misc.GetInt("signin_reset_time"), 0);
        if (GlobalManager.serverTime.Hour < ConfigManager.misc.GetInt("signin_reset_time"))
            return zeroTime.AddDays(-1);

        return zeroTime;
    } }
    public void GetConsecSignInRewards(UIEventCallback cb)
    {
        // This uses the same threshold of 3 as CheckIsNeedHandle; below it, a message is shown and
        // no request is sent.
        if (consecSignInCount < 3) {
            UIMgr.instance.ShowMessage("s_error_consec_signin_count_no_enough");
            return;
        }

        JsonTree req = JsonTree.AllocateJsonTree();
            req.Clear();
        GlobalManager.requestMgr.Request ("/signin/getConsecSigninRewards", req, (url, req2, e, data) => {
            JsonTree.FreeJsonTree(req);

            if (cb != null) {
                cb(data);
            }
        });
    }
}
