/*
 * Runs a skill whose effects fall onto targets, points or the attacker. StartAttack reads whether
 * the skill has landmine_range values, calls base.StartAttack, then gives PlayFx a hit callback.
 * PlayFx schedules each execute_fx entry by its target_type through DelayCall. CreateFx launches
 * effects whose config type is "fall" execute_count times, and each hit invokes the callback. The
 * callback takes a position from the hit's userdata and either places a landmine there or executes
 * the targets found around it, while m_waitForFxFinishCallbackCount counts launched fall effects
 * whose hit has not yet been handled.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

/*
 *  坠落类型
 */ 
public class FallAttackController : AttackController
{
    public FallAttackController()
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
        TARGET_CAMP targetCamp = skillProp.GetEnum<TARGET_CAMP>("camp");

        // 是否生成地雷?
        bool isCreateLandMine = skillProp.GetFloatList("landmine_range").Count > 0;

        base.StartAttack();

		// Reached only through the on_hit of fall effects launched by CreateFx; avatar effects and
		// non-fall effects never call it.
		PlayFx (delegate(XEvent e) {
			object userdata = e.ps.GetObject ("userdata");


			// A hit without userdata has no position, so nothing is executed.
			if (userdata == null) {
				return;
			}

			// 供地雷使用のposition
			Vector3 pos;
			// For CORPSE skills a TARGET_POINT effect carries the corpse object itself, so the
			// position is read from it and the corpse is destroyed; a corpse already gone or
			// inactive stops the callback here.
			if (targetCamp == TARGET_CAMP.CORPSE) {
				GameObject corpse = userdata as GameObject;
				if (corpse.IsNullOrNotActivate ()) {
					return;
				}
				pos = corpse.GetPosition ();
				GlobalManager.instance.currentBattleState.DestroyCorpse (corpse);

			} else {
				// Outside CORPSE skills the userdata is a boxed position (a target's, an area
				// point or a spot), which this cast unboxes.
				pos = (Vector3)userdata;
			}

			// The landmine choice was read from config before any effect started and is captured
			// by this callback.
			if (isCreateLandMine) {
				CreateLandMine (pos);
			} else {
				// 以 pos 为圆心的技能目标
				List<GameObject> targetList = XSkillExecuteState.FindTargetInSmallRange (skillProp, attackCxt.camp, pos);
				foreach (GameObject target in targetList) {
					DoExecute (target);
				}

			}
		});
    }
    /// <summary>
    /// Each execute_fx entry is scheduled according to its target_type; an entry whose type matches
    /// no case schedules nothing.
    /// </summary>
    private void PlayFx(CsCallbackFunc cb)
    {
        JsonTree skillProp = attackCxt.skillProp;

        // 执行特效播放
        JsonTree targetFxs = skillProp.GetSubJsonTree("execute_fx");

        List<GameObject> targets = attackCxt.targets;
        GameObject attacker = attackCxt.attacker;

        List<Vector3> spots = attackCxt.spots;

        TARGET_CAMP targetCamp = skillProp.GetEnum<TARGET_CAMP>("camp");

        foreach (KeyValuePair<string, object> pair in targetFxs)
        {
            JsonTree fxJson = pair.Value as JsonTree;
            string fxID = fxJson.GetString("id");

            // Delays are begin_time plus interval per index: with 0.2 and 0.1 the third target (i
            // = 2) is scheduled at 0.4.
            float beginTime = fxJson.GetFloat("begin_time");
            float interval = fxJson.GetFloat("interval");

			FX_TARGET_TYPE fxTargetType = fxJson.GetEnum<FX_TARGET_TYPE>("target_type");

            switch (fxTargetType)
            {
                case FX_TARGET_TYPE.TARGET:
                    {
                        for (int i = 0; i < targets.Count; ++i)
                        {
                            GameObject target = targets[i];

                            // target is a local declared inside the loop, so each delayed closure
                            // keeps its own object rather than the loop's last one.
                            DelayCall(beginTime + interval * i, (XEvent e) =>
                                {
                                    // The target may die during the delay; these effects are
                                    // attached to its avatar, not passed to CreateFx, so they
                                    // never call cb.
                                    if (!GameObjectEx.IsNullOrDead(target))
                                    {
                                        // 效果飘目标身上
                                        GameObjectComponentEx.GetAvatarController(target).AddFX(attacker, fxID);
                                    }
                                });
                        }
                        break;
                    }
                case FX_TARGET_TYPE.TARGET_POINT:
                    {
                        for (int i = 0; i < targets.Count; ++i)
                        {
                            GameObject target = targets[i];

                            DelayCall(beginTime + interval * i, (XEvent e) =>
                            {
                                if (!GameObjectEx.IsNullOrNotActivate(target))
                                {
                                    // A corpse is passed as userdata itself so the callback can
                                    // find and destroy it; a living target passes only its
                                    // position, read when the delay ends.
                                    if (GameObjectEx.IsCorpse(target))
                                    {
                                        CreateFx(fxID, GameObjectEx.GetPosition(target), target, cb);
                                    }
                                    else
                                    {
                                        CreateFx(fxID, GameObjectEx.GetPosition(target), GameObjectEx.GetPosition(target), cb);
                                    }
                                }
                            });
                        }
                        break;
                    }
                case FX_TARGET_TYPE.AREA_FRONT:
                case FX_TARGET_TYPE.AREA_CENTER:
                case FX_TARGET_TYPE.AREA_FAR:
                    {
                        // The area point is read from attackCxt when the entry is scheduled, not
                        // when the delay ends.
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

                        // Area entries fire once at begin_time, and interval is not used.
                        DelayCall(beginTime, (XEvent e) =>
                        {
                            CreateFx(fxID, pos, pos, cb);
                        });
                        break;
                    }
                case FX_TARGET_TYPE.AREA_SELECTED_POINT:
                    {
                        // Each selected spot gets one effect, spaced by interval in the same way
                        // as targets.
                        for (int i = 0; i < spots.Count; ++i)
                        {
                            Vector3 spot = spots[i];

                            DelayCall(beginTime + interval * i, (XEvent e) =>
                            {
                                CreateFx(fxID, spot, spot, cb);
                            });
                        }
                        break;
                    }
                case FX_TARGET_TYPE.SELF:
                    {
                        // Self effects of type fall are launched at the attacker's position
                        // through CreateFx and can reach cb; other types are attached to the
                        // attacker's avatar and do not.
                        JsonTree fxProp = ConfigManager.GetConfig("fx", fxID);
                        // 直接特效在攻击者头上播放
                        if (fxProp.GetString("type") == "fall")
                        {
                            DelayCall(beginTime, (XEvent e) =>
                            {
                                if (!IsAttackerDead())
                                {
                                    CreateFx(fxID, attacker.GetPosition(), attacker.GetPosition(), cb);
                                }
                            });

                        }
                        else
                        {
                            DelayCall(beginTime, (XEvent e) =>
                            {
                                if (!IsAttackerDead())
                                {
                                    GameObjectComponentEx.GetAvatarController(attacker).AddFX(attacker, fxID);
                                }
                            });
                        }
                        break;
                    }
            }
        }

    }
    /// <summary>
    /// Looks the effect up in the fx config, and logs and skips an unknown id.
    /// </summary>
    private void CreateFx(string fxID, Vector3 pos, object userdata, CsCallbackFunc cb)
    {
        JsonTree fxProp = ConfigManager.GetConfig("fx", fxID);
        if (fxProp == null)
        {
            GlobalManager.LogException(new Exception("unknown fx ,id:" + fxID));
            return;
        }

        JsonTree skillProp;
        // Fall effects are launched several times, each with an on_hit that forwards to cb.
        if (fxProp.GetString("type") == "fall")
        {
            skillProp = attackCxt.skillProp;
            int executeCount = skillProp.GetInt("execute_count");
            // A count of zero or less still launches once; execute_count 3 with execute_delay 0.5
            // launches at delays 0, 0.5 and 1.0.
            executeCount = executeCount <= 0 ? 1 : executeCount;
            float delay = skillProp.GetFloat("execute_delay");

            for (int i = 0; i < executeCount; ++i)
            {
                DelayCall(i * delay, (XEvent xe) =>
                    {
                        // The counter rises at launch and falls after cb runs in on_hit, so it
                        // holds the number of launched fall effects whose hit is still pending.
                        ++m_waitForFxFinishCallbackCount;

                        // 自发送弹道
                        JsonTree json = JsonTree.AllocateJsonTree();
                        json.SetString("fx_id", fxID);
                        json.SetObject("sender", attackCxt.attacker);
                        json.SetObject("src_pos", pos);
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
            // Non-fall effects are created once with no on_hit, so they never reach cb or change
            // the counter.
            JsonTree json = JsonTree.AllocateJsonTree();
            json.SetString("fx_id", fxID);
            json.SetObject("sender", attackCxt.attacker);
            json.SetObject("src_pos", pos);
            json.SetObject("userdata", userdata);
            ObjectBuilder.CreateFxEffect(json);
        }

    }
}
