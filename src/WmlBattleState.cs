/*
 * Battle state for the wml mode: Start loads the scene named in the misc config, StartLoad builds
 * both parties in turn, and the load-over callback calls LateStart. Each death checks both
 * formations, summoned monsters included; the A side is checked first, so if both sides are wiped
 * out the result is fail. At the end the loser goes to CombatOver and the winner plays its win
 * animation. Only then does the on-over handler get a wml event whose msg holds the result, the
 * elapsed time and the states of the surviving heroes.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class WmlBattleState : BattleState
{
	private const string MP_SPAWN_POINT = "HeroSpawnPoint";

	private const string OPP_SPAWN_POINT = "OpponentSpawnPoint";

	private JsonTree m_heroState;

	public WmlBattleState(string name, XSmartBehaviour owner) : base(name, owner)
	{
	}

	public override void Start(JsonTree ps)
	{
		base.Start(ps);
		string sceneName = ConfigManager.misc.GetString("wml_scene_name");
		m_heroState = ps.GetSubJsonTree("hero_state");
		LoadingMgr.instance.LoadScene(sceneName, this, OnSceneLoadOver);
	}

	public override System.Collections.IEnumerator StartLoad(string name, JsonTree ps)
	{
		m_progress = 0f;
		yield return m_owner.StartCoroutine(InitAParty());
		yield return m_owner.StartCoroutine(InitBParty());
	}

	public System.Collections.IEnumerator OnSceneLoadOver(string name, JsonTree ps)
	{
		SceneAllReady();
		yield break;
	}

	private void SceneAllReady()
	{
		LateStart();
	}

	/// <summary>
	/// Ignored once the battle has ended, so later deaths cannot report a second result.
	/// </summary>
	public override void OnDie(XEvent e)
	{
		if (m_battleState == BATTLE_STATE.END)
		{
			return;
		}
		string result = null;
		if (m_aPlayerFormation.IsAllDead(isIncludeSummonMonster: true))
		{
			result = "fail";
		}
		else if (m_bPlayerFormation.IsAllDead(isIncludeSummonMonster: true))
		{
			result = "success";
		}
		if (result != null)
		{
			ChallengaOver(result);
		}
	}

	/// <summary>
	/// success makes the A player the winner; any other value makes the B player the winner.
	/// </summary>
	public void ChallengaOver(string result)
	{
		GameObject winner = null;
		GameObject loser = null;
		if (result == "success")
		{
			winner = m_aPlayer;
			loser = m_bPlayer;
		}
		else
		{
			winner = m_bPlayer;
			loser = m_aPlayer;
		}
		OnBattleOver(winner, loser);
	}

	public override void OnBattleOver(GameObject winner, GameObject loser)
	{
		base.OnBattleOver(winner, loser);
		FormationController formationController = loser.GetFormationController();
		formationController.GotoState("CombatOver", new JsonTree());
		formationController = winner.GetFormationController();
		formationController.PlayWinAnimation(delegate
		{
			if (m_onOverCb != null)
			{
				JsonTree ps = GetChallengeResultInfo(winner.gameObject);
				m_onOverCb.OnCall(XEvent.Create("wml", "msg", ps));
			}
		});
	}

	/// <summary>
	/// hero_state is keyed by each hero's uid and holds only heroes that are present and alive;
	/// heroes from both formations go into the same tree.
	/// </summary>
	private JsonTree GetChallengeResultInfo(GameObject winner)
	{
		JsonTree resultInfo = new JsonTree();
		string result = null;
		result = ((!(winner == m_aPlayer)) ? "fail" : "success");
		resultInfo.SetString("result", result);
		resultInfo.SetInt("use_time", useBattleTime);
		JsonTree heroStates = new JsonTree();
		List<GameObject> heros = m_aPlayerFormation.GetHeros();
		using (List<GameObject>.Enumerator enumerator = heros.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				GameObject hero = enumerator.Current;
				if (!(hero == null) && !hero.IsDead())
				{
					PropController propController = hero.GetPropController();
					heroStates.SetSubJsonTree(propController.GetString("uid"), GetXObjectState(hero));
				}
			}
		}
		heros = m_bPlayerFormation.GetHeros();
		using (List<GameObject>.Enumerator enumerator = heros.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				GameObject hero = enumerator.Current;
				if (!(hero == null) && !hero.IsDead())
				{
					PropController propController = hero.GetPropController();
					heroStates.SetSubJsonTree(propController.GetString("uid"), GetXObjectState(hero));
				}
			}
		}
		resultInfo.SetSubJsonTree("hero_state", heroStates);
		return resultInfo;
	}

	/// <summary>
	/// Returns an empty tree for a null or dead object. Otherwise it returns hp and rage with their
	/// share of the maximum; e.g. hp 300 of 1200 gives hp_percent 0.25.
	/// </summary>
	private JsonTree GetXObjectState(GameObject go)
	{
		JsonTree state = new JsonTree();
		if (go != null && !go.IsDead())
		{
			PropController propController = go.GetPropController();
			int maxHP = go.GetCombatController().GetMaxHP();
			int hp = propController.GetInt("hp");
			int maxRage = go.GetCombatController().GetMaxRage();
			int rage = propController.GetInt("rage");
			state.SetInt("hp", hp);
			state.SetInt("rage", rage);
			state.SetFloat("hp_percent", (float)hp / (float)maxHP);
			state.SetFloat("rage_percent", (float)rage / (float)maxRage);
		}
		return state;
	}

	/// <summary>
	/// Returns true for this battle type.
	/// </summary>
	public override bool SwitchTeamAutoUseActiveSkill()
	{
		return true;
	}
}
