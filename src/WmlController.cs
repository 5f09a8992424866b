/*
 * Client side of the "wml" feature for one actor. OnStart caches sibling controllers and the "wml"
 * subtree of the actor's props, and every getter below reads that subtree at call time, so OnStart
 * must run before any other member is used. Most actions follow one pattern: build a JsonTree
 * request, send it through the request manager, and run the optional callback from the response
 * handler. Combat is a chain: StartCombat checks power and eligibility, stores the target ids,
 * rebuilds the opponent actor, requests combatBegin and starts the battle with OnCombatOver as its
 * end handler. OnCombatOver then posts the result with the stored ids, and OnLeaveReturn handles
 * the reply.
 */
using UnityEngine;
using System.Collections.Generic;

public class WmlController : XActorBehaviour {
    private FeatureController m_featureCtrl;
    private PropController m_propCtrl;
    private PropertyCDController m_propertyCdCtrl;
    private TwmController m_twmCtrl;
    private HeroController  m_heroCtrl;

    /// <summary>
    /// Set once in OnStart and never reassigned; the getters and IsSignContract read through it.
    /// </summary>
    private JsonTree m_wmlProp;

    /// <summary>
    /// Ids of the fight in progress. StartCombat sets them, and OnCombatOver and OnLeaveReturn read
    /// them back after the battle ends.
    /// </summary>
    private string m_targetID;
    private string m_targetActorUID;
    /// <summary>
    /// Opponent built for the current fight. Only one is kept, because StartCombat destroys the
    /// previous one before building another.
    /// </summary>
    private GameObject m_opponentActor;

    /// <summary>
    /// Caches the controllers and the wml subtree; later calls dereference m_wmlProp and m_propCtrl
    /// without checks.
    /// </summary>
    protected override void OnStart() {
        base.OnStart();
        m_featureCtrl = gameObject.GetFeatureController();
        m_propCtrl = gameObject.GetPropController();
        m_propertyCdCtrl = gameObject.GetPropertyCDController();
        m_twmCtrl = gameObject.GetTwmController();
        m_heroCtrl = gameObject.GetHeroController();

        m_wmlProp = m_propCtrl.GetSubJsonTree("wml");
    }

    /// <summary>
    /// The UI is chosen inside the syncData callback, so is_sign is read when the response arrives,
    /// not when the method is called.
    /// </summary>
    public void OpenWmlUI() {
		CheckSyncData(delegate() {
			if (IsSignContract()) {
				UIMgr.instance.ShowUI("WmlMainUI");
			} else {
				UIMgr.instance.ShowUI("WmlContractUI");
			}
		});
    }

    /// <summary>
    /// If a contract is already signed, cb runs at once and no request is sent. If the feature is
    /// closed, the open condition is shown and cb is not called. Otherwise fragments, defense team
    /// and mode are sent, and cb runs from the response handler.
    /// </summary>
    public void SignContract(JsonTree d_team, JsonTree fragments, string mode, EventDelegate.Callback cb = null) {
        if (IsSignContract()) {
            if (cb != null) cb();
            return;
        }
        if (!m_featureCtrl.IsFeatureOpen("wml")) {
            UIMgr.instance.ShowMessage(m_featureCtrl.GetFeatureOpenStr("wml"));
            return;
        }

        JsonTree req = new JsonTree();
        req.SetSubJsonTree("fragments", fragments);
        req.SetSubJsonTree("defense_team", d_team);
        req.SetString("mode", mode);

        GlobalManager.requestMgr.Request("wml/signContract", req, delegate(string url, JsonTree body, string error, JsonTree retmsg) {
            UIMgr.instance.ShowMessage("s_sign_wml_contract_success");
            if (cb != null) cb();
        });
    }

    public bool IsSignContract() {
        return m_wmlProp.GetBool("is_sign");
    }
    
    public void UpdateDefenceTeam(JsonTree team, EventDelegate.Callback cb = null) {
        JsonTree req = JsonTree.Create("team", team);

        GlobalManager.requestMgr.Request("wml/updateDefenseTeam", req, delegate(string url, JsonTree body, string error, JsonTree retmsg) {
            if (cb != null) cb();
        });
    }

    /// <summary>
    /// The power check comes first. If wml_power is below the configured cost (for example power 1,
    /// cost 2), the buy flow opens and the method returns, so the caller must start combat again
    /// after buying.
    /// </summary>
    public void StartCombat(JsonTree team, string targetID, string targetActorUID) {
        if (m_propCtrl.GetInt("wml_power") < ConfigManager.misc.GetInt("wml_power_cost")) {
            GlobalManager.main_actor.GetMainActorController().BuyWmlPower(delegate(){
                UIMgr.instance.ShowMessage("s_buy_success");
            });
            return;
        }
        
        string error;
        if (!IsCanCombat(team, out error)) {
            UIMgr.instance.ShowMessage(error);
            return;
        }

        // The ids are stored before the request so that OnCombatOver can attach them to the result
        // message.
        m_targetID = targetID;
        m_targetActorUID = targetActorUID;
        if (m_opponentActor) {
            GameObject.Destroy(m_opponentActor);
        }

        // Returns the target itself or one of its league members, or null when the target id is
        // not in targets.
        JsonTree targetActorProp = GetTargetActorProp(targetID, targetActorUID);

        m_opponentActor = ObjectBuilder.CreateEmptyActor(ACTOR_LIFE.DONT_DELETE, targetActorProp);

        JsonTree req = new JsonTree();
        req.SetSubJsonTree("team", team);
        req.SetString("target_id", targetID);
        req.SetString("target_actor_uid", targetActorUID);

        // The battle starts only in the response handler. hero_state is read at that moment, and
        // OnCombatOver is registered as the on_over handler.
        GlobalManager.requestMgr.Request("/wml/combatBegin", req, delegate(string url, JsonTree req1, string e, JsonTree data) {
			GlobalManager.instance.StartBattle("wml", JsonTree.Create(
				"scene_name", ConfigManager.misc.GetString("wml_scene_name"), 
				"max_battle_time", ConfigManager.misc.GetInt("wml_max_battle_time"),
				"a_player", gameObject,
				"b_player", m_opponentActor,
				"hero_state", heroState,
				"on_over", new XEventHandler(OnCombatOver)));
		});
    }

    /// <summary>
    /// Adds the stored target ids to the battle's msg and posts it to combatOver; OnLeaveReturn
    /// handles the reply.
    /// </summary>
    private void OnCombatOver(XEvent e) {
        JsonTree msg = e.ps.GetSubJsonTree("msg");
        msg.SetString("target_id", m_targetID);
        msg.SetString("target_actor_uid", m_targetActorUID);

        GlobalManager.requestMgr.Request("/wml/combatOver", msg, OnLeaveReturn, true, true);
    }

    /// <summary>
    /// Both the "sign contract first" and "already finished" errors show the finished tip. Any
    /// other error that is not "ok" shows its own text. Both cases go back to the city from the OK
    /// box and skip the combat-over event.
    /// </summary>
    private void OnLeaveReturn(string url, JsonTree req, string error, JsonTree msg) {
        if (error == "s_error_sign_contract_first" || error == "s_wml_had_finished_tip") {
            UIMgr.instance.ShowOKMessageBox("s_wml_had_finished_tip", delegate(){
                CityMgr.instance.EnterCity();
            });
            return;
        }

        if (error != "ok") {
            UIMgr.instance.ShowOKMessageBox(error, delegate(){
                CityMgr.instance.EnterCity();
            });
            return;
        }

        // A repeated submission goes straight to the city, without result UI and without the
        // event.
        if (msg.GetBool("repeat_request")) {
            // 打架已经提交过结果了
            CityMgr.instance.EnterCity();
            return;
        }

        // The result is read from the sent request (the battle's msg), not from the reply.
        string result = req.GetString("result");

        if (result == "success") {
            // Result UI is suppressed while tests run.
            if (!TestManager.instance.isTesting) {
                UIWmlCombatSuccess.Show(msg);
            }
        } else {
            if (!TestManager.instance.isTesting) {
                Debug.Log(msg);
                if (!TestManager.instance.isTesting)
                {
                    UILevelCombatFail.ShowCombatLevelFail("wml");

                    // 显示失败提示碎片藏哪里
                    JsonTree targetActorProp = GetTargetActorProp(m_targetID, m_targetActorUID);
                    // The key is relative to the target prop. For target "t1" and actor "a2" it
                    // reads "t1.a2.wml_combat_count" and defaults to 1 when missing, so the hint
                    // shows unless a count other than 1 is stored.
                    int count = targetActorProp.GetInt(m_targetID + "." + m_targetActorUID + ".wml_combat_count", 1);
                    if (count == 1) {
                        // The hint is posted on the next frame, after ShowCombatLevelFail has run.
                        NextFrame(delegate(XEvent xe) {
                            UIMgr.instance.ShowMessage("s_wml_hidden_fragments");
                        });
                    }
                }
            }
        }
			
        // Reached on both success and failure, carrying the request's result string.
        UIMgr.instance.eventService.FireEvent("bloodbattle_combat_over",
            JsonTree.Create(
                "result", result));
    }

   
    /// <summary>
    /// The contract is checked before the team, so an unsigned player gets the contract error even
    /// with an empty team. error stays empty when true is returned.
    /// </summary>
    public bool IsCanCombat(JsonTree team, out string error) {
        error = string.Empty;

        if (!IsSignContract()) {
            error = "s_error_sign_contract_first";
            return false;
        }
        
        if (team.Count ==0) {
            error = "s_no_enough_team_hero";
            return false;
        }
      
        return true;
    }

	public void AbandonTarget(string targetID, EventDelegate.Callback cb = null) {
		JsonTree req = new JsonTree();
		req.SetString("target_id", targetID);
		GlobalManager.requestMgr.Request("/wml/abandonTarget", req, delegate(string url, JsonTree req1, string e, JsonTree data) {
			if (cb != null) cb();
		});
	}

    //通联
    public void InLeagueWithTarget(string targetID, EventDelegate.Callback cb = null) {
        JsonTree targetActorProp = GetTargetProp(targetID);
        if (targetActorProp == null) {
            UIMgr.instance.ShowMessage("s_error_unknown_wml_target");
            return;
        }

        string message = string.Format(Localization.Get("s_wml_make_sure_in_league"), targetActorProp.GetString("name"));
        UIMgr.instance.ShowOKCancelMessageBox(message, delegate() {
            JsonTree req = new JsonTree();
            req.SetString("target_id", targetID);
            GlobalManager.requestMgr.Request("/wml/inLeagueWithTarget", req, delegate(string url, JsonTree req1, string e, JsonTree data) {
                UIMgr.instance.ShowMessage("s_in_league_request_had_send");
                if (cb != null) cb();
            });
        });
    }


    //agree通联
    public void AgreeInLeagueWithTarget(string actorUID, EventDelegate.Callback cb = null) {

        // No confirmation is asked; the requester's uid is sent as league_uid.
        JsonTree req = new JsonTree();
        req.SetString("league_uid", actorUID);

        GlobalManager.requestMgr.Request("/wml/agreeInLeagueWithTarget", req, delegate(string url, JsonTree req1, string e, JsonTree data) {
            UIMgr.instance.ShowMessage("s_in_league_success");
            if (cb != null) cb();
        });
    }

    //refuse通联请求
    public void RefuseInLeagueWithTarget(string actorUID, EventDelegate.Callback cb = null) {
        // The requester's name for the confirmation text comes from leagues_request, keyed by
        // actorUID.
        JsonTree targetActorProp = leaguesRequest.GetSubJsonTree(actorUID);
        string message = string.Format(Localization.Get("s_wml_make_sure_refuse_in_league"), targetActorProp.GetString("name"));
        UIMgr.instance.ShowOKCancelMessageBox(message, delegate() {
            JsonTree req = new JsonTree();
            req.SetString("league_uid", actorUID);
            GlobalManager.requestMgr.Request("/wml/refuseInLeagueWithTarget", req, delegate(string url, JsonTree req1, string e, JsonTree data) {
                if (cb != null) cb();
            });
        });
    }
        

    public void ResetCD(string targetID, EventDelegate.Callback cb = null) {
        // The confirmation text shows the configured reset cost. The request is sent only if the
        // player confirms.
        string message = string.Format(Localization.Get("s_wml_make_sure_reset_cd"), ConfigManager.misc.GetInt("wml_reset_trace_cd_cost"));
        UIMgr.instance.ShowOKCancelMessageBox(message, delegate() {
            JsonTree req = new JsonTree();
            req.SetString("target_id", targetID);

            GlobalManager.requestMgr.Request("/wml/resetTargetCD", req, delegate(string url, JsonTree req1, string e, JsonTree data) {
                if (cb != null) cb();
            });
        });
    }

    public void DoLottery(UIEventCallback cb) {
        // Zero remaining draws stops here with a message. Otherwise cb receives the reply's
        // lottery subtree.
        if (lotteryTimes == 0) {
            UIMgr.instance.ShowMessage("s_error_wml_lottery_times_empty");
            return;
        }

        JsonTree req = new JsonTree();
        GlobalManager.requestMgr.Request("/wml/doLottery", req, delegate(string url, JsonTree req1, string e, JsonTree data) {
            if (cb != null) cb(data.GetSubJsonTree("lottery"));
        });
    }

    public void GetLotteryBoxs(UIEventCallback cb) {
        JsonTree req = new JsonTree();
        GlobalManager.requestMgr.Request("/wmlLotteryMgr/getLotteryBoxs", req, delegate(string url, JsonTree req1, string e, JsonTree data) {
            // Unlike DoLottery, cb gets the whole reply tree.
            if (cb != null) cb(data);
        });
    }

    public void Revenge(JsonTree rec, EventDelegate.Callback cb = null) {
        JsonTree req = new JsonTree();
        req.SetString("rec_uid", rec.GetString("uid"));
        GlobalManager.requestMgr.Request("/wml/revenge", req, delegate(string url, JsonTree req1, string e, JsonTree data) {
            UIMgr.instance.ShowMessage("s_wml_trace_target_success");
            if (cb != null) cb();
        });
    }

    /// <summary>
    /// All three conditions must hold: the record has at least the configured fragment count (for
    /// example need 3, have 2 gives false), its uid is not yet in revenge, and its is_revenge flag
    /// is false.
    /// </summary>
    public bool IsCanRevenge(JsonTree rec) {
        string uid = rec.GetString("uid");

        int fragmentsCount = JsonTree.GetIDCountObjCount(rec.GetSubJsonTree("fragments"));
        int needCount = ConfigManager.formula.GetInt("wml_revenge_fragment_count");
        if (fragmentsCount < needCount) {
            return false;
        }

        if (revenge.GetSubJsonTree(uid) != null) return false;
        if (rec.GetBool("is_revenge")) return false;

        return true;
    }

    public void TakeWmlPower(JsonTree rec, EventDelegate.Callback cb = null) {
        JsonTree req = new JsonTree();
        req.SetString("rec_uid", rec.GetString("uid"));
        GlobalManager.requestMgr.Request("/wml/takeWmlPower", req, delegate(string url, JsonTree req1, string e, JsonTree data) {
            // The tip shows the configured power amount, not a value taken from the reply.
            UIFlowTip.FlowGetResourceTip("wml_power", Vector3.zero, ConfigManager.formula.GetInt("wml_add_wml_power"));
            if (cb != null) cb();
        });
    }

    /// <summary>
    /// Returns false if this record's uid is already in take_wml_power. Otherwise it returns true
    /// only for a successful record whose b_uid is this actor's uid.
    /// </summary>
    public bool IsCanTakeWmlPower(JsonTree rec) {
        string uid = rec.GetString("uid");
        if (takeWmlPower.GetSubJsonTree(uid) != null) return false;

        if (rec.GetString("result") == "success" && rec.GetString("b_uid") == m_propCtrl.GetString("uid")) return true;

        return false;
    }

    public bool IsTargetInAttack(string targetID) {
        return (targetsInfo.GetString(targetID + ".state") == "in_attack");
    }

    /// <summary>
    /// If actorUID is the target's own uid, the target prop itself is returned. Otherwise the
    /// league member under wml.leagues.&lt;actorUID&gt; of that prop is returned, which may be
    /// null.
    /// </summary>
    public JsonTree GetTargetActorProp(string targetID, string actorUID) {
        JsonTree result = null;
        JsonTree targetProp = GetTargetProp(targetID);
        if (targetProp != null) {
            if (targetProp.GetString("uid") == actorUID) {
                return targetProp;
            }
            return targetProp.GetSubJsonTree("wml.leagues." + actorUID);
        }
        return result;
    }

    public JsonTree GetTargetProp(string targetID) {
        return targets.GetSubJsonTree(targetID);
    }

    public int GetTargetCD(string targetID) {
        // Returns 0 once next_match_time has passed. Otherwise it returns the seconds between that
        // time and server time.
        System.DateTime cdTime = targetsInfo.GetTime(targetID + ".next_match_time");
        if (cdTime < GlobalManager.serverTime) return 0;

        return XDateEx.GetSecondsBetween(cdTime,GlobalManager.serverTime);
    }

    public int GetTargetRemainTime(string targetID) {
        // Same clamping as GetTargetCD, applied to time_out.
        System.DateTime drm = targetsInfo.GetTime(targetID + ".time_out");
        if (drm < GlobalManager.serverTime) return 0;
      
        return XDateEx.GetSecondsBetween(drm, GlobalManager.serverTime);
    }
        
    public bool IsTargetInCD(string targetID) {
        return (targetsInfo.GetString(targetID + ".state") == "in_cd");
    }

    // 防守队伍
    public List<JsonTree> GetDefenseTeamHeros() {
        List<JsonTree> result = new List<JsonTree>();
        if (defenseTeam == null) return result;
        HeroController heroCtrl = gameObject.GetHeroController();
        foreach (KeyValuePair<string, object> pair in defenseTeam) {
            result.Add(heroCtrl.GetHeroByUID(pair.Key));
        }
        FormationController.SortHeros(result);
        return result;
    }

    /// <summary>
    /// cb runs from the response handler, so anything after the sync must go in cb.
    /// </summary>
    public void CheckSyncData(EventDelegate.Callback cb) {
        GlobalManager.requestMgr.Request("/wml/syncData", new JsonTree(), delegate(string url, JsonTree req, string e, JsonTree data) {
            if (cb != null) cb();
        });
    }
        
    #region 国家名
        
    /// <summary>
    /// Robots always get the s_nation_yijie name, whatever their nation_id.
    /// </summary>
    public string GetWmNationName(JsonTree targetProp) {
        return GetWmNationName(targetProp.GetString("nation_id"), targetProp.GetBool("is_robot"));
    }

    /// <summary>
    /// Real nations get their name from NationMgr, which is then localized.
    /// </summary>
    public string GetWmNationName(string nationID, bool isRobot) {
        if (isRobot) return Localization.Get("s_nation_yijie");
        return Localization.Get(NationMgr.instance.GetNationName(nationID));
    }

    #endregion

    /// <summary>
    /// Sums the values and ignores the keys; for example {a:2, b:3} gives 5. Each value goes
    /// through Convert.ToInt32.
    /// </summary>
    public int GetFragmentCount(JsonTree fragments) {
        int result = 0;
        foreach (KeyValuePair<string, object> pair in fragments) {
            result += System.Convert.ToInt32(pair.Value);
        }
        return result;
    }
        
    /// <summary>
    /// The same sum as GetFragmentCount, taken over this actor's own fragments tree.
    /// </summary>
    public int fragmentsCount {
        get {
            int result = 0;
            foreach (KeyValuePair<string, object> pair in fragments) {
                result += System.Convert.ToInt32(pair.Value);
            }
            return result;
        }
    }

    public JsonTree revenge {
        get { return m_wmlProp.GetSubJsonTree("revenge"); }
    }

    public JsonTree takeWmlPower {
        get { return m_wmlProp.GetSubJsonTree("take_wml_power"); }
    }

    public JsonTree myLeaguesRequest {
        get { return m_wmlProp.GetSubJsonTree("my_leagues_request"); }
    }

    public JsonTree leaguesRequest {
        get { return m_wmlProp.GetSubJsonTree("leagues_request"); }
    }

    // 碎片
    public JsonTree fragments {
        get { return m_wmlProp.GetSubJsonTree("fragments"); }
    }

    // 临时碎片
    public JsonTree tempFragments {
        get { return m_wmlProp.GetSubJsonTree("temp_fragments"); }
    }

    #region 排名

    /// <summary>
    /// A rank of -1 means unranked. Other ranks are zero-based, so a stored 0 is shown as 1.
    /// </summary>
    public string wmTwRankDesc {
        get {
            if (wmTwRank != -1)
                return string.Format(Localization.Get("s_wm_tw_rank_desc"), (wmTwRank + 1));
            else
                return Localization.Get("s_wm_tw_rank_desc_no_rank");
        }
    }

    /// <summary>
    /// Same -1 and zero-based rules as wmTwRankDesc.
    /// </summary>
    public string yjFragmentRankDesc {
        get {
            if (yjFragmentRank != -1)
                return string.Format(Localization.Get("s_yj_fragment_rank_desc"), (yjFragmentRank + 1));
            else
                return Localization.Get("s_yj_rank_desc_no_rank");
        }
    }

    /// <summary>
    /// Same -1 and zero-based rules as wmTwRankDesc.
    /// </summary>
    public string nationWmTwRankDesc {
        get {
            if (nationWmTwRank != -1)
                return string.Format(Localization.Get("s_nation_wm_tw_rank"), (nationWmTwRank + 1));
            else
                return Localization.Get("s_nation_wm_tw_no_rank");
        }
    }
    #endregion

    // 武魔势力
    public float wmTw {
        get { return m_wmlProp.GetFloat("wm_tw"); }
    }
       
    public int wmTwRank {
        get { return m_wmlProp.GetInt("wm_tw_rank"); }
    }

    // 英姬 碎片排名
    public int yjFragmentRank {
        get { return m_wmlProp.GetInt("yj_fragment_rank"); }
    }

    // 国家战魔势力
    public int nationWmTwRank {
        get { return m_wmlProp.GetInt("nation_wm_tw_rank"); }
    }

    // 通联
    public JsonTree leagues {
        get { return m_wmlProp.GetSubJsonTree("leagues"); }
    }

    // 目标
    public JsonTree targets {
        get { return m_wmlProp.GetSubJsonTree("targets"); }
    }

    public JsonTree targetsInfo {
        get { return m_wmlProp.GetSubJsonTree("targets_info"); }
    }

  
    public int defenseTeamCombatPower {
        get { return m_wmlProp.GetInt("defense_team_cp"); }
    }

    public JsonTree defenseTeam {
        get { return m_wmlProp.GetSubJsonTree("defense_team"); }
    }

    // 备战队伍
    public JsonTree team {
        get { return m_wmlProp.GetSubJsonTree("team"); }
    }

    public JsonTree heroState {
        get { return m_wmlProp.GetSubJsonTree("hero_state"); }
    }

    // 抽奖次数
    public int lotteryTimes {
        get { return m_wmlProp.GetInt("lottery_times"); }
    }

    // 弱国战力上限
    public float weakNationBuf {
        get { return m_wmlProp.GetFloat("weak_nation_buf"); }
    }

    // 是否显示PVE模式
    public bool isShowPveMode {
        // Compared against a separate config threshold from isOpenPveMode, so showing and opening
        // the mode can require different vip levels.
        get { return m_propCtrl.GetInt("vip_level") >= ConfigManager.misc.GetInt("wml_pve_mode_show_vip_level"); }
    }

    // 是否开启PVE模式
    public bool isOpenPveMode {
        get { return m_propCtrl.GetInt("vip_level") >= ConfigManager.misc.GetInt("wml_pve_mode_open_vip_level"); }
    }
}
