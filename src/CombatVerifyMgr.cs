/*
 * Records a timestamped log of combat events while a combat is marked as started. StartCombat
 * turns recording on, and each Push method appends one JsonTree record tagged with a "type" and
 * the current UTC time as a string. EndCombat frees every record through JsonTree.FreeJsonTree,
 * clears the list and turns recording off. Push calls made while recording is off are ignored.
 * GetCombatSequence hands out the live list, so its contents are released by the next EndCombat.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class CombatVerifyMgr
{
    /// <summary>
    /// Created eagerly, so one shared sequence serves the whole process.
    /// </summary>
    private static CombatVerifyMgr s_instance = new CombatVerifyMgr();

    public static CombatVerifyMgr instance
    {
        get { return s_instance; }
    }

    private bool m_isStartCombatVerify = false;
    /// <summary>
    /// The records are owned here and released only in EndCombat, so any reader must finish with
    /// them before that call.
    /// </summary>
    private List<JsonTree> combatSeq = new List<JsonTree>();

    public void StartCombat()
    {
        m_isStartCombatVerify = true;
    }

    public void EndCombat()
    {
        // Each record is freed before Clear so the trees go back through JsonTree.FreeJsonTree
        // rather than only being dropped from the list.
        for (int i = 0; i < combatSeq.Count; i++)
        {
            JsonTree.FreeJsonTree(combatSeq[i]);
        }
        m_isStartCombatVerify = false;
        combatSeq.Clear();
    }

    /// <summary>
    /// The damage type is stored as its integer value under dmg_type; atk_uid, t_uid and val are
    /// the keys shared with the heal and effect records.
    /// </summary>
    public void PushCombatDamage(string attackerUID, string targetUID, DAMAGE_TYPE damageType, float val)
    {
        if (!m_isStartCombatVerify)
        {
            return;
        }
        combatSeq.Add(JsonTree.Create(
            "atk_uid", attackerUID,
            "t_uid", targetUID,
            "dmg_type", Convert.ToInt32(damageType),
            "val", val,
            "type", "dmg",
            "time", System.DateTime.UtcNow.ToString()));
    }

    public void PushCombatHeal(string attackerUID, string targetUID, float val)
    {
        if (!m_isStartCombatVerify)
        {
            return;
        }
        combatSeq.Add(JsonTree.Create(
            "atk_uid", attackerUID,
            "t_uid", targetUID,
            "val", val,
            "type", "heal",
            "time", System.DateTime.UtcNow.ToString()));
    }
    /// <summary>
    /// 追踪最终生效的数值属性 
    /// </summary>
    public void PushCombatNumericEffect(string effectID, string attackerUID, string targetUID, string propName, float val)
    {
        if (!m_isStartCombatVerify)
        {
            return;
        }
        combatSeq.Add(JsonTree.Create(
             "effect_id", effectID,
              "atk_uid", attackerUID,
              "t_uid", targetUID,
              "prop", propName,
              "val", val,
            "type", "num_effect",
            "time", System.DateTime.UtcNow.ToString()));
    }

    /// <summary>
    /// Unlike PushCombatNumericEffect, this record has no target uid and is tagged skill_effect.
    /// </summary>
    public void PushCombatSkillNumericEffect(string effectID, string attackerUID, string propName, float val)
    {
        if (!m_isStartCombatVerify)
        {
            return;
        }
        combatSeq.Add(JsonTree.Create(
            "effect_id", effectID,
            "atk_uid", attackerUID,
             "prop", propName,
             "val", val,
            "type", "skill_effect",
            "time", System.DateTime.UtcNow.ToString()));
    }

    public void PushCombatSummonSkill(string attackerUID, string skillID, string summonMonsterUID)
    {
        if (!m_isStartCombatVerify)
        {
            return;
        }
        // In this record the summoning caster's uid goes under the t_uid key, with the summoned
        // monster under summon_uid.
        combatSeq.Add(JsonTree.Create("t_uid", attackerUID,
        "skill_id", skillID,
        "summon_uid", summonMonsterUID,
        "type", "summon",
        "time", System.DateTime.UtcNow.ToString()));
    }

    public void PushCreateMainlineMonster()
    {

    }

    public void PushCreateCaveMonster()
    {

    }

    public void PushCreateBloodBattleMonster()
    {

    }

    /// <summary>
    /// Returns the list itself, not a copy: later pushes appear in it, and EndCombat empties it.
    /// </summary>
    public List<JsonTree> GetCombatSequence()
    {
        return combatSeq;
    }


    void Test()
    {

    }
}
