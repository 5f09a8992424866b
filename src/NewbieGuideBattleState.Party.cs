/*
 * Builds each side of the newbie battle as an empty actor filled from config object ids.
 * InitAPlayerParty and InitBPlayerParty each run InitParty as a coroutine on m_owner and then
 * raise m_progress: m_perA after side A, and m_perA + m_perB after side B, which counts A's share
 * as already done. InitParty requests all objects of a side in one batch and keeps only the
 * non-null ones. It then listens for each one's death with OnDie and lines them up in the side's
 * formation at a named scene spawn point.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// The party half of NewbieGuideBattleState: the new player has no actor yet, so both sides are
// built from the object ids listed in misc newbie_guide_combat_a_objects (heroes) and
// newbie_guide_combat_b_objects (monsters), each with its newbie skills.
public partial class NewbieGuideBattleState
{
    private const string OPP_SPAWN_POINT = "OpponentSpawnPoint";

    private IEnumerator InitAPlayerParty()
    {
        m_aPlayer = ObjectBuilder.CreateEmptyActor(ACTOR_LIFE.DELETE_ON_LOAD_SCENE, JsonTree.Create("name", "newbie_a"));
        m_aPlayerFormation = m_aPlayer.GetFormationController();
        yield return m_owner.StartCoroutine(InitParty(m_aPlayer, "newbie_guide_combat_a_objects", MP_SPAWN_POINT, false));
        m_progress = m_perA;
    }

    private IEnumerator InitBPlayerParty()
    {
        m_bPlayer = ObjectBuilder.CreateEmptyActor(ACTOR_LIFE.DELETE_ON_LOAD_SCENE, JsonTree.Create("name", "newbie_b"));
        m_bPlayerFormation = m_bPlayer.GetFormationController();
        yield return m_owner.StartCoroutine(InitParty(m_bPlayer, "newbie_guide_combat_b_objects", OPP_SPAWN_POINT, true));
        m_progress = m_perA + m_perB;
    }

    private IEnumerator InitParty(GameObject player, string objectsKey, string spawnPoint, bool monsters)
    {
        List<ReqContext> ctxs = new List<ReqContext>();
        foreach (string objectID in ConfigManager.misc.GetStringList(objectsKey))
        {
            JsonTree ps = GetNewbieObjectData(objectID);
            ps.SetObject("owner", player);
            ps.prototype = ConfigManager.GetConfig("object", objectID);
            // Side B's objects are requested as monsters; side A's become plain contexts with no
            // second argument.
            ctxs.Add(monsters ? ReqContext.CreateMonsterReqContext(ps) : new ReqContext(ps, null));
        }

        List<GameObject> heros = new List<GameObject>();
        // Null entries are dropped, so the die listeners and the formation see only created
        // objects.
        yield return m_owner.StartCoroutine(ObjectBuilder.instance.WaitForCreateObjects(ctxs, AttachBuffsList, (lst) => { heros = lst.FindAll((go) => go != null); }));
        foreach (GameObject go in heros)
        {
            go.GetEventController().SetEventListener("die", null, OnDie);
        }
        player.GetFormationController().InitFormation(false, GameObject.Find(spawnPoint), heros);
    }
}
