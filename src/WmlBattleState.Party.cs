using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// The party half of WmlBattleState: each side's team heroes, with the hp and rage kept in
// hero_state, lined up at the scene's spawn points.
public partial class WmlBattleState
{
	private IEnumerator InitAParty()
	{
		yield return m_owner.StartCoroutine(InitParty(m_aPlayer, m_aPlayer.GetWmlController().team, MP_SPAWN_POINT));
		m_progress = m_perA;
	}

	private IEnumerator InitBParty()
	{
		yield return m_owner.StartCoroutine(InitParty(m_bPlayer, m_bPlayer.GetPropController().GetSubJsonTree("wml.defense_team"), OPP_SPAWN_POINT));
		m_progress = m_perA + m_perB;
	}

	// team: hero uid -> {}; a hero without a saved state starts full.
	private IEnumerator InitParty(GameObject player, JsonTree team, string spawnPoint)
	{
		List<ReqContext> ctxs = new List<ReqContext>();
		foreach (KeyValuePair<string, object> kv in team)
		{
			JsonTree over = JsonTree.Create("uid", kv.Key, "owner", player);
			JsonTree state = m_heroState == null ? null : m_heroState.GetSubJsonTree(kv.Key);
			if (state != null && state.Count > 0)
			{
				over.SetInt("hp", state.GetInt("hp"));
				over.SetInt("rage", state.GetInt("rage"));
			}
			ctxs.Add(ReqContext.CreateHeroReqContext(player.GetPropController().GetHero(kv.Key), over));
		}

		List<GameObject> heros = new List<GameObject>();
		yield return m_owner.StartCoroutine(ObjectBuilder.instance.WaitForCreateObjects(ctxs, AttachBuffsList, (lst) => { heros = lst.FindAll((go) => go != null); }));
		heros.ForEach((go) => go.GetEventController().SetEventListener("die", null, OnDie));
		player.GetFormationController().InitFormation(false, GameObject.Find(spawnPoint), heros);
	}
}
