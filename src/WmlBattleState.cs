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
		JsonTree config = ConfigManager.misc;
		string sceneName = ConfigManager.misc.GetString("wml_scene_name");
		m_heroState = ps.GetSubJsonTree("hero_state");
		LoadingMgr.instance.LoadScene(sceneName, this, OnSceneLoadOver);
	}

	public override System.Collections.IEnumerator StartLoad(string name, JsonTree ps)
	{
		m_progress = 0f;
		// Party A is built before party B, one coroutine after the other.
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

	public override void OnDie(XEvent e)
	{
		// Once the battle has ended, further deaths must not report a second result.
		if (m_battleState == BATTLE_STATE.END)
		{
			return;
		}
		string result = null;
		// The A side is checked first, so if both parties are wiped out by the same hit the result
		// is "fail".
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
	/// Any result other than "success" makes the B side the winner.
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

	/// <summary>
	/// The result callback fires only after the winner's win animation finishes, not as soon as the
	/// battle ends.
	/// </summary>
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
	/// Only heroes that are alive and not null are written to "hero_state", keyed by their "uid".
	/// Heroes from both sides go into the same tree, so a uid present on both sides keeps the B
	/// side's entry.
	/// </summary>
	private JsonTree GetChallengeResultInfo(GameObject winner)
	{
		JsonTree jsonTree = new JsonTree();
		string val = null;
		val = ((!(winner == m_aPlayer)) ? "fail" : "success");
		jsonTree.SetString("result", val);
		jsonTree.SetInt("use_time", useBattleTime);
		JsonTree jsonTree2 = new JsonTree();
		List<GameObject> heros = m_aPlayerFormation.GetHeros();
		using (List<GameObject>.Enumerator enumerator = heros.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				GameObject current = enumerator.Current;
				if (!(current == null) && !current.IsDead())
				{
					PropController propController = current.GetPropController();
					jsonTree2.SetSubJsonTree(propController.GetString("uid"), GetXObjectState(current));
				}
			}
		}
		heros = m_bPlayerFormation.GetHeros();
		using (List<GameObject>.Enumerator enumerator2 = heros.GetEnumerator())
		{
			while (enumerator2.MoveNext())
			{
				GameObject current2 = enumerator2.Current;
				if (!(current2 == null) && !current2.IsDead())
				{
					PropController propController2 = current2.GetPropController();
					jsonTree2.SetSubJsonTree(propController2.GetString("uid"), GetXObjectState(current2));
				}
			}
		}
		jsonTree.SetSubJsonTree("hero_state", jsonTree2);
		return jsonTree;
	}

	/// <summary>
	/// For a dead or null object this returns an empty tree. Example: hp 300 of max 1200 gives
	/// "hp_percent" 0.25. A max HP or max rage of zero makes the percent a float infinity or NaN,
	/// not an exception.
	/// </summary>
	private JsonTree GetXObjectState(GameObject go)
	{
		JsonTree jsonTree = new JsonTree();
		if (go != null && !go.IsDead())
		{
			PropController propController = go.GetPropController();
			int maxHP = go.GetCombatController().GetMaxHP();
			int @int = propController.GetInt("hp");
			int maxRage = go.GetCombatController().GetMaxRage();
			int int2 = propController.GetInt("rage");
			jsonTree.SetInt("hp", @int);
			jsonTree.SetInt("rage", int2);
			jsonTree.SetFloat("hp_percent", (float)@int / (float)maxHP);
			jsonTree.SetFloat("rage_percent", (float)int2 / (float)maxRage);
		}
		return jsonTree;
	}

	public override bool SwitchTeamAutoUseActiveSkill()
	{
		return true;
	}
}
