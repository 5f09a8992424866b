/*
 * Runs the wind-up of a skill. It plays the execute action with a derived sound key and turns the
 * attacker. When select_target_time is "prepare", it searches once and stores findTargetResult,
 * targets and spots in cfg for XSkillExecuteState. From that stored data it schedules animation
 * events for an optional teleport and for prepare_fx effects on self, area points, selected spots
 * or targets. A final event after prepare_action_keep_time enters SkillExecute with the same cfg.
 * End removes the self-attached effects and fires broken_skill_pre_state only when the next state
 * isn't SkillExecute.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class XSkillPrepareState : XBehaviorState
{
    private JsonTree m_skillProp;
    /// <summary>
    /// Uids of effects attached to this object during the wind-up. The list is cleared on each
    /// Start and used only by End when the skill is interrupted. On a normal move to SkillExecute
    /// the effects are left in place.
    /// </summary>
    private List<string> m_addSelfFxUIDList = new List<string>();

    public XSkillPrepareState(string name, BehaviorController ctrl)
        : base(name, ctrl)
    {
    }

    public string skillID
    {
        get
        {
            if (m_skillProp != null)
            {
                return m_skillProp.GetString("id");
            }
            // An empty string is returned before the first Start has set the skill properties.
            return string.Empty;
        }
    }

    public override void End()
    {
        base.End();

        m_animCtrl.ClearAnimationEvent();

        // Only an interruption removes the self effects and reports the broken skill. Moving on to
        // SkillExecute keeps them.
        if (m_behaviorCtrl.nextStateName != "SkillExecute")
        {
            foreach (string uid in m_addSelfFxUIDList)
            {
                m_avatarCtrl.RemoveFX(uid);
            }

            m_eventCtrl.FireEvent("broken_skill_pre_state", JsonTree.Create("skill_id", m_skillProp.GetString("id")));
        }

    }

    public override void Start(JsonTree cfg)
    {
        base.Start(cfg);
        m_addSelfFxUIDList.Clear();
        m_skillProp = cfg.GetSubJsonTree("skillProp");

        // 释放技能
        int skillLevel = m_skillProp.GetInt("level");
        string action = m_skillProp.GetString("execute_action_id");
        // Example: res_path "hero01" and action "Attack" give the key "hero01_s_attack".
        string soundKey = m_propCtrl.GetString("res_path") + "_s_" + action.ToLower();

        m_animCtrl.Play(action, true, JsonTree.Create("sound", soundKey));

        // cfg must hold a Vector3 under refPos, since unboxing a missing value would throw.
        Vector3 refPos = (Vector3)cfg.GetObject("refPos");
        AdjustAttackerDir(refPos);

        // 一次性选定目标
        if (m_skillProp.GetString("select_target_time") == "prepare")
        {
            // The same Alert fallback as in the execute state. Nothing after this point is
            // scheduled, including the transition to SkillExecute.
            if (m_behaviorCtrl.refTarget == null)
            {
                m_behaviorCtrl.Alert();
                return;
            }

            Vector3 oldRefPos = refPos;
            Vector3 newRefPos = m_behaviorCtrl.refTarget.GetPosition();
            int newSkillRange = m_skillProp.GetInt("skill_range");

            XSkillExecuteState.WrapRefPos(GameObjectEx.GetPosition(gameObject),
                m_propCtrl.GetInt("formation_row"), oldRefPos, ref newRefPos, ref newSkillRange);

            List<GameObject> targets;
            List<Vector3> spots;
            SkillFindTargetsResult findTargetResult = XSkillExecuteState.FindTarget(gameObject, newRefPos, m_skillProp, newSkillRange, out targets, out spots);
            if (findTargetResult.error)
            {
                m_behaviorCtrl.Alert();
                return;
            }

            // These keys are read later by XSkillExecuteState, which receives this same cfg, and
            // by the teleport and effect code below.
            cfg.SetObject("findTargetResult", findTargetResult);
            cfg.SetObject("targets", targets);
            cfg.SetObject("spots", spots);
        }

        // 瞬间移动
        int teleportType = m_skillProp.GetInt("teleport_target_type");
        // Teleport needs a stored find result, so it normally only happens for prepare-time
        // selection.
        if (teleportType > 0 && cfg.GetObject("findTargetResult") != null)
        {
            TELEPORT_TARGET_PORT teleportPort = (TELEPORT_TARGET_PORT)teleportType;
            SkillFindTargetsResult findTargetResult = (SkillFindTargetsResult)cfg.GetObject("findTargetResult");

            Vector3? telPos = null;
            GameObject target = null;

            if (teleportPort == TELEPORT_TARGET_PORT.FRONT_SPOT)
            {
                telPos = findTargetResult.areaFront;
            }

            else if (teleportPort == TELEPORT_TARGET_PORT.CENTER_SPOT)
            {
                telPos = findTargetResult.areaCenter;
            }

            else if (teleportPort == TELEPORT_TARGET_PORT.FAR_SPOT)
            {
                telPos = findTargetResult.areaFar;
            }

            else if (teleportPort == TELEPORT_TARGET_PORT.HERO_FRONT)
            {
                List<GameObject> targets = cfg.GetObject("targets") as List<GameObject>;
                // HERO_FRONT and HERO_BACK use the first target and require a non-empty target
                // list. Other unlisted port values use the first stored spot.
                target = targets[0];
                telPos = GameObjectEx.GetFrontGridPosition(target, 1);
            }

            else if (teleportPort == TELEPORT_TARGET_PORT.HERO_BACK)
            {
                List<GameObject> targets = cfg.GetObject("targets") as List<GameObject>;
                target = targets[0];
                telPos = GameObjectEx.GetRearGridPosition(target, 1);
            }

            else
            {
                List<Vector3> spots = cfg.GetObject("spots") as List<Vector3>;
                telPos = spots[0];
            }

            if (telPos != null)
            {
                // The position is applied when the animation reaches teleport_begin_time. LookAt
                // runs only for the hero-relative modes, which set target.
                m_animCtrl.AddAnimationEvent(m_skillProp.GetFloat("teleport_begin_time"), delegate(XEvent e)
                {
                    gameObject.SetPosition((Vector3)telPos);

                    if (target != null)
                    {
                        gameObject.LookAt(target);
                    }

                });
            }
            else
            {
                Debug.LogWarning("not found teleport pos");
            }
        }


        // "prepare_fx":
        // {
        //     "1": {"id": 15000, "target_type": 3, "begin_time": 0.5},
        //     "2": {"id": 15001, "target_type": 0, "begin_time": 0.7}
        // },
        JsonTree fxs = m_skillProp.GetSubJsonTree("prepare_fx");
        if (fxs != null)
        {
            // Each entry's value is a JsonTree holding id, target_type and begin_time.
            foreach (KeyValuePair<string, object> kv in fxs)
            {
                string fxID;
                JsonTree fx = kv.Value as JsonTree;
                fxID = fx.GetString("id");

                float beginTime = fx.GetFloat("begin_time");
                FX_TARGET_TYPE targetType = fx.GetEnum<FX_TARGET_TYPE>("target_type");

                // 显示自身特效
                if (targetType == FX_TARGET_TYPE.SELF)
                {
                    m_animCtrl.AddAnimationEvent(beginTime,
                        delegate(XEvent e)
                        {
                            // Recorded so End can remove this effect if the skill is interrupted.
                            string gid = m_avatarCtrl.AddFX(gameObject, fxID);
                            m_addSelfFxUIDList.Add(gid);
                        });
                }

                // 显示区域内的特效
                else if ((targetType == FX_TARGET_TYPE.AREA_FRONT
                         || targetType == FX_TARGET_TYPE.AREA_CENTER
                         || targetType == FX_TARGET_TYPE.AREA_FAR)
                         && cfg.GetObject("findTargetResult") != null)
                {
                    SkillFindTargetsResult findTargetResult = (SkillFindTargetsResult)cfg.GetObject("findTargetResult");
                    Vector3 pos;
                    if (targetType == FX_TARGET_TYPE.AREA_FRONT)
                    {
                        pos = findTargetResult.areaFront;
                    }
                    else if (targetType == FX_TARGET_TYPE.AREA_CENTER)
                    {
                        pos = findTargetResult.areaCenter;
                    }
                    else
                    {
                        pos = findTargetResult.areaFar;
                    }

                    m_animCtrl.AddAnimationEvent(beginTime, delegate(XEvent e)
                    {
                        JsonTree parms = JsonTree.AllocateJsonTree();
                        parms.SetString("fx_id", fxID);
                        parms.SetObject("src_pos", pos);
                        parms.SetObject("sender", gameObject);
                        ObjectBuilder.CreateFxEffect(parms);
                    });
                }

                // 显示目标区域特效
                else if (targetType == FX_TARGET_TYPE.AREA_SELECTED_POINT)
                {
                    List<Vector3> spots = cfg.GetObject("spots") as List<Vector3>;
                    for (int j = 0; spots != null && j < spots.Count; j++)
                    {
                        // spot is declared inside the loop, so each closure captures its own copy
                        // rather than the shared index.
                        Vector3 spot = spots[j];
                        m_animCtrl.AddAnimationEvent(beginTime, delegate(XEvent e)
                        {
                            JsonTree parms = JsonTree.AllocateJsonTree();
                            parms.SetString("fx_id", fxID);
                            parms.SetObject("src_pos", spot);
                            parms.SetObject("sender", gameObject);
                            ObjectBuilder.CreateFxEffect(parms);
                        });
                    }
                }

                // 显示目标特效
                else if (targetType == FX_TARGET_TYPE.TARGET)
                {
                    List<GameObject> targets = cfg.GetObject("targets") as List<GameObject>;
                    for (int j = 0; targets != null && j < targets.Count; j++)
                    {
                        GameObject target = targets[j];
                        m_animCtrl.AddAnimationEvent(beginTime, delegate(XEvent e)
                        {
                            // Checked when the event fires, because a target can die or be
                            // destroyed during the wind-up.
                            if (target != null && !target.IsDead())
                            {
                                // 自身特效需要单独记录
                                string uid = GameObjectComponentEx.GetAvatarController(target).AddFX(gameObject, fxID);
                                // An effect on the caster itself is tracked like a self effect, so
                                // an interruption also removes it.
                                if (target == gameObject)
                                {
                                    m_addSelfFxUIDList.Add(uid);
                                }
                            }
                        });
                    }
                }
            }

        }

        // 每次播放完时间
        {
            float over_time = m_skillProp.GetFloat("prepare_action_keep_time");
            m_animCtrl.AddAnimationEvent(over_time, delegate(XEvent e)
            {
                // The same cfg, now carrying any stored targets and spots, is handed to the
                // execute state.
                m_behaviorCtrl.GotoState("SkillExecute", cfg);
            });
        }
    }

    private void AdjustAttackerDir(Vector3 refPos)
    {
        // 空间技能放向或者范围直线技能不用设置目标
        if (XSkillExecuteState.IsSkillFindSpot(m_skillProp) || m_skillProp.GetInt("target_count") != 1)
        {
            gameObject.transform.forward = GlobalManager.GetAttackDirection(gameObject.GetPosition(), refPos, gameObject.GetCombatController().camp);
        }
        else
        {
            gameObject.LookAt(refPos);
        }
    }
}
