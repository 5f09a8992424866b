/*
 * A chain attack that can be interrupted through the attacker's skill_broken event. StartAttack
 * does nothing if the attacker is dead; otherwise it runs the base setup and schedules each
 * execute_fx entry. TARGET entries spawn fx whose on_hit callbacks pass hit targets to DoExecute,
 * and SELF entries attach an fx to the attacker's avatar. chainFly and chainLightning fx are
 * spawned execute_count times with all targets, while chain fx are spawned once per target. Both
 * raise m_waitForFxFinishCallbackCount so the attack stays open until the fx report back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// 链式攻击器
public class ChainAttackController : AttackController
{
    public ChainAttackController()
    {
        // Chain attacks register for skill_broken, so an interruption of the attacker cuts them
        // short.
        m_isCanBroken = true;
    }

    public override void StartAttack()
    {
        // 先播放animation,然后hit
        JsonTree skillProp = attackCxt.skillProp;
        string executeType = skillProp.GetString("execute_type");
        JsonTree myActorProp = attackCxt.attackerNakedNcp;
        List<GameObject> targets = attackCxt.targets;
        GameObject attacker = attackCxt.attacker;

        // With a dead attacker nothing is scheduled, and the attack then ends on the next frame
        // update because no callbacks are pending.
        if( IsAttackerDead() )
        {
            return;
        }
        base.StartAttack();

        // 通过fx将施法者产生的攻击和被攻击对象联系起来
        PlayFx(delegate(XEvent e) {
            GameObject target = e.ps.GetObject("target") as GameObject;
            if (target != null)
            {
                DoExecute(target);
            }
        });
    }

    private void PlayFx(CsCallbackFunc cb)
    {
        JsonTree skillProp = attackCxt.skillProp;
        // 注入fx特效
        JsonTree fxArray = skillProp.GetSubJsonTree("execute_fx");
        List<GameObject> targets = attackCxt.targets;
        GameObject attacker = attackCxt.attacker;
        List<Vector3> spots = attackCxt.spots;

        foreach (var i in fxArray)
        {
            JsonTree fx = i.Value as JsonTree;
            string fxID = fx.GetString("id");
            float begin_time = fx.GetFloat("begin_time");
            float interval = fx.GetFloat("interval");
            FX_TARGET_TYPE target_type = fx.GetEnum<FX_TARGET_TYPE>("target_type");
            // Only TARGET and SELF entries are scheduled, and other target types are ignored.
            switch (target_type)
            {
                case FX_TARGET_TYPE.TARGET:
					DelayCall(begin_time, delegate(XEvent cb2) {
                        CreateFx(fxID, targets, cb);
                    });
                    break;
                case FX_TARGET_TYPE.SELF:
					DelayCall(begin_time, delegate(XEvent cb2) {
                        if (attacker != null && !attacker.IsDead())
                        {
                            attacker.GetAvatarController().AddFX(attacker, fxID);
                        }
                    });
                    break;
            }
        }
    }

    private void CreateFx(string fxID, List<GameObject> targets,
        CsCallbackFunc cb)
    {
        if (IsAttackerDead())
        {
            return;
        }

        JsonTree fxProp = ConfigManager.GetConfig("fx", fxID);
        if (fxProp == null)
        {
            GlobalManager.LogException(new Exception("unknown fx ,id:" + fxID));
            return;
        }

        JsonTree skillProp = attackCxt.skillProp;
        string type = fxProp.GetString("type");
        if (type == "chainFly"
            || type == "chainLightning")
        {
            int duration = skillProp.GetInt("execute_count");
            // A count of 0 or less becomes 1; a count of 3 with delay 0.2 spawns fx at 0, 0.2 and
            // 0.4, the first one immediately.
            duration = duration <= 0 ? 1 : duration;
            float interval = skillProp.GetFloat("execute_delay");
            for (int i = 0; i < duration; i++)
            {
                DelayCall(i * interval, delegate(XEvent cb2) {
                    // The counter rises when the fx is spawned, not when it is scheduled; the
                    // pending DelayCall keeps the attack alive in between.
                    m_waitForFxFinishCallbackCount++;
                    JsonTree ps = JsonTree.AllocateJsonTree();
                    ps.SetString("fx_id", fxID);
                    ps.SetObject("sender", attackCxt.attacker);
                    ps.SetObject("src_object", attackCxt.attacker);
                    ps.SetObject("targets", targets);
                    ps.SetEventCallback("on_hit",delegate(XEvent e){
                        // These fx report a finish flag once they are done, and other on_hit calls
                        // are hits forwarded to the caller.
                        if( e.ps.GetBool("finish") )
                        {
                            m_waitForFxFinishCallbackCount--;
                        }
                        else
                        {
                            cb.Invoke(e);
                        }
                    });
                    ObjectBuilder.CreateFxEffect(ps);
                });
            }
        }
        else if (type == "chain")
        {
            float interval = skillProp.GetFloat("execute_delay");
            for (int i = 0; i < targets.Count; i++)
            {
                // The index is copied so each closure keeps its own target.
                int targetIndex = i;
                DelayCall(i * interval, delegate(XEvent cb2) {
                    m_waitForFxFinishCallbackCount++;
                    JsonTree ps = JsonTree.AllocateJsonTree();
                    ps.SetString("fx_id", fxID);
                    ps.SetObject("sender", attackCxt.attacker);
                    ps.SetObject("src_object", attackCxt.attacker);
                    ps.SetObject("target_object", targets[targetIndex]);
                    ps.SetEventCallback("on_hit",delegate(XEvent e){
                        // A single on_hit both releases the wait and executes the hit.
                        m_waitForFxFinishCallbackCount--;
                        cb.Invoke(e);
                    });
                    ObjectBuilder.CreateFxEffect(ps);
                });
            }
        }
        else
        {
            // Other fx types get no on_hit callback, so they execute nothing and do not hold the
            // attack open.
            JsonTree ps = JsonTree.AllocateJsonTree();
            ps.SetString("fx_id", fxID);
            ps.SetObject("sender", attackCxt.attacker);
            ps.SetObject("src_object", attackCxt.attacker);
            ps.SetObject("targets", targets);
            ObjectBuilder.CreateFxEffect(ps);
        }
    }
}
