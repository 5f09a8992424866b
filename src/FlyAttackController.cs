/*
 * Runs a skill whose effects fly from the attacker to targets or points. StartAttack ends the
 * attack at once if the attacker is dead, or if no execute_fx entry has a fly config type; these
 * entries are counted into m_flyFxCount. Otherwise it calls base.StartAttack and gives PlayFx a
 * hit callback. PlayFx schedules each entry by its target type and splits targets or spots among
 * the fly entries in order, using m_flyFxIdx. CreateFx launches fly effects execute_count times
 * with an on_hit that calls the callback, and the callback executes the hit object, places a
 * landmine, or executes the targets around the hit position.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

/*
 *  攻击飞行类型的技能控制器
 */ 
public class FlyAttackController : AttackController
{
    /// <summary>
    /// Set in StartAttack before PlayFx divides the targets or spots by it, so it is at least 1
    /// there.
    /// </summary>
    private int m_flyFxCount;   // 飞行特效计数
    /// <summary>
    /// Advanced by PlayFx after each fly entry, so it selects that entry's share of the targets or
    /// spots.
    /// </summary>
    private int m_flyFxIdx;     // 飞行特效序号

    public FlyAttackController()
        : base()
    {
        m_isCanBroken = true;
    }
    public override void StartAttack()
    {
        JsonTree skillProp = attackCxt.skillProp;
        string executeType = skillProp.GetString("execute_type");
        JsonTree attackerNakedNcp = attackCxt.attackerNakedNcp;

        List<GameObject> targets = attackCxt.targets;
        GameObject attacker = attackCxt.attacker;
        TARGET_TYPE targetType = skillProp.GetEnum<TARGET_TYPE>("target_type");
        TARGET_CAMP targetCamp = skillProp.GetEnum<TARGET_CAMP>("target_camp");

        // 攻击者死亡
        if (IsAttackerDead())
        {
            AttackEnd();
            return;
        }

        JsonTree targetFxs = skillProp.GetSubJsonTree("execute_fx");

        // 计算飞行特效数量
        m_flyFxCount = 0;
        m_flyFxIdx = 0;
        // Every entry is looked up in the fx config, and the count must be complete before PlayFx
        // splits targets by it.
        foreach (KeyValuePair<string, object> pair in targetFxs)
        {
            JsonTree fxJson = pair.Value as JsonTree;

            JsonTree fxProp = ConfigManager.GetConfig("fx", fxJson.GetString("id"));

            string fxType = fxProp.GetString("type");
            if (IsFlyFx(fxType))
            {
                ++m_flyFxCount;
            }
        }

        // Without a fly effect no hit would come back, and PlayFx would divide by zero, so the
        // attack is logged and ended.
        if (m_flyFxCount == 0)
        {
            GlobalManager.LogException(new Exception("fly skill has not fly fx, skill id:" + skillProp.GetString("id")));
            AttackEnd();
            return;
        }

        base.StartAttack();

        // 是否生成地雷?
        bool isCreateLandMine = skillProp.GetFloatList("landmine_range").Count > 0;

        PlayFx((XEvent e) =>
        {
            object userdata = e.ps.GetObject("userdata");
            if (userdata == null)
            {
                return;
            }

            // IsSkillFindSpot decides how userdata is read: as a boxed position when true, and as
            // the target object otherwise.
            bool isSkillFindSpot = XSkillExecuteState.IsSkillFindSpot(skillProp);
            if (isSkillFindSpot)
            {
                Vector3 pos = (Vector3)userdata;
                if (isCreateLandMine)
                {
                    CreateLandMine(pos);
                }
                else
                {
                    // 以 pos 为圆心的技能目标
                    List<GameObject> targetList = XSkillExecuteState.FindTargetInSmallRange(skillProp, attackCxt.camp, pos);
                    foreach (GameObject target in targetList)
                    {
                        DoExecute(target);
                    }
                }
            }
            else
            {
                // 直接移动
                GameObject target = userdata as GameObject;
                // The target may have died while the effect was flying.
                if (GameObjectEx.IsNullOrDead(target))
                {
                    return;
                }
                DoExecute(target);
            }
        });
    }
    private void PlayFx(CsCallbackFunc cb)
    {
        JsonTree skillProp = attackCxt.skillProp;

        // 执行特效播放
        JsonTree targetFxs = skillProp.GetSubJsonTree("execute_fx");

        List<GameObject> targets = attackCxt.targets;
        GameObject attacker = attackCxt.attacker;

        List<Vector3> spots = attackCxt.spots;

        foreach (KeyValuePair<string, object> pair in targetFxs)
        {
            JsonTree fxJson = pair.Value as JsonTree;

            string fxID = fxJson.GetString("id");

            float beginTime = fxJson.GetFloat("begin_time");
            float interval = fxJson.GetFloat("interval");

            FX_TARGET_TYPE fxTargetType = fxJson.GetEnum<FX_TARGET_TYPE>("target_type");

            JsonTree fxProp = ConfigManager.GetConfig("fx", fxID);
            string fxType = fxProp.GetString("type");

            switch (fxTargetType)
            {
                case FX_TARGET_TYPE.TARGET:
                case FX_TARGET_TYPE.TARGET_POINT:
                    {
                        // Example: 7 targets and 3 fly entries give flyFxStep 2, so entry 0 takes
                        // targets 0-1, entry 1 takes 2-3, and the last entry takes 4-6, which
                        // includes the remainder. With fewer targets than fly entries, flyFxStep
                        // is 0 and the last entry takes every target.
                        int flyFxStep = targets.Count / m_flyFxCount;

                        for (int i = 0; i < targets.Count; ++i)
                        {
                            GameObject target = targets[i];

                            // 多个飞行效果进行分批处理
                            if (IsFlyFx(fxType))
                            {
                                // 最后一次飞行
                                if (m_flyFxCount - 1 == m_flyFxIdx)
                                {
                                    if (i < flyFxStep * m_flyFxIdx)
                                    {
                                        continue;
                                    }
                                }
                                else
                                {
                                    // Earlier fly entries take only indexes from step times idx up
                                    // to, but not including, step times (idx + 1).
                                    if (i < flyFxStep * m_flyFxIdx
                                        || i >= flyFxStep * (m_flyFxIdx + 1))
                                    {
                                        continue;
                                    }
                                }

                                // TARGET passes the object as both target and userdata with a zero
                                // position, which CreateFx replaces for corpses; TARGET_POINT
                                // passes only the position read when the delay ends.
                                if (fxTargetType == FX_TARGET_TYPE.TARGET)
                                {
                                    DelayCall(beginTime + interval * i, (XEvent e) =>
                                {
                                    if (GameObjectEx.IsNullOrNotActivate(target))
                                    {
                                        return;
                                    }
                                    CreateFx(fxID, target, Vector3.zero, target, cb);
                                });
                                }
                                else
                                {
                                    DelayCall(beginTime + interval * i, (XEvent e) =>
                                {
                                    if (GameObjectEx.IsNullOrNotActivate(target))
                                    {
                                        return;
                                    }

                                    Vector3 targetPos = GameObjectEx.GetPosition(target);
                                    CreateFx(fxID, null, targetPos, targetPos, cb);
                                });
                                }
                            }
                            else if (fxTargetType == FX_TARGET_TYPE.TARGET)
                            {
                                // Non-fly TARGET entries cover every target, are attached to its
                                // avatar, and never reach cb.
                                DelayCall(beginTime + interval * i, (XEvent e) =>
                            {
                                if (GameObjectEx.IsNullOrDead(target))
                                {
                                    return;
                                }
                                GameObjectComponentEx.GetAvatarController(target).AddFX(attacker, fxID);
                            });
                            }
                            else
                            {
                                DelayCall(beginTime + interval * i, (XEvent e) =>
                                {
                                    if (target != null)
                                    {
                                        // Non-fly point effects go through CreateFx without
                                        // on_hit, so they never reach cb.
                                        CreateFx(fxID, null, GameObjectEx.GetPosition(target), null, cb);
                                    }
                                });
                            }
                        }
                        break;
                    }

                case FX_TARGET_TYPE.AREA_FRONT:
                case FX_TARGET_TYPE.AREA_CENTER:
                case FX_TARGET_TYPE.AREA_FAR:
                    {
                        Vector3 pos = Vector3.zero;
                        if (fxTargetType == FX_TARGET_TYPE.AREA_FRONT)
                        {
                            pos = attackCxt.areaFront;
                        }
                        else if (fxTargetType == FX_TARGET_TYPE.AREA_CENTER)
                        {
                            pos = attackCxt.areaCenter;
                        }
                        else
                        {
                            pos = attackCxt.areaFar;
                        }
                        // Area entries fire once at begin_time and are not split among fly
                        // entries.
                        DelayCall(beginTime, (XEvent e) =>
                            {
                                CreateFx(fxID, null, pos, pos, cb);
                            });
                        break;
                    }
                case FX_TARGET_TYPE.AREA_SELECTED_POINT:
                    {
                        // Spots are split among fly entries the same way as targets; non-fly
                        // entries play at every spot.
                        int flyFxStep = spots.Count / m_flyFxCount;

                        for (int i = 0; i < spots.Count; ++i)
                        {
                            Vector3 spot = spots[i];

                            // 多个飞行效果进行分批处理
                            if (IsFlyFx(fxType))
                            {
                                if (m_flyFxCount - 1 == m_flyFxIdx)
                                {
                                    if (i < flyFxStep * m_flyFxIdx)
                                    {
                                        continue;
                                    }
                                }
                                else
                                {
                                    if (i < flyFxStep * m_flyFxIdx
                                        || i >= flyFxStep * (m_flyFxIdx + 1))
                                    {
                                        continue;
                                    }
                                }
                            }

                            DelayCall(beginTime + interval * i, (XEvent e) =>
                            {
                                CreateFx(fxID, null, spot, spot, cb);
                            });
                        }
                        break;
                    }
                case FX_TARGET_TYPE.SELF:
                    {
                        // Self effects are attached to the attacker's avatar whatever their type,
                        // so they never reach cb.
                        DelayCall(beginTime, (XEvent e) =>
                        {
                            if (attacker != null && !GameObjectEx.IsDead(attacker))
                            {
                                GameObjectComponentEx.GetAvatarController(attacker).AddFX(attacker, fxID);
                            }
                        });
                        break;
                    }
            }

            // Only fly entries advance the index, so each fly entry in execute_fx order takes the
            // next share.
            if (IsFlyFx(fxType))
            {
                ++m_flyFxIdx;
            }
        }
    }
    private void CreateFx(string fxID, GameObject target, Vector3 pos, object userdata, CsCallbackFunc cb)
    {
        // Checked again when the delayed call fires, so nothing is launched after the attacker has
        // died.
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

        string fxType = fxProp.GetString("type");
        if (IsFlyFx(fxType))
        {
            // For a corpse target, the destination becomes the corpse's current position in place
            // of the pos that was passed.
            if (target != null && GameObjectEx.IsCorpse(target))
            {
                // RIP
                pos = GameObjectEx.GetPosition(target);
            }
        }

        JsonTree skillProp = attackCxt.skillProp;
        // Fly effects are launched several times, each with an on_hit that forwards to cb.
        if (IsFlyFx(fxType))
        {
            int executeCount = skillProp.GetInt("execute_count");
            // A count of zero or less still launches once; execute_count 2 with execute_delay 0.3
            // launches at delays 0 and 0.3.
            executeCount = executeCount <= 0 ? 1 : executeCount;
            float delay = skillProp.GetFloat("execute_delay");

            // 重复执行
            for (int i = 0; i < executeCount; ++i)
            {
                DelayCall(i * delay, (XEvent xe) =>
                {
                    // The counter rises at launch and falls after cb runs in on_hit, so it holds
                    // the number of fly effects whose hit is still pending.
                    ++m_waitForFxFinishCallbackCount;

                    // 自发送弹道
                    JsonTree json = JsonTree.AllocateJsonTree();
                    json.SetString("fx_id", fxID);
                    json.SetObject("sender", attackCxt.attacker);
                    json.SetObject("src_object", attackCxt.attacker);
                    json.SetObject("target_object", target);
                    json.SetObject("tgt_pos", pos);
                    json.SetObject("userdata", userdata);
                    json.SetEventCallback("on_hit", (XEvent e) =>
                    {
                        cb(e);
                        --m_waitForFxFinishCallbackCount;
                    });
                    ObjectBuilder.CreateFxEffect(json);
                });
            }
        }
        else
        {
            // Non-fly effects are created once with no on_hit and do not touch the counter.
            JsonTree json = JsonTree.AllocateJsonTree();
            json.SetString("fx_id", fxID);
            json.SetObject("sender", attackCxt.attacker);
            json.SetObject("src_object", attackCxt.attacker);
            json.SetObject("target_object", target);
            json.SetObject("tgt_pos", pos);
            json.SetObject("userdata", userdata);
            ObjectBuilder.CreateFxEffect(json);
        }
    }
    private bool IsFlyFx(string fxType)
    {
        // Only these three config types count as fly effects for counting, splitting and repeated
        // launches.
        return fxType == "fly" || fxType == "fly_surround" || fxType == "spline_fly";
    }
}
