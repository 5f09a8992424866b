/*
 * Runs a skill attack that applies the skill through DoExecute, with effects that are only visual.
 * StartAttack calls base.StartAttack and plays the configured effects via PlayFx. When
 * XSkillExecuteState reports that the skill finds spots, it either plants a land mine at each
 * centre or executes on the objects found in a small range around each target position or spot.
 * Otherwise it calls DoExecute on each chosen target directly. PlayFx schedules the "execute_fx"
 * entries with DelayCall, attaching them to avatars or spawning them at positions, and registers
 * no hit callbacks.
 */
using UnityEngine;
using System.Collections.Generic;

//  攻击体突施

public class GeneralAttackController : AttackController
{
    public GeneralAttackController()
    {
        m_isCanBroken = true;
    }

    public override void StartAttack()
    {
        JsonTree skillProp = attackCxt.skillProp;
        string executeType = skillProp.GetString("execute_type");
        JsonTree attackerNakedNcp = attackCxt.attackerNakedNcp;
        List<GameObject> targets = attackCxt.targets;
        List<Vector3> spots = attackCxt.spots;
        TARGET_TYPE targetType = skillProp.GetEnum<TARGET_TYPE>("target_type");
        TARGET_CAMP targetCamp = skillProp.GetEnum<TARGET_CAMP>("camp");

        base.StartAttack();

        PlayFx();
        // A non-empty "landmine_range" list marks a land-mine skill, which replaces range
        // execution at every centre below.
        bool isSkillFindSpot = XSkillExecuteState.IsSkillFindSpot(skillProp);
        bool isLandMineSkill = skillProp.GetFloatList("landmine_range").Count > 0;

        if (isSkillFindSpot)
        {
            switch (targetType)
            {
                // Target-based types use each target's position as a centre, skipping null
                // entries.
                case TARGET_TYPE.RANGE_BASE_ON_TARGET:
                case TARGET_TYPE.RANGE_BASE_ON_MYSELF:
                case TARGET_TYPE.MYSELF:
                case TARGET_TYPE.MY_TREAM:
                case TARGET_TYPE.ALL_ENEMY:
                    foreach (GameObject target in targets)
                    {
                        if (target == null)
                        {
                            continue;
                        }

                        Vector3 pos = target.GetPosition();

                        if (isLandMineSkill)
                        {
                            CreateLandMine(pos);
      
                        }
                        else
                        {
                            // Range search uses the attacker's camp, and every object it returns
                            // is executed.
                            List<GameObject> rangeTargets = XSkillExecuteState.FindTargetInSmallRange(skillProp, attackCxt.camp, pos);
                            foreach (GameObject rt in rangeTargets)
                            {
                                DoExecute(rt);
                            }
                        }

                        // A corpse target is destroyed only after its position has served as a
                        // centre.
                        if (target.IsCorpse())
                        {
                            GlobalManager.instance.currentBattleState.DestroyCorpse(target);
                        }
                    }
                break;
                
            // Spot-based types use attackCxt.spots as the centres instead of the targets.
            case TARGET_TYPE.RANGE_SPOTS:
            case TARGET_TYPE.RANDOM_SPOT_AROUND_MYSELF:
                foreach (Vector3 spot in spots)
                {
                    if (isLandMineSkill)
                    {
                        CreateLandMine(spot);
                    }
                    else
                    {
                        List<GameObject> spotTargets = XSkillExecuteState.FindTargetInSmallRange(skillProp, attackCxt.camp, spot);
                        foreach (GameObject rt in spotTargets)
                        {
                            DoExecute(rt);
                        }    
                    }
                }
                break;

            // Any other target type is logged with the skill id and executes nothing.
            default:
                GlobalManager.LogException(new System.Exception("unknown targetType:skillID:" + skillProp.GetString("id")));
                break;
            }
        }
        else
        {
            // Without spot finding, targets are executed exactly as listed, with no null check
            // here.
            foreach (GameObject target in targets)
            {
                DoExecute(target);
            }
        }
    }
    
    private void PlayFx()
    {
        JsonTree skillProp = attackCxt.skillProp;
        JsonTree executeFx = skillProp.GetSubJsonTree("execute_fx");

        List<GameObject> targets = attackCxt.targets;
        GameObject attacker = attackCxt.attacker;
        List<Vector3> spots = attackCxt.spots;

        foreach (var kvp in executeFx)
        {
            string fxID;

            JsonTree node = kvp.Value as JsonTree;

            fxID = node.GetString("id");
            // Each entry's begin_time and interval stagger its instances, with instance i firing
            // at beginTime + interval * i.
            float beginTime = node.GetFloat("begin_time");
            float interval = node.GetFloat("interval");
            FX_TARGET_TYPE targetType = node.GetEnum<FX_TARGET_TYPE>("target_type");

            switch (targetType)
            {
                case FX_TARGET_TYPE.TARGET: // fx_pos == target_pos
                    for (int i = 0; i < targets.Count; i++)
                    {
                        GameObject target = targets[i];
                        DelayCall(beginTime + interval * i, delegate (XEvent e)
                        {
                            // TARGET attaches the effect only to a target that is still present
                            // and alive when the delayed call fires.
                            if (!target.IsNullOrDead())
                            {
                                target.GetAvatarController().AddFX(attacker, fxID);
                            }
                        });
                    }
                    break;

                case FX_TARGET_TYPE.TARGET_POINT: // fx_pos = target_pos,fx_dir = forwardDir
                        for (int i = 0; i < targets.Count; i++)
                    {
                        GameObject target = targets[i];
                        DelayCall(beginTime + interval * i, delegate(XEvent e)
                        {
                            // TARGET_POINT checks only for null, so a dead target still gets a
                            // standalone effect at its position as read when the call fires.
                            if (target != null)
                            {
                                JsonTree fxData = JsonTree.AllocateJsonTree();
                                fxData.SetString("fx_id", fxID);
                                fxData.SetObject("src_pos", target.GetPosition());
                                fxData.SetObject("sender", attacker);

                                ObjectBuilder.CreateFxEffect(fxData);
                            }
                        });
                    }
                    break;

                case FX_TARGET_TYPE.AREA_FRONT:
                case FX_TARGET_TYPE.AREA_CENTER:
                case FX_TARGET_TYPE.AREA_FAR:
                {
                    // The area point is read when the effect is scheduled, and a single effect
                    // spawns there at beginTime.
                    Vector3 pos;
                    if (targetType == FX_TARGET_TYPE.AREA_FRONT)
                    {
                        pos = attackCxt.areaFront;
                    }
                    else if (targetType == FX_TARGET_TYPE.AREA_CENTER)
                    {
                        pos = attackCxt.areaCenter;
                    }
                    else
                    {
                        pos = attackCxt.areaFar;
                    }

                    DelayCall(beginTime, delegate(XEvent e)
                    {
                        JsonTree fxData = JsonTree.AllocateJsonTree();
                        fxData.SetString("fx_id", fxID);
                        fxData.SetObject("src_pos", pos);
                        fxData.SetObject("sender", attacker);

                        ObjectBuilder.CreateFxEffect(fxData);
                    });
                }
                break;

                case FX_TARGET_TYPE.AREA_SELECTED_POINT:
                    // Spot effects are staggered by index, the same as target effects.
                    for (int i = 0; i < spots.Count; i++)
                    {
                        Vector3 spot = spots[i];
                        DelayCall(beginTime + interval * i, delegate(XEvent e)
                        {
                            JsonTree fxData = JsonTree.AllocateJsonTree();
                            fxData.SetString("fx_id", fxID);
                            fxData.SetObject("src_pos", spot);
                            fxData.SetObject("sender", attacker);

                            ObjectBuilder.CreateFxEffect(fxData);
                        });
                    }
                    break;

                case FX_TARGET_TYPE.SELF:
                    // SELF attaches to the attacker only while it is alive; target types with no
                    // case here produce nothing.
                    DelayCall(beginTime, delegate(XEvent e)
                    {
                        if (attacker != null && !attacker.IsDead())
                        {
                            attacker.GetAvatarController().AddFX(attacker, fxID);
                        }
                    });
                    break;
            }
        }
    }
}
