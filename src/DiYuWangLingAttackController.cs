/*
 * Runs when a landmine skill ends, after its effects are removed. If the attacker is alive, an
 * effect is sent from this object's position to the attacker, and its hit heals the attacker
 * before this object is destroyed; otherwise the object is destroyed at once.
 */
using System;

using UnityEngine;

/*
 *  地狱王陵技能控制器
 */ 
public class DiYuWangLingAttackController : LandMineAttackController
{
    protected override void AttackEnd()
    {
        m_state = STATE.END;
        RemoveAllEffect();

        // 播放招魂特效
        if (!IsAttackerDead())
        {
            GameObject attacker = attackCxt.attacker;
            string fxID = attackCxt.skillProp.GetString("landmine_fx_id");

            JsonTree json = JsonTree.AllocateJsonTree();
            json.SetString("fx_id", fxID);
            json.SetObject("sender", attacker);
            json.SetObject("src_pos", gameObject.GetPosition());
            json.SetObject("target_object", attacker);
            // In this branch the object is destroyed only when the effect reports a hit and
            // HealAttacker runs.
            json.SetEventCallback("on_hit", (XEvent e) =>
            {
                HealAttacker();
            });
            ObjectBuilder.CreateFxEffect(json);
        }
        else
        {
            UnityEngine.Object.Destroy(gameObject);
        }
    }
    void HealAttacker()
    {
        GameObject attacker = attackCxt.attacker;
        if (!IsAttackerDead())
        {
            // 召唤者加血
            int healValue = Convert.ToInt32(m_damageVal * 0.5f);
            // The heal is half of m_damageVal, rounded by Convert with ties to even: 25 gives 12
            // and 27 gives 14.
            attacker.GetCombatController().HealHP(healValue);
            attacker.GetAvatarController().FlowTextByID("flow_diyuwangling_heal_attacker", healValue.ToString());

            string uid = attacker.GetPropController().GetString("uid");
            CombatVerifyMgr.instance.PushCombatHeal(uid, uid, healValue);
        }

        // Runs even when the attacker died during the effect's flight, so the object is still
        // removed.
        UnityEngine.Object.Destroy(gameObject);
    }
}
