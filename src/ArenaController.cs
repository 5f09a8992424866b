/*
 * Arena features for the player's actor: it reads arena state from "arena.*" properties, sends
 * team, matching, combat and purchase requests, and derives values for the UI. A challenge goes
 * StartCombat, then "arena/startCombat", then OnStartCombatReturn starts an "arena" battle with
 * this actor as A and a new opponent actor as B, and OnArenaOver sends the result, seed and combat
 * sequence to "arena/endCombat" and shows rewards. m_matched mirrors arena.match.opponents and is
 * refreshed on start, after matching and after each combat. Team edits send the complete new uid
 * list to the server.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class ArenaController : XActorBehaviour {
	const string MP_SPAWN_POINT = "HeroSpawnPoint";
	const string OPP_SPAWN_POINT = "OpponentSpawnPoint";

	/// <summary>
	/// Filled by UpdateMatchedOpponents; GetMatchedActors returns this same list object, so a
	/// caller's reference reflects later refreshes.
	/// </summary>
	List<JsonTree> m_matched = new List<JsonTree>();

	FormationController m_formationCtrl = null;
	PropController m_psCtrl = null;
	HeroController m_heroCtrl = null;

	/// <summary>
	/// Both StartCombat and OnArenaOver need this actor's uid, so it lives across the whole battle
	/// and is destroyed only when the next challenge starts.
	/// </summary>
	GameObject m_opponentActor = null;

	protected override void OnStart()
	{
		base.OnStart ();

		m_formationCtrl = gameObject.GetComponent<FormationController> ();
		m_psCtrl = gameObject.GetPropController ();
		m_heroCtrl = gameObject.GetHeroController ();

		// On each change of arena.nobility, the level-up UI is shown after a one-second delay.
		gameObject.GetPropController()
			.SetPropertyChangeEventListener("arena.nobility", this, delegate(XEvent ev1){
				DelayCall(1.0f, delegate(XEvent ev2){
					UINobilityLevelup.Show();
				});
			});

		UpdateMatchedOpponents ();
	}

	public JsonTree team
	{
		get { return m_psCtrl.GetSubJsonTree("arena.team"); }
	}

	/// <summary>
	/// A main-player hero relives at HeroSpawnPoint, any other hero at OpponentSpawnPoint.
	/// </summary>
	void OnRequestLive(XEvent e)
	{
		GameObject go = e.ps.GetObject("gameObject") as GameObject;
		if (go.IsMainPlayerHero()) {
			Relive(go, MP_SPAWN_POINT);
		}
		else {
			Relive(go, OPP_SPAWN_POINT);
		}
	}

	void Relive(GameObject go, string sp)
	{
		GameObject sgo = GameObject.Find(sp);
		go.GetBehaviorController().GotoState("Relive", 
			JsonTree.Create("relive_sp", sgo));
	}

	public JsonTree nobility
	{
		get { return ConfigManager.GetConfig("nobility", m_psCtrl.GetString("arena.nobility")); }
	}

	/// <summary>
	/// Returns null when the level is at or above misc max_nobility; otherwise the next level's
	/// config, e.g. level 3 with a max of 10 gives the config for 4.
	/// </summary>
	public JsonTree next_nobility
	{
		get {
			int v = m_psCtrl.GetInt("arena.nobility");
			if(v >= ConfigManager.GetConfig("misc").GetInt("max_nobility"))
				return null;
			v ++;
			return ConfigManager.GetConfig("nobility", v);
		}
	}

	public int max_challenge_times
	{
		get { return nobility.GetInt("max_challenge_times"); }
	}

	public int challenge_times
	{
		get { return m_psCtrl.GetInt("arena.challenge_times"); }
	}

	public int max_match_times
	{
		get { return ConfigManager.misc.GetInt("max_match_times"); }
	}

	public int match_times
	{
		get { return m_psCtrl.GetInt("arena.match_times"); }
	}

	public int rank
	{
		get { return m_psCtrl.GetInt("arena.rank"); }
	}

	public int stars_weekly
	{
		get { return m_psCtrl.GetInt("arena.stars_weekly"); }
	}

	/// <summary>
	/// Rank -1 means unranked. Otherwise it shows the percentage of entries below this rank, with
	/// integer division: rank 25 of 200 gives 100 * 175 / 200 = 87.
	/// </summary>
	public string rank_desc
	{
		get { 
			if(m_psCtrl.GetInt("arena.rank") != -1) {
				int total = m_psCtrl.GetInt("arena.rank_size");
				int rank = m_psCtrl.GetInt("arena.rank");

				int upper_percentage = (100 * (total - rank) / total);
				return string.Format(Localization.Get("s_arena_rank_desc_have_rank"), upper_percentage).ToString();
			}
			return Localization.Get("s_arena_rank_desc_no_rank");
		}
	}

	/// <summary>
	/// Remaining challenges and a non-empty team are checked before anything is built; the previous
	/// opponent actor is then replaced by a fresh DONT_DELETE actor made from the opponent data.
	/// </summary>
	public void StartCombat(JsonTree opponent)
	{
		if (challenge_times <= 0) {
			UIMgr.instance.ShowMessage("s_arena_no_challenge_times");
			return;
		}

		if(team == null || team.Count < 1) {
			UIMgr.instance.ShowMessage("s_no_enough_team_hero");
			return;
		}

		if (m_opponentActor != null)
			GameObject.Destroy (m_opponentActor);

		m_opponentActor = ObjectBuilder.CreateEmptyActor (ACTOR_LIFE.DONT_DELETE, opponent);

		//request verification
		JsonTree ps = JsonTree.Create (
			"opponent_uid", m_opponentActor.GetPropController().GetString("uid"));
		GlobalManager.requestMgr.Request("arena/startCombat", ps,
			OnStartCombatReturn);
	}

	void OnStartCombatReturn(string url, JsonTree req, string error, JsonTree msg)
	{
		// OnArenaOver is passed as the battle's on_over handler, and the time limit comes from
		// misc arena_max_battle_time.
		GlobalManager.instance.StartBattle("arena", JsonTree.Create(
			"a_player", gameObject,
			"b_player", m_opponentActor,
			"max_battle_time", ConfigManager.misc.GetInt("arena_max_battle_time"),
			"on_over", new XEventHandler(OnArenaOver)));
	}

	/// <summary>
	/// Each uid becomes a key with an empty tree, so the server gets the whole team and not a
	/// change. cb runs on every reply, whatever its error.
	/// </summary>
	public void UpdateTeamConfig(List<string> hero_uids, EventDelegate.Callback cb)
	{
		JsonTree team = new JsonTree();

		foreach(string hero_uid in hero_uids)
		{
			team.SetSubJsonTree (hero_uid, new JsonTree ());
		}

		GlobalManager.requestMgr.Request("arena/updateTeam",
			JsonTree.Create ("team", team),
			delegate(string url, JsonTree req, string error, JsonTree res){
			if(cb != null)
				cb ();
		});
	}

	public void AddHeroToTeam(JsonTree hero, EventDelegate.Callback cb)
	{
		// Adding does nothing if the hero is already in the team or the team is full at misc
		// max_team_hero_count; otherwise the uid is appended to the current keys.
		if (IsInTeam (hero))
			return;

		if (team != null && team.Count >= ConfigManager.GetConfig("misc").GetInt("max_team_hero_count"))
			return;

		List<string> hero_uids = team != null ? team.Keys.ToList () : new List<string> ();

		hero_uids.Add (hero.GetString ("uid"));
		UpdateTeamConfig (hero_uids, cb);
	}

	public void RemoveHeroFromTeam(JsonTree hero, EventDelegate.Callback cb)
	{
		if (!IsInTeam (hero))
			return;

		List<string> hero_uids = team.Keys.ToList ();

		hero_uids.Remove (hero.GetString ("uid"));
		UpdateTeamConfig (hero_uids, cb);
	}

	void OnArenaOver(XEvent ev)
	{
		List<JsonTree> combat_seq = CombatVerifyMgr.instance.GetCombatSequence ();

		GameObject winner = ev.ps.GetObject ("winner") as GameObject;
		// The result is "success" only when this actor is the winner.
		string result = (gameObject == winner ? "success" : "fail");

		GlobalManager.requestMgr.Request("arena/endCombat",
			JsonTree.Create ("result", result, 
			                 "seed", GlobalManager.instance.currentBattleState.combatSeed,
			                 "opponent_uid", m_opponentActor.GetPropController().GetString("uid"),
			                 "seq", combat_seq),
			delegate(string url, JsonTree req, string err, JsonTree res) {
			// When the server flags repeat_request, the player returns to the city and neither the
			// opponent refresh nor the reward UI follows.
			if(res.GetBool("repeat_request")) //client data is invalid
			{
				CityMgr.instance.EnterCity();
				return;
			}

			UpdateMatchedOpponents();

			UIMgr.instance.ShowUI("ArenaRewardUI", res);
		});
	}


	public List<JsonTree> GetTeamHeros()
	{
		List<JsonTree> heros = new List<JsonTree>();

		JsonTree team = m_psCtrl.GetSubJsonTree ("arena.team");
		if(team == null)
			return heros;

		HeroController ctrl = gameObject.GetHeroController ();
	
		foreach(KeyValuePair<string, object> o in team)
		{
			heros.Add(ctrl.GetHeroByUID(o.Key));
		}

		// Heroes are ordered by ascending lineup type.
		heros.Sort (delegate(JsonTree e1, JsonTree e2){
			HERO_LINEUP_TYPE status1 = HeroController.GetHeroLineUpType(e1);
			HERO_LINEUP_TYPE status2 = HeroController.GetHeroLineUpType(e2);
			return status1.CompareTo(status2);
		});

		return heros;
	}

	public void MatchOpponents(EventDelegate.Callback cb)
	{
		GlobalManager.requestMgr.Request("/arena/matchOpponents", JsonTree.Create(),
		delegate(string url, JsonTree req, string error, JsonTree res) {
			UpdateMatchedOpponents();
			if(cb != null) cb();
		});
	}

	void UpdateMatchedOpponents()
	{
		// The list is cleared first so refreshes never pile up entries; it stays empty when no
		// opponents tree exists.
		DestroyMatchedActors ();

		JsonTree matched = gameObject.GetPropController().GetSubJsonTree("arena.match.opponents");

		if (matched == null)
						return;

		foreach(KeyValuePair<string, object> o in matched)
		{
			JsonTree jt = (o.Value as JsonTree);
			m_matched.Add (jt);
		}
	}


	public List<JsonTree> GetMatchedActors()
	{
		return m_matched;
	}

	void DestroyMatchedActors()
	{
		m_matched.Clear ();
	}

	public JsonTree GetArenaInfo()
	{
		JsonTree ainfo = gameObject.GetPropController().GetSubJsonTree("arena");
		// The current nobility level's config is attached as the arena tree's prototype each time
		// this is called.
		ainfo.prototype = ConfigManager.GetConfig("nobility", ainfo.GetString("nobility"));
		return ainfo;
	}

	//get consecutive win threshold and reward star, [0,0] mean no more threshold
	public void getConsecWinThreshold(int consec_win, out int threshold, out int reward_stars)
	{
		JsonTree ainfo = GetArenaInfo();
		List<int> rcws = ainfo.GetIntList("reward_consec_wins_stars");

		threshold = 0;
		reward_stars = 0;

		for(int i=0; i<rcws.Count-1; i+=2)
		{
			if(consec_win < rcws[i])
			{
				threshold = rcws[i];
				break;
			}
			else
			{
				threshold = rcws[i];
				reward_stars = rcws[i+1];
			}
		}
	}

	//For teammates===============

	public bool IsInTeam(JsonTree hero)
	{
		JsonTree team = m_psCtrl.GetSubJsonTree("arena.team");
		if(team == null)
			return false;
		foreach(KeyValuePair<string, object> o in team)
		{
			if(o.Key == hero.GetString("uid"))
				return true;
		}
		return false;
	}


	public int GetTeamCombatPower()
	{
		List<JsonTree> hs = GetTeamHeros ();
		int total = 0;

		foreach(JsonTree h in hs)
		{
			total += HeroController.GetCombatPower (h);
		}
		return total;
	}

	//get remaining time to try the hero again in challenge.

	/// <summary>
	/// Gets the hero CD. Return 0 if no CD.
	/// </summary>
	/// <returns>The hero CD in seconds.</returns>
	/// <param name="hero">Hero.</param>
	public int GetHeroCD(JsonTree hero)
	{
		JsonTree ainfo = GetArenaInfo();

		JsonTree ccd = ainfo.GetSubJsonTree("hero_cd");
		JsonTree heroCD = ccd.GetSubJsonTree(hero.GetString("uid"));
		
		if(heroCD == null)
			return 0;
		
		DateTime cd = heroCD.GetTime("next_restore_time");
		DateTime now = GlobalManager.serverTime;
		if(now > cd)
			return 0;	
		
		return (int)(cd - now).TotalSeconds;
	}

	//购买挑战
	public void BuyChallengeTimes()
	{
		MainActorController main_actor_ctrl = GlobalManager.main_actor.GetMainActorController();
		if(main_actor_ctrl.buy_arena_times >= main_actor_ctrl.max_buy_arena_times) {
			UIMgr.instance.ShowMessage("s_buy_times_used_up");
			return;
		}

		JsonTree cfg = main_actor_ctrl.GetBuyResourceCfg(main_actor_ctrl.buy_arena_times);
		string msg = string.Format(Localization.Get("s_buy_arena_prompt"),
		                                cfg.GetInt("buy_arena_times"),
		                                cfg.GetInt("buy_arena_times_count"),
		                                main_actor_ctrl.buy_arena_times).ToString();

		UIMgr.instance.ShowOKCancelMessageBox(msg, delegate() {
			GlobalManager.requestMgr.Request("/vip/buyArenaChallengeTimes",
		                                 new JsonTree(), 
			                                 delegate(string url, JsonTree req, string error, JsonTree res) {
			                                 	UIMgr.instance.OnEvent("ArenaUI", "UpdateUI", null);
		                                 });
		}, delegate() {
		});
	}

	public static string GetNobilityName(int n)
	{
		return Localization.Get(ConfigManager.GetConfig("nobility", n).GetString("name"));
	}

	public bool IsOpen()
	{
		return gameObject.GetFeatureController().IsFeatureOpen ("ArenaUI");
	}

	[ContextMenu("Test")]
	void __Test()
	{
		StartCoroutine (Test());
	}

	public override IEnumerator Test()
	{
		yield return StartCoroutine (CheckScript ());
	}

	/// <summary>
	/// Asserts for every nobility config that reward_consec_wins_stars and reward_items come in
	/// pairs, which getConsecWinThreshold's pair loop relies on, and that every level except 1 has
	/// a daily_mail_id.
	/// </summary>
	IEnumerator CheckScript()
	{
		JsonTree cfg = ConfigManager.GetConfig ("nobility");
		foreach(KeyValuePair<string, object> o in cfg)
		{
			JsonTree n_cfg = (o.Value as JsonTree);

			GlobalManager.Assert(n_cfg.GetIntList("reward_consec_wins_stars").Count % 2 == 0);
			GlobalManager.Assert(n_cfg.GetStringList("reward_items").Count % 2 == 0);
			if(n_cfg.GetInt ("nobility") != 1)
			{
				GlobalManager.Assert(!string.IsNullOrEmpty(n_cfg.GetString("daily_mail_id")));
			}
		}
		yield break;
	}
}
