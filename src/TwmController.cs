/*
 * Client side of a ranked team match mode. Its properties read the actor's synced "twm" data, and
 * each action posts a request whose callback refreshes UI or calls the caller's callback. A
 * challenge starts in StartCombat, which builds the opponent actor and asks the server to start.
 * The reply launches the battle, and OnTwmOver reports the outcome with the combat seed and
 * sequence, letting the server's result choose the next screen. m_opponentActor carries the
 * opponent through these three steps.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System;
using UnityEngine;

public class TwmController : XActorBehaviour {
	FormationController m_formationCtrl = null;
	PropController m_psCtrl = null;
	HeroController m_heroCtrl = null;
	List<JsonTree> m_matched = new List<JsonTree>();
	GameObject m_opponentActor = null;	

	protected override void OnStart() {
		base.OnStart();
		m_formationCtrl = GetComponent<FormationController>();
		m_psCtrl = gameObject.GetPropController();
		m_heroCtrl = gameObject.GetHeroController();
		// Each slow-sync event refreshes TwmUI, so values shown from the properties below follow
		// server updates.
		gameObject.GetSyncController().SetSlowSyncListener(this, delegate (XEvent ev) {
			UIMgr.instance.OnEvent("TwmUI", "UpdateUI");
        });
	}	

	public JsonTree team {
		get {
			return m_psCtrl.GetSubJsonTree("twm.team");
		}
	}

	public int team_cp {
		get {
			return HeroController.GetTeamCombatPower(GetAttackTeamHeros());
		}
	}

	public int tw {
		get {
			return m_psCtrl.GetInt("twm.tw");
		}
	}

	public int max_tw {
		get {
			return m_psCtrl.GetInt("twm.max_tw");
		}
	}

	/// <summary>
	/// The stored rank is zero-based, so adding 1 gives the shown rank: stored 0 displays as 1.
	/// best_rank does the same.
	/// </summary>
	public int rank {
		get {
			return m_psCtrl.GetInt("twm.rank") + 1;
		}
	}

	public int best_rank {
		get {
			return m_psCtrl.GetInt("twm.best_rank") + 1;
		}
	}

	public float bonus_add_percent {
		get {
			return (float)(m_psCtrl.GetInt("twm.bonus_add_p"));
		}
	}

	public int defense_team_cp {
		get {
			return HeroController.GetTeamCombatPower(GetDefenseTeamHeros());
		}
	}

	public JsonTree defense_team {
		get {
			return m_psCtrl.GetSubJsonTree("twm.defense_team");
		}
	}

	public int max_challenge_times {
		get {
			return ConfigManager.misc.GetInt("twm_max_challenge_times");
		}
	}

	public int challenge_times {
		get {
			return m_psCtrl.GetInt("twm.challenge_times");
		}
	}

	public DateTime challenge_cd {
		get {
			return m_psCtrl.GetTime("twm.challenge_cd");
		}
	}

	public string rank_desc {
		get {
			return string.Format(Localization.Get("s_twm_my_rank_desc"), rank).ToString();
		}
	}

	public void AssessTw(EventDelegate.Callback cb) {
		GlobalManager.requestMgr.Request("/twm/assessTw", JsonTree.Create(), delegate (string url, JsonTree req, string error, JsonTree res) {
			// The rank change is old_rank minus rank, so moving from stored 9 to stored 4 passes
			// 5. The ranks are shifted to one-based like the properties.
			UITwmRankPrompt.Show(res.GetInt("best_rank") + 1, res.GetInt("rank") + 1, res.GetInt("old_rank") - res.GetInt("rank"), res.GetInt("twm_rank_diamonds"));
			UIMgr.instance.OnEvent("ArenaEntryUI", "UpdateUI");
			if (cb != null) {
				cb();
			}			
		});
	}

	public void ClearChallengeCD(EventDelegate.Callback cb) {
		GlobalManager.requestMgr.Request("/twm/clearChallengeCD", JsonTree.Create(), delegate (string url, JsonTree req, string error, JsonTree res) {
			if (cb != null) {
				cb();
			}
		});
	}

	/// <summary>
	/// Seconds left until challenge_cd by server time, truncated and clamped at 0: a cooldown 2.7
	/// seconds away returns 2, and a past one returns 0.
	/// </summary>
	public int GetRemainingCD() {
		TimeSpan ts = challenge_cd - GlobalManager.serverTime;
		double totalSeconds = ts.TotalSeconds;
		if (totalSeconds < 0) {
			totalSeconds = 0;
		}
		return (int)totalSeconds;
	}

	public void StartCombat(JsonTree opponent) {
		// Both checks use synced data and return before any opponent actor or request is created.
		if (challenge_times <= 0) {
			UIMgr.instance.ShowMessage("s_arena_no_challenge_times");
			return;
		}
		if (team == null || team.Count < 1) {
			UIMgr.instance.ShowMessage("s_no_enough_team_hero");
			return;
		}
		// Only one opponent actor is kept, so an earlier one is destroyed before the new one
		// replaces it.
		if (m_opponentActor) {
			Destroy(m_opponentActor);
		}
		// The opponent actor is built from the opponent data, and its uid identifies the opponent
		// in both startCombat and endCombat.
		m_opponentActor = ObjectBuilder.CreateEmptyActor(ACTOR_LIFE.DONT_DELETE, opponent);

		JsonTree p = JsonTree.Create("opponent_uid", m_opponentActor.GetPropController().GetString("uid"));
		GlobalManager.requestMgr.Request("twm/startCombat", p, OnStartCombatReturn);
	}

	void OnStartCombatReturn(string url, JsonTree req, string error, JsonTree msg) {
		
        // The server reply is not read. The battle always starts with this actor as side a and the
        // opponent as side b, and OnTwmOver runs when it ends.
        GlobalManager.instance.StartBattle("twm", JsonTree.Create(
            "a_player", gameObject,
            "b_player", m_opponentActor,
			"max_battle_time", ConfigManager.misc.GetInt("twm_max_battle_time"),
            "on_over", new XEventHandler(OnTwmOver)));
	}

	public void UpdateTeamConfig(bool attack_team, List<string> hero_uids, EventDelegate.Callback cb) {
		// Teams are sent as a tree keyed by hero uid with empty values, the same shape
		// GetAttackTeamHeros reads from twm.team.
		JsonTree team = new JsonTree();
		foreach (var it in hero_uids) {
            team.SetSubJsonTree(it, new JsonTree());
        }
		if (attack_team) {
			GlobalManager.requestMgr.Request("twm/updateAttackTeam", JsonTree.Create("team", team), delegate(string url, JsonTree req, string error, JsonTree res) {
				if (cb != null) {
					cb();
				}
			});
		} else {
			GlobalManager.requestMgr.Request("twm/updateDefenseTeam", JsonTree.Create("team", team), delegate(string url, JsonTree req, string error, JsonTree res) {
				if (cb != null) {
					cb();
				}
			});
		}		
	}

	private void OnTwmOver(XEvent ev) {
        var seq = CombatVerifyMgr.instance.GetCombatSequence();
		GameObject winner = ev.ps.GetObject("winner") as GameObject;
		// The local result is sent to the server, but the value in the response replaces it before
		// the screen is chosen.
		string result = (gameObject == winner ? Protocol.COMBAT_RESULT_SUCCESS: Protocol.COMBAT_RESULT_FAIL);
		GlobalManager.requestMgr.Request("twm/endCombat", JsonTree.Create(
			"result", result,
            "seed", GlobalManager.instance.currentBattleState.combatSeed,
			"opponent_uid", m_opponentActor.GetPropController().GetString("uid"),
            "seq", seq), delegate(string url, JsonTree req, string err, JsonTree res) {
                // When the server flags the request as a repeat, the player is sent back to the
                // city and no result screen is shown.
                if (res.GetBool("repeat_request")) {
                    CityMgr.instance.EnterCity();
                    return;
                }
                result = res.GetString("result");
                if (result == Protocol.COMBAT_RESULT_SUCCESS) {
                    UIMgr.instance.ShowUI("TwmRewardUI", res);
                } else {
                    UILevelCombatFail.ShowCombatLevelFail("twm");
                }
        });
	}

	/// <summary>
	/// Heroes are looked up by the uid keys of twm.team and sorted ascending by lineup type. A
	/// missing team gives an empty list.
	/// </summary>
	public List<JsonTree> GetAttackTeamHeros() {
		List<JsonTree> l = new List<JsonTree>();
		JsonTree team = m_psCtrl.GetSubJsonTree("twm.team");
		if (team == null) {
			return l;
		}
		HeroController heroController = gameObject.GetHeroController();
		foreach (KeyValuePair<string, System.Object> it in team) {
			l.Add(heroController.GetHeroByUID(it.Key));
		}
        l.Sort(delegate (JsonTree e1, JsonTree e2) {
            return HeroController.GetHeroLineUpType(e1).CompareTo(HeroController.GetHeroLineUpType(e2));
        });
		return l;
	}

	public List<JsonTree> GetDefenseTeamHeros() {
		List<JsonTree> l = new List<JsonTree>();
		JsonTree team = m_psCtrl.GetSubJsonTree("twm.defense_team");
		if (team == null) {
			return l;
		}
		HeroController heroController = gameObject.GetHeroController();
		foreach (KeyValuePair<string, System.Object> it in team) {
			l.Add(heroController.GetHeroByUID(it.Key));
		}
		l.Sort(delegate (JsonTree e1, JsonTree e2) {
			return HeroController.GetHeroLineUpType(e1).CompareTo(HeroController.GetHeroLineUpType(e2));
		});
		return l;
	}

	public void MatchOpponents(EventDelegate.Callback cb) {
		GlobalManager.requestMgr.Request("/twm/matchOpponents", JsonTree.Create(), delegate(string url, JsonTree req, string error, JsonTree res) {
			if (cb != null) {
				cb();
			}
		});
	}	

	/// <summary>
	/// Every call returns the same list instance after clearing it, so a list a caller still holds
	/// changes on the next call.
	/// </summary>
	public List<JsonTree> GetMatchedActorList() {
		m_matched.Clear();
		JsonTree opponents = gameObject.GetPropController().GetSubJsonTree("twm.match.opponents");
		if (opponents == null) {
			return m_matched;
		}		
		foreach (var it in opponents) {
			JsonTree o = it.Value as JsonTree;
			m_matched.Add(o);
		}
		return m_matched;
	}

	public JsonTree GetTwmInfo() {
		JsonTree twmInfo = gameObject.GetPropController().GetSubJsonTree("twm");
		return twmInfo;
	}

	/// <summary>
	/// Membership is checked against the keys of "arena.team", comparing each key with the hero's
	/// uid.
	/// </summary>
	public bool IsInTeam(JsonTree hero) {
		JsonTree team = m_psCtrl.GetSubJsonTree("arena.team");
		if (team == null)
			return false;
		foreach (var it in team) {
			if (it.Key == hero.GetString("uid")) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Adds up each attack hero's combat power one by one, while team_cp passes the whole list to
	/// HeroController.GetTeamCombatPower.
	/// </summary>
	public int GetTeamCombatPower() {
		List<JsonTree> heroes = GetAttackTeamHeros();
		int totalCp = 0;
		foreach (JsonTree it in heroes) {
			totalCp += HeroController.GetCombatPower(it);
		}
		return totalCp;
	}	

	public void BuyChallengeTimes() {
		var mc = GlobalManager.main_actor.GetMainActorController();
		// Purchases are capped by the main actor's limit. The cost config is chosen by how many
		// purchases were already made, and the request is sent only after the player confirms.
		if (mc.buy_twm_times >= mc.max_buy_twm_times) {
			UIMgr.instance.ShowMessage("s_buy_times_used_up");
			return;
		}
		var br_cfg = mc.GetBuyResourceCfg(mc.buy_twm_times);
		string content = string.Format(Localization.Get("s_buy_twm_prompt"), br_cfg.GetInt("buy_twm_times"), br_cfg.GetInt("buy_twm_times_count"), mc.buy_twm_times).ToString();
        UIMgr.instance.ShowOKCancelMessageBox(content, delegate {
            GlobalManager.requestMgr.Request("/vip/buyTwmChallengeTimes", new JsonTree(), (_url, _par, _error, _res) => {
                UIMgr.instance.OnEvent("TwmUI", "UpdateUI");
            });
        });
	}
	
	/// <summary>
	/// Open only when the TWM feature is unlocked and the arena nobility reaches twm_need_nobility.
	/// </summary>
	public bool IsOpen() {
		FeatureController fc = GlobalManager.main_actor.GetFeatureController();
		if (!fc.IsFeatureOpen(FEATURE.TWM)) {
			return false;
		}
		int nobility = gameObject.GetArenaController().nobility.GetInt("nobility");
		if (nobility < ConfigManager.misc.GetInt("twm_need_nobility")) {
			return false;
		}
		return true;
	}

    [ContextMenu("Test")]
    void __Test() {
        StartCoroutine(Test());
    }

    public override IEnumerator Test() {
        yield return null;
    }
}
