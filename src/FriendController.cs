/*
 * Keeps the local player's friend data in sync with the server and exposes it to the UI. It reads
 * a cached "friend" subtree of the main actor's properties. Actions such as adding, deleting,
 * giving or taking stamina and collecting brokerage first check that cached data, then send a
 * blocking request through the global request manager and run the caller's callback on the
 * response. Read helpers filter, sort and look up friends and heroes from the same subtree. Two
 * guide flags are recomputed when the controller starts and whenever the "friend" property
 * changes.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class FriendController : XActorBehaviour
{
    /// <summary>
    /// Subtree holding "friends", "requests", "my_requests", "give_stamina_list", "suggest_friend",
    /// "hire_hero_list" and "brokerage"; every read helper below goes through it.
    /// </summary>
    private JsonTree m_friend;
    private PropController m_propCtrl;

    /// <summary>
    /// Caches the property controller and friend subtree before running the first guide check,
    /// because that check reads through them. The listener then keeps the guide flags current after
    /// later changes.
    /// </summary>
    protected override void OnStart()
    {
        base.OnStart();
        m_propCtrl = GlobalManager.main_actor.GetPropController();
        m_friend = m_propCtrl.GetSubJsonTree("friend");

        this.gameObject.GetPropController().SetPropertyChangeEventListener("friend", this, (XEvent e) =>
        {
            this.CheckIsFriendEventNeedHandle();
        });
        CheckIsFriendEventNeedHandle();
    }

    /// <summary>
    /// Raises the friend guide markers. The request flag is set while any incoming request exists.
    /// The friend-list flag is set while any friend has stamina waiting. Nothing is updated while
    /// the "friend" feature is closed.
    /// </summary>
    private void CheckIsFriendEventNeedHandle()
    {
        var fc = this.gameObject.GetFeatureController();
        if (!fc.IsFeatureOpen("friend"))
            return;

        var gc = this.gameObject.GetComponent<GuideController>();
        gc.SetHandleState("actor.friend.requset", GetFriendRequestList().Count > 0);

        var friendList = GetFriendList();
        bool bHasFriendGiveStamina = false;
        // Stops at the first friend with stamina above zero, since one is enough to raise the
        // flag.
        foreach (var kv in friendList)
        {
            var friend = kv.Value as JsonTree;
            if (friend.GetFloat("stamina") > 0)
            {
                bHasFriendGiveStamina = true;
                break;
            }
        }

        gc.SetHandleState("actor.friend.friendList", bHasFriendGiveStamina);
    }

    public int maxFriendCount
    {
        get { return this.gameObject.GetMainActorController().maxFriendCount; }
    }

    public int myRequestFriendCount
    {
        get { return GetMyFriendRequestList().Count; }
    }

    public int friendsCount
    {
        get { return GetFriendList().Count(); }
    }

    /// <summary>
    /// Built from the first two entries of the configured int list; a list shorter than two entries
    /// would fail on indexing.
    /// </summary>
    public DateTime giveStaminaResetTime
    {
        get
        {
            var timeList = ConfigManager.GetConfig("misc").GetIntList("friend_give_stamina_reset_time");
            return XDateEx.GetSpecifiedHourTime(timeList[0], timeList[1]);
        }
    }

    /// <summary>
    /// Counts pending outgoing requests against the cap as well as current friends. For example,
    /// with a cap of 50, 45 friends and 5 pending requests, it is already true.
    /// </summary>
    public bool isRequestFriendCountMax
    {
        get { return myRequestFriendCount + friendsCount >= maxFriendCount; }
    }

    public bool isFriendCountMax
    {
        get { return friendsCount >= maxFriendCount; }
    }

    public int brokerage {
        get { return m_friend.GetInt("brokerage"); } 
    }

    #region REQUEST

    /// <summary>
    /// Only current friends are checked against the cap here, not pending requests. The success
    /// message and callback run whenever a response arrives.
    /// </summary>
    public void RequestAddFriend(string uid, EventDelegate.Callback cb)
    {
        if (isFriendCountMax)
        {
            UIMgr.instance.ShowMessage("s_error_friend_count_is_max");
            return;
        }
        var req = new JsonTree();
        req.SetString("uid", uid);
        GlobalManager.requestMgr.Request("/friend/requestAddFriend", req, delegate(string url, JsonTree req2, string e, JsonTree data)
        {
            UIMgr.instance.ShowMessage("s_request_add_friend_success");
            if (cb != null)
                cb();
        }, sync: true);
    }

    public void CancelRequestAddFriend(string uid, EventDelegate.Callback cb)
    {
        var req = new JsonTree();
        req.SetString("uid", uid);
        GlobalManager.requestMgr.Request("/friend/cancelRequestAddFriend", req, delegate(string url, JsonTree req2, string e, JsonTree data)
        {
            if (cb != null)
                cb();
        }, sync: true);
    }

    /// <summary>
    /// On any error code other than "ok" the localized error is shown and the callback is skipped.
    /// On success the returned change set is applied to the property controller before the callback
    /// runs.
    /// </summary>
    public void DelFriend(string uid, EventDelegate.Callback cb)
    {
        var req = new JsonTree();
        req.SetString("uid", uid);
        GlobalManager.requestMgr.Request("/friend/delFriend", req, delegate(string url, JsonTree req2, string e, JsonTree data)
        {
            if (e != "ok")
            {
                UIMgr.instance.ShowMessage(Localization.Get(e));
                return;
            }
            var changeSet = data.GetSubJsonTree("change_set");
            this.gameObject.GetPropController().UpdatePropertySet(changeSet);
            if (cb != null)
                cb();
        }, sync: true);
    }

    public void AgreeAddFriend(string uid, EventDelegate.Callback cb)
    {
        var req = new JsonTree();
        req.SetString("uid", uid);
        GlobalManager.requestMgr.Request("/friend/agreeAddFriend", req, delegate(string url, JsonTree req2, string e, JsonTree data)
        {
            if (cb != null)
                cb();
        }, sync: true);
    }

    public void RefuseAddFriend(string uid, EventDelegate.Callback cb)
    {
        var req = new JsonTree();
        req.SetString("uid", uid);
        GlobalManager.requestMgr.Request("/friend/refuseAddFriend", req, delegate(string url, JsonTree req2, string e, JsonTree data)
        {
            if (cb != null)
                cb();
        }, sync: true);
    }

    public void ClearAllRequest(EventDelegate.Callback cb)
    {
        var req = new JsonTree();
        GlobalManager.requestMgr.Request("/friend/clearAllAddFriendRequest", req, delegate(string url, JsonTree req2, string e, JsonTree data)
        {
            if (cb != null)
                cb();
        }, sync: true);
    }

    /// <summary>
    /// Refused locally while the last gift to this friend is within the 24-hour window. The success
    /// message names the friend and the configured gift amount, and is shown only when a callback
    /// is given.
    /// </summary>
    public void GiveStamina(string uid, EventDelegate.Callback cb)
    {
        var friend = GetFriend(uid);
        if (!IsCanGiveStamina(friend))
        {
            UIMgr.instance.ShowMessage("s_error_give_stamina_tomorrow");
            return;
        }

        var req = new JsonTree();
        req.SetString("uid", uid);
        GlobalManager.requestMgr.Request("/friend/giveStamina", req, delegate(string url, JsonTree req2, string e, JsonTree data)
        {
            if (cb != null)
            {
                string msg = string.Format(Localization.Get("s_give_friend_stamina_success"), friend.GetString("name"), ConfigManager.misc.GetInt("friend_give_stamina"));
                UIMgr.instance.ShowMessage(msg);
                cb();
            }
        }, sync: true);
    }

    /// <summary>
    /// Gated by VIP level, where an equal level passes. For example, a requirement of 3 with VIP 3
    /// proceeds, while VIP 2 shows the tip with 3 filled in. The message reports the count of
    /// friends the server says were served.
    /// </summary>
    public void GiveAllStamina(EventDelegate.Callback cb)
    {
        var needVipLevel = ConfigManager.misc.GetInt("friend_give_all_stamina_vip_level");
        var vipLevel = m_propCtrl.GetInt("vip_level");
        if (needVipLevel > vipLevel)
        {
            var msg = string.Format(Localization.Get("s_friend_open_vip_tip"), needVipLevel);
            UIMgr.instance.ShowMessage(msg);
            return;
        }

        var req = new JsonTree();
        GlobalManager.requestMgr.Request("/friend/giveAllStamina", req, delegate(string url, JsonTree req2, string e, JsonTree data)
        {
            if (cb != null)
            {
                string msg = string.Format(Localization.Get("s_give_n_friend_stamina"), data.GetInt("count"));
                UIMgr.instance.ShowMessage(msg);
                cb();
            }
        }, sync: true);
    }

    /// <summary>
    /// Uses the same VIP gate as giving to all. With isHandleError set, this callback inspects the
    /// error code itself instead of relying on default error handling.
    /// </summary>
    public void TakeAllStamina(EventDelegate.Callback cb)
    {
        var needVipLevel = ConfigManager.misc.GetInt("friend_take_all_stamina_vip_level");
        var vipLevel = m_propCtrl.GetInt("vip_level");
        if (needVipLevel > vipLevel)
        {
            var msg = string.Format(Localization.Get("s_friend_open_vip_tip"), needVipLevel);
            UIMgr.instance.ShowMessage(msg);
            return;
        }

        var req = new JsonTree();
        GlobalManager.requestMgr.Request("/friend/takeAllStamina", req, delegate(string url, JsonTree req2, string e, JsonTree data)
        {
            // This error gets its localized text formatted with the friend cap. Any other non-"ok"
            // code is shown as it arrived.
            if (e == "s_error_take_stamina_tomorrow")
            {
                UIMgr.instance.ShowMessage(string.Format(Localization.Get("s_error_take_stamina_tomorrow"), maxFriendCount));
                return;
            }
            if (e != "ok")
            {
                UIMgr.instance.ShowMessage(e);
                return;
            }

            if (cb != null)
            {
                string msg = string.Format(Localization.Get("s_take_n_friend_stamina"), data.GetInt("count"));
                UIMgr.instance.ShowMessage(msg);
                cb();
            }
        }, sync: true, isHandleError: true);
    }

    /// <summary>
    /// Refused locally when the cached friend has no stamina to collect. On success the tip shows
    /// the configured gift amount rather than the friend's cached value.
    /// </summary>
    public void TakeStamina(string uid, EventDelegate.Callback cb)
    {
        var friend = GetFriend(uid);
        if (!IsCanTakeStamina(friend))
        {
            UIMgr.instance.ShowMessage("s_error_stamina_had_get");
            return;
        }

        var req = new JsonTree();
        req.SetString("uid", uid);
        GlobalManager.requestMgr.Request("/friend/takeStamina", req, delegate(string url, JsonTree req2, string e, JsonTree data)
        {
            if (e == "s_error_take_stamina_tomorrow")
            {
                UIMgr.instance.ShowMessage(string.Format(Localization.Get("s_error_take_stamina_tomorrow"), maxFriendCount));
                return;
            } 
            else if (e != "ok")
            {
                UIMgr.instance.ShowMessage(e);
                return;
            }

            if (cb != null)
            {
                UIFlowTip.FlowGetResourceTip("stamina", Vector3.zero, ConfigManager.misc.GetInt("friend_give_stamina"));
                cb();
            }
        }, sync: true, isHandleError: true);
    }

    /// <summary>
    /// Local checks run in order before any request: the request cap (friends plus pending), the
    /// player's own name, then an existing friend with this exact name.
    /// </summary>
    public void SearchFriendAndFriend(string name_or_id, EventDelegate.Callback cb)
    {
        if (this.isRequestFriendCountMax)
        {
            UIMgr.instance.ShowMessage("s_error_request_friend_count_is_max");
            return;
        }

        if (name_or_id == m_propCtrl.GetString("name"))
        {
            UIMgr.instance.ShowMessage("s_error_can_not_add_yourself_as_friend");
            return;
        }

        // 找本地列表中的人，如果查到了就认为已经是好友了
        if(GetFriendByName(name_or_id) != null)
        {
            UIMgr.instance.ShowMessage("s_error_is_your_friend");
            return;
        }

            var req = new JsonTree();
            req.SetString("name", name_or_id);
            // Shows a confirmation box for the found player. Only the button with index 1 sends
            // the add request, and RequestAddFriend checks the friend cap again.
            SearchFriend(name_or_id, delegate (JsonTree info)
            {
                UIMgr.instance.ShowMessageBox(string.Format(Localization.Get("s_make_sure_request_add_friend"), info.GetString("name")), MessageBoxMode.OK_CANCEL, new UIEventCallback((JsonTree sel) =>
                {
                    if (sel.GetInt("btnIndex") == 1)
                    {
                        RequestAddFriend(info.GetString("uid"), cb);
                    }
                }));
            });
    }

    /// <summary>
    /// When the response carries no "info" subtree, a not-found message is shown with the searched
    /// name and the callback is never called.
    /// </summary>
    public void SearchFriend(string name, UIEventCallback cb)
    {
        var req = new JsonTree();
        req.SetString("name", name);
        GlobalManager.requestMgr.Request("/friend/searchFriend", req, delegate (string url, JsonTree req2, string e, JsonTree data)
        {
            var info = data.GetSubJsonTree("info");
            if(info == null)
            {
                UIMgr.instance.ShowMessage(string.Format(Localization.Get("s_can_not_found_user"), name));
                return;
            }

            if (cb != null)
            {
                cb(info);
            }
        }, sync: true);
    }

    /// <summary>
    /// Throttled locally by IsCanRefresh, so the request is not sent while the minimum interval
    /// since the last refresh has not passed.
    /// </summary>
    public void RefreshSuggestedFriend(EventDelegate.Callback cb)
    {
        if (!this.IsCanRefresh())
        {
            UIMgr.instance.ShowMessage("s_error_refresh_later");
            return;
        }
        GlobalManager.requestMgr.Request("/friend/refreshSuggestFriends", JsonTree.Create(), delegate (string url, JsonTree req2, string e, JsonTree data)
        {
            if (cb != null)
            {
                cb();
            }
        }, sync: true);
    }

    public void TakeBrokerage(EventDelegate.Callback cb)
    {
        // Captured before the request, so the floating tip shows the amount read at call time,
        // unaffected by any later change to the friend data.
        var money = this.brokerage;

        GlobalManager.requestMgr.Request("/friend/takeBrokerage", JsonTree.Create(), delegate(string url, JsonTree req2, string e, JsonTree data)
        {
            if (cb != null)
            {
                UIFlowTip.FlowGetResourceTip("money", Vector3.zero, money);
                cb();
            }
        }, sync: true);
    }

    #endregion

    #region BUSINESS METHOD

    /// <summary>
    /// True only for a positive integer "stamina" entry on the friend.
    /// </summary>
    public bool IsCanTakeStamina(JsonTree friend)
    {
        return friend.GetInt("stamina") > 0;
    }

    /// <summary>
    /// Looks up the last gift time for this friend's uid, falling back to DateTime.MinValue so a
    /// friend never given to always qualifies. It needs strictly more than 24 hours measured
    /// against server time. A gift 23 hours ago returns false, and one 25 hours ago returns true.
    /// </summary>
    public bool IsCanGiveStamina(JsonTree friend)
    {
        DateTime dt = m_friend.GetTime("give_stamina_list." + friend.GetString("uid") + ".give_stamina_time", DateTime.MinValue);
        return XDateEx.GetHoursBetween(dt, GlobalManager.serverTime) > 24;
    }

    public JsonTree GetFriendRequestList()
    {
        return m_friend.GetSubJsonTree("requests");
    }

    public JsonTree GetMyFriendRequestList()
    {
        return m_friend.GetSubJsonTree("my_requests");
    }

    public JsonTree GetHireHeroList()
    {
        return m_friend.GetSubJsonTree("hire_hero_list");
    }

    /// <summary>
    /// Friends are keyed by uid, so a missing uid yields whatever GetSubJsonTree returns for an
    /// absent key.
    /// </summary>
    public JsonTree GetFriend(string uid)
    {
        return GetFriendList().GetSubJsonTree(uid);
    }

    /// <summary>
    /// Attaches the hero's config prototype, looked up by its "id" in the "object" config, on every
    /// call. It returns null when the friend has no "hero" entry.
    /// </summary>
    public JsonTree GetFriendHero(JsonTree friend)
    {
        var hero = friend.GetSubJsonTree("hero");
        if (hero != null)
        {
            hero.prototype = ConfigManager.GetConfig("object", hero.GetString("id"));
        }
        return hero;
    }

    /// <summary>
    /// Returns the hero of the first friend whose "hero.uid" matches. The prototype is filled in
    /// only when it is not already set, and null is returned when no friend matches.
    /// </summary>
    public JsonTree GetFriendHero(string heroUID)
    {
        var friendList = GetFriendList();
        foreach (var kv in friendList)
        {
            var friend = kv.Value as JsonTree;
            if (friend.GetString("hero.uid") == heroUID)
            {
                var hero = friend.GetSubJsonTree("hero");
                if (hero.prototype == null)
                {
                    hero.prototype = ConfigManager.GetConfig("object", hero.GetString("id"));
                }
                return hero;
            }
        }
        return null;
    }

    /// <summary>
    /// Exact name match only; ids are not compared.
    /// </summary>
    public JsonTree GetFriendByName(string name)
    {
        var friendList = GetFriendList();
        foreach (var kv in friendList)
        {
            var friend = kv.Value as JsonTree;
            if (friend.GetString("name") == name)
            {
                return friend;
            }
        }
        return null;
    }

    public JsonTree GetFriendList()
    {
        return m_friend.GetSubJsonTree("friends");
    }

    /// <summary>
    /// Orders friends so those with stamina to take come first. Within each of those two groups,
    /// friends who can be given stamina come before those who cannot. For example, take+give, then
    /// take only, then give only, then neither. List.Sort is not stable, so friends that compare
    /// equal have no fixed relative order.
    /// </summary>
    public List<JsonTree> GetFriendListBySort()
    {
        var list = GetFriendList();
        var trees = new List<JsonTree>();
        foreach (var kv in list)
        {
            trees.Add(kv.Value as JsonTree);
        }
        trees.Sort(delegate(JsonTree a, JsonTree b)
        {
            bool aTake = IsCanTakeStamina(a);
            bool bTake = IsCanTakeStamina(b);
            bool aGive = IsCanGiveStamina(a);
            bool bGive = IsCanGiveStamina(b);
            if (aTake)
            {
                if (bTake)
                {
                    if (aGive)
                    {
                        if (bGive) return 0;
                        return -1;
                    }
                    if (bGive) return 1;
                    return 0;
                }
                return -1;
            }
            else if (bTake)
            {
                return 1;
            }

            if (aGive)
            {
                if (bGive) return 0;
                return -1;
            }
            if (bGive)
                return 1;
            return 0;
        });
        return trees;
    }

    public JsonTree GetSuggestedFriendList()
    {
        return m_friend.GetSubJsonTree("suggest_friend.friends");
    }

    /// <summary>
    /// Scans the supplied tree rather than the cached friend data, so it works for any hired-friend
    /// collection. It returns the first entry whose hero uid matches, or null.
    /// </summary>
    public static JsonTree GetHiredFriend(JsonTree hiredFriends, string heroUID)
    {
        var tree = hiredFriends;
        foreach (var kv in tree)
        {
            var friend = kv.Value as JsonTree;
            if (friend.GetString("hero.uid") == heroUID)
            {
                return friend;
            }
        }
        return null;
    }

    /// <summary>
    /// Adds the lazy prototype lookup on top of GetHiredFriend, and returns null when no hired
    /// friend matches.
    /// </summary>
    public static JsonTree GetHiredFriendHero(JsonTree hiredFriends, string heroUID)
    {
        var friend = GetHiredFriend(hiredFriends, heroUID);
        if (friend != null)
        {
            var hero = friend.GetSubJsonTree("hero");
            if (hero.prototype == null)
            {
                hero.prototype = ConfigManager.GetConfig("object", hero.GetString("id"));
            }
            return hero;
        }
        return null;
    }

    /// <summary>
    /// Needs strictly more seconds than the configured minimum since the last suggestion refresh. A
    /// missing refresh time defaults to DateTime.MinValue, so the first refresh is always allowed.
    /// The interval is measured against the local clock, while stamina gifting uses server time.
    /// </summary>
    public bool IsCanRefresh()
    {
        int r = ConfigManager.GetConfig("misc").GetInt("friend_suggest_refresh_min_second");
        return XDateEx.GetSecondsBetween(m_friend.GetTime("suggest_friend.refresh_time", DateTime.MinValue), DateTime.Now) > r;
    }

    #endregion
}
