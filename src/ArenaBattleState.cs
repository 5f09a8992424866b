/*
 * Runs an arena battle, or a "twm" one when the state name is "twm", between m_aPlayer and
 * m_bPlayer on top of BattleState. Start opens combat verification and loads the "jingjichang"
 * scene with OnSceneReady as its callback. StartLoad builds side A's heroes and then side B's: for
 * each side it collects one ReqContext per team entry, waits on WaitForCreateXObjects, lines the
 * heroes up from a spawn point and hands them to that side's FormationController. Each hero's
 * "die" event goes to OnDie, which ends the battle once one formation is all dead.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ArenaBattleState : BattleState, ILoadLevelCallback
{
	const string MP_SPAWN_POINT = "jingjichang_logic/HeroSpawnPoint";
	const string OPP_SPAWN_POINT = "jingjichang_logic/OpponentSpawnPoint";

	public ArenaBattleState(string name, XSmartBehaviour owner) : base(name, owner)
	{
	}
	
	public override void Start(JsonTree ps)
	{
		base.Start (ps);

		m_bgm = ConfigManager.misc.GetString("bgm_arena");

		// Combat verification is opened here and closed in End, so the two calls bracket the whole
		// battle.
		CombatVerifyMgr.instance.StartCombat ();

		LoadingMgr.instance.LoadScene ("jingjichang", this, OnSceneReady);		
	}

	public override void End()
	{
		CombatVerifyMgr.instance.EndCombat ();
		base.End ();
	}
	
	public override IEnumerator StartLoad(string eventName, JsonTree ps)
	{
		m_progress = 0;

		// Side A is fully built before side B starts, so the two coroutines never share
		// m_waitObjectCreated at the same time.
		yield return m_owner.StartCoroutine(InitAPlayerParty ());

		yield return m_owner.StartCoroutine (InitBPlayerParty ());
	}

	/// <summary>
	/// If LateStart throws, the exception is swallowed and the player is sent back to the city
	/// instead of the battle going on.
	/// </summary>
	IEnumerator OnSceneReady(string eventName, JsonTree ps)
	{
		try
		{
			LateStart ();
		}
		catch(Exception)
		{
			CityMgr.instance.EnterCity();
		}

		yield break;
	}

	IEnumerator InitAPlayerParty()
	{
		m_aPlayer.SyncTransform(GameObject.Find (MP_SPAWN_POINT));
		
		List<GameObject> heros = new List<GameObject> ();

		// Each key of the team tree is a hero uid, and the full hero data comes from GetHero on
		// A's PropController.
		JsonTree teams = m_aPlayer.GetPropController ().GetSubJsonTree (name == "twm" ? "twm.team" : "arena.team");

		//set create contexts
		List<ReqContext> contexts = new List<ReqContext>();

		foreach(KeyValuePair<string, object> o in teams) {			
			JsonTree hero = m_aPlayer.GetPropController().GetHero(o.Key);

			JsonTree ps = JsonTree.Create(
				"uid", o.Key, 
				"owner", m_aPlayer, 
				"prototype", hero.prototype);

			ReqContext ctx = ReqContext.CreateHeroReqContext(hero, ps);
			contexts.Add(ctx);
		}
		
		m_waitObjectCreated = new WaitForCreateXObjects();
		m_waitObjectCreated.AddRequestContexts(contexts);
		
		yield return m_owner.StartCoroutine( m_waitObjectCreated.StartLoad() );

		// Only the main actor is moved onto MainPlayerPoint; any other A-side actor keeps its
		// spawn-point transform, and only its heroes use Point002.
		GameObject hero_point;
		if(m_aPlayer == GlobalManager.main_actor) {
			hero_point = GameObject.Find ("MainPlayerPoint");
			m_aPlayer.transform.position = hero_point.transform.position;
		}
		else {
			hero_point = GameObject.Find("Point002");
		}

		// Heroes stand in a row along the point's forward axis, two units apart: the third hero
		// (ii = 2) is placed 4 units ahead of the point. Each placement waits one frame.
		int ii = 0;
		foreach (ReqContext reqCtx in contexts)
		{
			GameObject hero = reqCtx.xo;
			heros.Add (hero);			
			hero.GetEventController().SetEventListener("die", null, OnDie);
			hero.GetBehaviorController().Idle();
			hero.transform.position = hero_point.transform.position;
			hero.transform.rotation = hero_point.transform.rotation;
			hero.transform.position += hero_point.transform.forward*ii*2;
			ii ++;

			yield return null;	
		}
		

		heros.ForEach(m_aPlayer.GetComponent<FormationController>().AddHero);

		// The main actor's formation is built from the point and hero list; any other A actor goes
		// straight to CombatReady.
		if (m_aPlayer == GlobalManager.main_actor)
		{
			m_aPlayer.GetFormationController().InitFormation(true, hero_point, heros);
		}
		else
		{
			m_aPlayer.GetFormationController().GotoState("CombatReady");
		}
	}
	
	IEnumerator InitBPlayerParty()
	{
		m_bPlayer.SyncTransform(GameObject.Find (OPP_SPAWN_POINT));
		FormationController form = m_bPlayer.GetComponent<FormationController> ();
		
		List<GameObject> heros = new List<GameObject> ();
		
		// Defense-team values already hold the hero data, so no GetHero lookup is needed; a hero
		// without a prototype gets one from the "object" config by its id.
		JsonTree teams = m_bPlayer.GetPropController ().GetSubJsonTree (name == "twm" ? "twm.defense_team" : "arena.defense_team");
		
		//set create contexts
		List<ReqContext> contexts = new List<ReqContext>();
		
		foreach(KeyValuePair<string, object> o in teams) {			
			JsonTree hero = (o.Value as JsonTree);
			if(hero.prototype == null)
				hero.prototype = ConfigManager.GetConfig("object", hero.GetString("id"));

			JsonTree ps = JsonTree.Create(
				"uid", o.Key, 
				"owner", m_bPlayer, 
				"prototype", hero.prototype);
			
			ReqContext ctx = ReqContext.CreateHeroReqContext(hero, ps);
			contexts.Add(ctx);
		}
		
		m_waitObjectCreated =  new WaitForCreateXObjects();
		m_waitObjectCreated.AddRequestContexts(contexts);
		
		yield return m_owner.StartCoroutine( m_waitObjectCreated.StartLoad() );
		
		int ii = 0;
		foreach (ReqContext reqCtx in contexts)
		{
			GameObject hero = reqCtx.xo;
			// With events off, heroes are hidden.
			if (!GlobalManager.instance.eventService.enabled)
			{
				hero.SetActive(false);
			}
			heros.Add (hero);			
			hero.GetEventController().SetEventListener("die", null, OnDie);
			hero.GetBehaviorController().Idle();
			// B's heroes line up from m_bPlayer's own transform, which SyncTransform set from the
			// opponent spawn point.
			hero.transform.position = m_bPlayer.transform.position;
			hero.transform.rotation = m_bPlayer.transform.rotation;

			hero.transform.position += m_bPlayer.transform.forward*ii*2;
			ii ++;
			
			yield return null;	
		}

		heros.ForEach(form.AddHero);
	}

	public override void OnDie(XEvent e)
	{
		// Deaths after the battle state is END are ignored.
		if (m_battleState == BATTLE_STATE.END) {
			return;
		}
		
		GameObject winner = null;
		GameObject loser = null;
		
		// Side A is checked first, so if both sides are all dead at the same time, B wins.
		if (m_aPlayer.GetFormationController().IsAllDead(true))
		{
			winner = m_bPlayer;
			loser = m_aPlayer;
		}
		else if (m_bPlayer.GetFormationController().IsAllDead(true))
		{
			winner = m_aPlayer;
			loser = m_bPlayer;
		}
		
		if (winner == null)
			return;
		
		// Nothing happens while both sides still have living heroes.
		OnBattleOver(winner, loser);
	}

	public override void OnBattleOver (GameObject winner, GameObject loser)
	{
		base.OnBattleOver (winner, loser);	
		loser.GetFormationController().GotoState( "CombatOver", new JsonTree() );
		
		// The "battle_over" event carries the winner and is sent only after the win animation's
		// callback runs, and only if an over callback was set.
		winner.GetFormationController().PlayWinAnimation(delegate(XEvent ev) {
			if (m_onOverCb != null)
			{
				m_onOverCb.OnCall(XEvent.Create("battle_over", "winner", winner));
			}
		});
	}
	
	/// <summary>
	/// A "twm" battle always turns on automatic active-skill use; any other name defers to the
	/// base.
	/// </summary>
	public override bool SwitchTeamAutoUseActiveSkill()
	{
		if (name == "twm")
			return true;
		
		return base.SwitchTeamAutoUseActiveSkill();
	}
}
