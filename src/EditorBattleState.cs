/*
 * Sets up a test battle in "editor_scene". Start loads the scene, and when the loader reports
 * "scene_all_ready" it builds side A from the main combat actor's heroes, then side B from a
 * cloned copy of the main actor's properties. Each side gets at most five heroes, each with a very
 * large max HP and behavior ID "2", and is placed by a FormationController at a named spawn point.
 * One frame later it runs LateStart, enables an InputController on the main actor and fires the
 * over callback. The public Reset methods re-place existing formations or change their AI.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class EditorBattleState : BattleState
{
    private InputController m_inputCtrl;
    /// <summary>
    /// Written into every created hero's "n_cp.max_hp" by both Init methods.
    /// </summary>
    private int maxHp = 9999999;

    public EditorBattleState(string name, XSmartBehaviour owner) : base(name, owner)
    {
    }

    public override void Start(JsonTree ps)
    {
        base.Start(ps);
        // OnSceneLoadOver may be called with other names; only "scene_all_ready" starts the setup.
        LoadingMgr.instance.LoadScene("editor_scene", null, OnSceneLoadOver);
    }

    IEnumerator OnSceneLoadOver(string name, JsonTree ps)
    {
        if (name == "scene_all_ready")
        {
            // Side A is built before side B, and each coroutine runs to completion, so both
            // formations exist before LateStart runs.
            yield return m_owner.StartCoroutine(InitAPlayer());
            yield return m_owner.StartCoroutine(InitBPlayer());

            GlobalManager.instance.NextFrame(delegate(XEvent xe)
            {
                LateStart();

                m_inputCtrl = GlobalManager.main_actor.CheckAddComponent<InputController>();
                m_inputCtrl.enabled = true;

                // Signals that setup is finished; OnBattleOver later reuses the same callback to
                // report the result.
                m_onOverCb.OnCall(XEvent.Empty);
            });
        }
    }

    public override void End()
    {
        GlobalManager.instance.globalProperties.SetBool("show_grid", false);
        // m_inputCtrl is assigned only in the scene-ready callback, so End expects that setup to
        // have run.
        m_inputCtrl.enabled = false;
        base.End();
    }

    IEnumerator InitBPlayer()
    {
        JsonTree ps = new JsonTree();
        // The empty tree is replaced at once by a clone of the main actor's property tree. A fresh
        // local UID and a "_clone" name suffix keep the copy distinct from the original.
        ps = GlobalManager.main_actor.GetPropController().__GetJsonTree().Clone();
        ps.SetString("uid", LocalUIDGenerator.NextUID());
        ps.SetString("name", ps.GetString("name") + "_clone");
        m_bPlayer = ObjectBuilder.CreateEmptyActor(ACTOR_LIFE.DONT_DELETE, ps);
        m_bPlayerFormation = m_bPlayer.CheckAddComponent<FormationController>();

        List<GameObject> heros = new List<GameObject>();
        JsonTree heroDataList = m_bPlayer.GetPropController().GetSubJsonTree("hero");
        int index = 0;
        // The index check follows the Add, so a hero is added for index 0 through 4 and the loop
        // stops after the fifth.
        foreach (KeyValuePair<string, object> item in heroDataList as IEnumerable)
        {
            // Each hero is created asynchronously, and co.Value is read only after its coroutine
            // has finished.
            Coroutine<GameObject> co = m_owner.StartCoroutine<GameObject>(ObjectBuilder.instance.CreateXObjectAsync(m_bPlayer, item.Value as JsonTree));
            yield return co.coroutine;
            GameObject heroObj = co.Value;

            heroObj.GetPropController().SetInt("n_cp.max_hp", maxHp);
            heroObj.GetBehaviorController().SetBehaviorID("2");

            heros.Add(heroObj);
            if (index >= 4)
            {
                break;
            }
            index++;
        }

        GameObject spawnPoint = GameObject.Find("OpponentSpawnPoint");

        m_bPlayerFormation.InitFormation(false, spawnPoint, heros);
    }

    IEnumerator InitAPlayer()
    {
        m_aPlayer = GlobalManager.main_combat_actor;
        m_aPlayerFormation = m_aPlayer.CheckAddComponent<FormationController>();

        List<GameObject> heros = new List<GameObject>();
        HeroController heroCtrl = m_aPlayer.GetHeroController();
        int index = 0;
        // Side A enumerates the HeroController directly, getting one JsonTree per hero, and keeps
        // the same five-hero limit as side B.
        foreach (JsonTree heroData in heroCtrl)
        {
            Coroutine<GameObject> co = m_owner.StartCoroutine<GameObject>(ObjectBuilder.instance.CreateXObjectAsync(m_aPlayer, heroData));
            yield return co.coroutine;
            GameObject heroObj = co.Value;

            heroObj.GetPropController().SetInt("n_cp.max_hp", maxHp);
            heroObj.GetBehaviorController().SetBehaviorID("2");

            heros.Add(heroObj);

            if (index >= 4)
            {
                break;
            }
            index++;
        }

        GameObject spawnPoint = GameObject.Find("HeroSpawnPoint");

        m_aPlayerFormation.InitFormation(false, spawnPoint, heros);
    }

    public override void OnBattleOver(GameObject winner, GameObject loser)
    {
        base.OnBattleOver(winner, loser);

        // The result is "success" only when side A wins. The loser's formation goes to
        // "CombatOver", and the result and side A's main-hero dead count are reported only after
        // the winner's win animation completes.
        string result = winner == m_aPlayer ? "success" : "fail";
        loser.GetFormationController().GotoState("CombatOver", new JsonTree());

        winner.GetFormationController().PlayWinAnimation(delegate(XEvent o)
        {
            if (m_onOverCb != null)
            {
                m_onOverCb.OnCall(XEvent.Create("battle_over", "result", result, "dead_count", m_aPlayerFormation.GetMainHeroDeadCount()));
            }
        });
    }


    /// <summary>
    /// Reads side B's formation through the global current battle state and re-runs InitFormation
    /// at the spawn point with its present members.
    /// </summary>
    public void ResetOpponentPosition()
    {
        var spawnPoint = GameObject.Find("OpponentSpawnPoint");
        GlobalManager.instance.currentBattleState.bPlayerFormation.InitFormation(false, spawnPoint,
            GlobalManager.instance.currentBattleState.bPlayerFormation.ToList());
    }

 public void ResetActorPosition()
    {
        var spawnPoint = GameObject.Find("HeroSpawnPoint");
        var actor = GlobalManager.main_combat_actor;
        actor.GetFormationController().InitFormation(false, spawnPoint, actor.GetFormationController().ToList());
    }

    /// <summary>
    /// Gives every object in the main combat actor's formation the given behavior ID, replacing the
    /// "2" set at creation.
    /// </summary>
    public void ResetActorAI(string aiID)
    {
        FormationController foc = GlobalManager.main_combat_actor.GetFormationController();
        foreach (GameObject o in foc)
        {
            o.GetBehaviorController().SetBehaviorID(aiID);
        }
    }
}
