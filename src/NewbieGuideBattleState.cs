/*
 * Runs the scripted newbie battle. Start loads the scene named in misc config and passes this
 * state as the load callback, so StartLoad builds both parties while the scene loads. OnSceneReady
 * then runs LateStart and starts the "newbie_combat_guide" guide. When the battle ends it stores a
 * PlayerPrefs flag and switches the global state to "newbieGuide". GetNewbieObjectData builds a
 * hero data tree from an object config's level and its "newbie_skill" pairs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class NewbieGuideBattleState : BattleState, ILoadLevelCallback
{
    private const string MP_SPAWN_POINT = "HeroSpawnPoint";

    public NewbieGuideBattleState(string name, XSmartBehaviour owner)
        : base(name, owner)
    {
    }

    public override void Start(JsonTree ps)
    {
        base.Start(ps);

        string scene_name = ConfigManager.misc.GetString("newbie_guide_combat_scene_name");
        LoadingMgr.instance.LoadScene(scene_name, this, OnSceneReady);
    }

    public override IEnumerator StartLoad(string name, JsonTree ps)
    {
        // Progress is reset before the A party and then the B party are built in order.
        m_progress = 0;

        yield return m_owner.StartCoroutine(InitAPlayerParty());
        yield return m_owner.StartCoroutine(InitBPlayerParty());
    }

    public IEnumerator OnSceneReady(string name, JsonTree ps)
    {
        // Runs after StartLoad, so both parties exist before LateStart.
        LateStart();

        JsonTree guideCfg = ConfigManager.GetConfig("newbie_guide_type", "newbie_combat_guide");
        GlobalManager.instance.guideMgr.StartGuide(guideCfg, JsonTree.Empty);

        yield break;
    }

    private JsonTree GetNewbieObjectData(string objectID)
    {
        JsonTree result = new JsonTree();
        var propController = ConfigManager.GetConfig("object", objectID);
        result.SetString("id", objectID);
        result.SetInt("level", propController.GetInt("level"));

        JsonTree skillTree = new JsonTree();

        List<string> newbie_skills = propController.GetStringList("newbie_skill");
        // "newbie_skill" is read as id, level pairs, so it needs an even count. For example,
        // ["s1", "2"] adds the key "s1" with skill_id "s1", level 2 and usable true.
        for (int i = 0; i < newbie_skills.Count; i += 2)
        {
            string skillID = newbie_skills[i];
            string levelStr = newbie_skills[i + 1];
            skillTree.SetSubJsonTree(newbie_skills[i], JsonTree.Create("skill_id", skillID, "level",
                Convert.ToInt32(levelStr), "usable", true));
        }

        result.SetSubJsonTree("skill", skillTree);
        return result;
    }

    private void OnDie(XEvent e)
    {
        string result = null;
        if (m_aPlayerFormation.IsAllDead(false))
        {
            result = "success";
        }
        else if (m_bPlayerFormation.IsAllDead(true))
        {
            result = "fail";
        }

        if (result != null) // battle over
        {
        }
    }

    public override void OnBattleOver(GameObject winner, GameObject loser)
    {
        base.OnBattleOver(winner, loser);

        // Records that the newbie combat has been played before leaving for the newbie guide
        // state.
        PlayerPrefs.SetString("play_newbie_combat", "play");
        GlobalManager.instance.GotoState("newbieGuide", new JsonTree());
    }

    public override void ReturnToLastUI()
    {
        UIOpenRecordMgr.instance.BackToLastUI();
    }
}
