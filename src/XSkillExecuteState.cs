/*
 * Executes a skill and supplies the shared target search that the prepare state also uses. Start
 * reads the skill properties from cfg and takes its targets, spots and area points either from
 * values the prepare state stored in cfg or from a fresh search. It then fills an AttackContext
 * and passes it to AttackMgr. FindTarget narrows a near/far grid range, may shift the reference
 * point based on the farthest candidate, then dispatches on target_type to GlobalManager or
 * GridManager queries. WrapRefPos corrects the reference position and range when the target has
 * moved. End fires a skill_broken event unless the next state is Alert, Charge or TongXinYiTi,
 * then always fires skill_exe_state_end.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Three points along the attack direction describing the searched area, plus a failure flag.
/// Callers switch to Alert when error is true. Target types that compute no area leave all three
/// points at Vector3.zero.
/// </summary>
public struct SkillFindTargetsResult
{
    public Vector3 areaFront;
    public Vector3 areaCenter;
    public Vector3 areaFar;
    public bool error;
    public SkillFindTargetsResult(Vector3 areaFront, Vector3 areaCenter, Vector3 areaFar, bool error)
    {
        this.areaFront = areaFront;
        this.areaCenter = areaCenter;
        this.areaFar = areaFar;
        this.error = error;
    }
};

public class XSkillExecuteState : XBehaviorState
{
    private string m_executeActionID;
    private JsonTree m_skillProp;
    private string m_skillName;
    private string m_skillID;
    /// <summary>
    /// Stays false when Start returns before attacking, such as on a missing reference target or a
    /// failed search. skill_exe_state_end reports it so listeners can tell whether an attack was
    /// actually sent.
    /// </summary>
    private bool m_isAttacked;
    private SkillFindTargetsResult m_skillFindTargetResult;
    public string skillID
    {
        get { return m_skillID; }
    }
    public XSkillExecuteState(string name, BehaviorController ctrl)
        : base(name, ctrl)
    {
    }

    /// <summary>
    /// A single instance shared by every FindTarget call for every object. Each query branch calls
    /// Reset before filling it, so earlier values never carry over.
    /// </summary>
    static private FindParam s_findParam = new FindParam();

    public override void End()
    {
        base.End();

        m_animCtrl.ClearAnimationEvent();

        // Leaving for Alert, Charge or TongXinYiTi counts as finishing normally. Any other next
        // state, such as death or a forced state, is reported as an interruption keyed by the
        // skill id.
        if (m_behaviorCtrl.nextStateName != "Alert" && m_behaviorCtrl.nextStateName != "Charge"
         && m_behaviorCtrl.nextStateName != "TongXinYiTi")
        {
            // 技能被打断
            m_eventCtrl.FireEvent("skill_broken." + m_skillID, JsonTree.Create("skill_id", m_skillID));
        }

        m_eventCtrl.FireEvent("skill_exe_state_end", JsonTree.Create("skill_id", m_skillID, "is_attack", m_isAttacked));
    }

    public override void Start(JsonTree cfg)
    {
        base.Start(cfg);

        m_skillProp = cfg.GetSubJsonTree("skillProp");
        var sp = m_skillProp;

        m_skillID = sp.GetString("skill_id");
        m_skillName = sp.GetString("name");
        m_isAttacked = false;

        TARGET_TYPE targetType = (TARGET_TYPE)sp.GetInt("target_type");
        m_executeActionID = sp.GetString("execute_action_id");

        // 选择目标策略
        //	1.prepare阶段就选择目标，这样执行阶段会沿用前面的
        //	2.执行阶段选择目标
        List<GameObject> targets;
        List<Vector3> spots;
        SkillFindTargetsResult findTargetResult;
        // The prepare path relies on XSkillPrepareState having stored all three keys in this same
        // cfg. Unboxing findTargetResult from a missing key would throw.
        if (sp.GetString("select_target_time") == "prepare")
        {
            targets = cfg.GetObject("targets") as List<GameObject>;
            spots = cfg.GetObject("spots") as List<Vector3>;
            findTargetResult = (SkillFindTargetsResult)cfg.GetObject("findTargetResult");
        }
        else
        {
            // Without a reference target there is nothing to aim at, so the state falls back to
            // Alert before any attack is sent.
            if (m_behaviorCtrl.refTarget == null)
            {
                m_behaviorCtrl.Alert();
                return;
            }

            // refPos is the position recorded when the skill was chosen. WrapRefPos compares it
            // with where the target is now and may restore the old position or shrink
            // newSkillRange before searching.
            Vector3 oldRefPos = (Vector3)cfg.GetObject("refPos");
            Vector3 newRefPos = m_behaviorCtrl.refTarget.GetPosition();
            int newSkillRange = sp.GetInt("skill_range");

            WrapRefPos(
                GameObjectEx.GetPosition(gameObject),
                m_propCtrl.GetInt("formation_row"), oldRefPos, ref newRefPos, ref newSkillRange);

            findTargetResult = FindTarget(gameObject, newRefPos, sp, newSkillRange, out targets, out spots);
        }

        // The error flag comes from FindTarget: no farthest candidate, no empty grid nearby, or an
        // unknown target_type.
        if (findTargetResult.error)
        {
            m_behaviorCtrl.Alert();
            return;
        }

        m_skillFindTargetResult = findTargetResult;

        {
            // 技能执行时间超过一定时间就会被打断
            m_animCtrl.AddAnimationEvent(1.0f, delegate(XEvent e)
            {
                if (gameObject.IsDead())
                {
                    return;
                }

                // 技能执行时间太久，重新切换状态
                m_behaviorCtrl.Alert();
                return;
            });
        }



        bool target_overlay = sp.GetBool("target_overlay");
        int target_count = sp.GetInt("target_count");
        int targetCnt = targets.Count;

        // 目标允许覆盖
        if (target_overlay &&
            targetCnt > 0 && targetCnt < target_count)
        {
            int basePos = 0;

            for (int i = targetCnt; i < target_count; i++)
            {
                targets.Add(targets[basePos]);
                ++basePos;
                if (basePos >= targetCnt)
                {
                    basePos = 0;
                }
            }
        }


        // 释放攻击
        m_isAttacked = true;

        AttackContext ctx;
        ctx.attackerUID = m_propCtrl.GetString("uid");
        ctx.attackerID = m_propCtrl.GetString("id");
        ctx.attacker = gameObject;
        // The attacker's naked cp and its e_cp and e_cp_p subtrees travel with the context,
        // together with level and camp, for damage calculation in AttackMgr.
        ctx.attackerNakedNcp = gameObject.GetCombatController().GetNakedCp();
        ctx.effectEcp = m_propCtrl.GetSubJsonTree("e_cp");
        ctx.effectEcpPercent = m_propCtrl.GetSubJsonTree("e_cp_p");
        ctx.targets = targets;
        ctx.skillProp = sp;
        ctx.damageType = sp.GetEnum<DAMAGE_TYPE>("damage_type");
        // The area points come from whichever path produced findTargetResult, prepare-time or
        // execute-time.
        ctx.areaFront = findTargetResult.areaFront;
        ctx.areaCenter = findTargetResult.areaCenter;
        ctx.areaFar = findTargetResult.areaFar;
        ctx.camp = m_propCtrl.GetString("camp");
        ctx.spots = spots;
        ctx.attackerLevel = m_propCtrl.GetInt("level");
        AttackMgr.instance.DoAttack(ctx);
    }

    /// <summary>
    /// Passes -1 as the range override. FindTarget only uses an override greater than zero, so
    /// skill_range from skillProp applies.
    /// </summary>
    static public SkillFindTargetsResult FindTarget(
    GameObject gameObject, Vector3 refPos, JsonTree skillProp, out List<GameObject> targets, out List<Vector3> spots)
    {
        return FindTarget(gameObject, refPos, skillProp, -1, out targets, out spots);
    }

    static public SkillFindTargetsResult FindTarget(
        GameObject gameObject, Vector3 refPos, JsonTree skillProp, int newSkillRange, out List<GameObject> targets, out List<Vector3> spots)
    {
        // Both outputs start as new empty lists. Some branches replace targets with a query
        // result, and the random-spot branch replaces spots.
        targets = new List<GameObject>();
        spots = new List<Vector3>();

        GridManager gridMgr = GridManager.instance;
        SkillFindTargetsResult findTargetResult;
        findTargetResult.areaCenter = Vector3.zero;
        findTargetResult.areaFar = Vector3.zero;
        findTargetResult.areaFront = Vector3.zero;

        // 初始化参数
        TARGET_TYPE targetType = skillProp.GetEnum<TARGET_TYPE>("target_type");
        int skillRange = skillProp.GetInt("skill_range");
        // A positive override, typically one shortened by WrapRefPos, replaces the configured
        // skill_range.
        if (newSkillRange > 0)
        {
            skillRange = newSkillRange;
        }

        // 目标范围
        List<int> targetRange = skillProp.GetIntList("target_range");
        bool isFixedRange = skillProp.GetBool("is_fixed_range");
        bool isIncludeSelf = skillProp.GetBool("is_include_self");
        List<int> formationTypes = skillProp.GetIntList("formation_row");
        TARGET_CAMP targetCamp = skillProp.GetEnum<TARGET_CAMP>("target_camp");
        TARGET_FILTER_TYPE targetFilterType = skillProp.GetEnum<TARGET_FILTER_TYPE>("target_filter_type");
        int targetMaxCount = skillProp.GetInt("target_count");

        // 小范围目标
        List<int> small_target_range = skillProp.GetIntList("small_target_range");

        // 攻击者属性
        string attackerCamp = gameObject.GetCombatController().camp;
        Vector3 attackerPos = gameObject.GetPosition();

        // With no two-element target_range the band is 1..skillRange. Otherwise far =
        // min(target_range[1], skillRange) and near = min(target_range[0], far). Example:
        // skillRange 4 and target_range [2,6] give far 4 and near 2.
        int near = 1;
        int far = skillRange;
        if (targetRange.Count == 2)
        {
            far = Mathf.Min(targetRange[1], skillRange);
            near = Mathf.Min(targetRange[0], far);
        }

        // 刷新搜索参考点，以达到产生固定范围格子的效果
        if (!isFixedRange && near > 1.0f)
        {
            s_findParam.Reset();
            s_findParam.attackerCamp = attackerCamp;
            s_findParam.attackerPos = attackerPos;
            s_findParam.refPos = refPos;
            s_findParam.num = 1;
            s_findParam.self = gameObject;
            s_findParam.targetCamp = targetCamp;
            s_findParam.near = 1;
            s_findParam.far = skillRange;
            s_findParam.filter = TARGET_FILTER_TYPE.FARTHEST;
            List<GameObject> farthestList = GlobalManager.instance.FindXObjects(s_findParam);
            // No candidate at all within range makes the whole search fail.
            if (farthestList.Count > 0)
            {
                Vector3 attackerDir = GlobalManager.GetAttackDirection(attackerPos, refPos, attackerCamp);
                Vector3 farthestPos = farthestList[0].GetPosition();

                Vector3 midLine = GlobalManager.instance.GetMidLineOrigin();

                Vector3 fDis = farthestPos - midLine;

                float fDot = Vector3.Dot(fDis, attackerDir);

                float len = fDot - (skillRange - 1) * 1.2f;

                Vector3 offsetPos = attackerDir * len;
                farthestPos = midLine + offsetPos;
                // Only the horizontal placement changes; the height stays that of the original
                // reference point.
                farthestPos.y = refPos.y;

                int refPosZGrid;
                int refPosXGrid;
                gridMgr.GetGridXZ(refPos, out refPosZGrid, out refPosXGrid);

                int farthestPosZGrid;
                int farthestPosXGrid;
                gridMgr.GetGridXZ(farthestPos, out farthestPosZGrid, out farthestPosXGrid);

                int myselfZGrid;
                int myselfXGrid;
                gridMgr.GetGridXZ(attackerPos, out myselfZGrid, out myselfXGrid);

                // Signed X-grid offsets from the attacker for the original and the shifted
                // reference point. Opposite signs, or an original point in the attacker's own
                // column, mean the shift crossed or touched the attacker.
                int oringin_dis = refPosXGrid - myselfXGrid;
                int curr_dis = farthestPosXGrid - myselfXGrid;

                // 修正后的店离自身太近了，只有回退格子
                if (oringin_dis * curr_dis < 0 || oringin_dis == 0)
                {
                    farthestPos = attackerPos;
                    int offset_back_count = Mathf.Abs(curr_dis);
                    skillRange = skillRange - offset_back_count;
                    int near_range = far - near;
                    near = Mathf.Max(1, near - offset_back_count);
                    far = Mathf.Min(skillRange, near + near_range);
                    GlobalManager.Assert(skillRange > 0);
                }
                refPos = farthestPos;
            }
            else
            {
                findTargetResult.error = true;
                return findTargetResult;
            }
        }


        // Targets go into targets, positions go into spots, and the range and spot types also fill
        // the area points.
        switch (targetType)
        {
            // 搜索指定目标
            case TARGET_TYPE.RANGE_BASE_ON_TARGET:
            case TARGET_TYPE.RANGE_BASE_ON_MYSELF:
                {
                    s_findParam.Reset();
                    s_findParam.attackerCamp = attackerCamp;
                    s_findParam.attackerPos = attackerPos;
                    s_findParam.self = gameObject;
                    // RANGE_BASE_ON_MYSELF measures the band from the attacker itself. The attack
                    // direction below is still computed toward refPos.
                    if (targetType == TARGET_TYPE.RANGE_BASE_ON_MYSELF)
                    {
                        s_findParam.refPos = attackerPos;
                    }
                    else
                    {
                        s_findParam.refPos = refPos;
                    }
                    s_findParam.num = targetMaxCount;
                    s_findParam.targetCamp = targetCamp;
                    s_findParam.formationTypes = formationTypes;
                    s_findParam.near = near;
                    s_findParam.far = far;
                    s_findParam.filter = targetFilterType;

                    // 计算目标区域
                    Vector3 attackerDir = GlobalManager.GetAttackDirection(attackerPos, refPos, attackerCamp);
                    // The area points use the same reference position and near/far band as the
                    // search.
                    findTargetResult.areaFront = GlobalManager.instance.GetAreaFrontPoint(attackerDir, s_findParam.refPos, s_findParam.near, s_findParam.far);
                    findTargetResult.areaCenter = GlobalManager.instance.GetAreaCenterPoint(attackerDir, s_findParam.refPos, s_findParam.near, s_findParam.far);
                    findTargetResult.areaFar = GlobalManager.instance.GetAreaFarPoint(attackerDir, s_findParam.refPos, s_findParam.near, s_findParam.far);

                    // 搜寻目标
                    targets = GlobalManager.instance.FindXObjects(s_findParam);
                    break;
                }

            // 搜索自己
            case TARGET_TYPE.MYSELF:
                {
                    // No search is done and the area points stay zero.
                    targets.Add(gameObject);
                    break;
                }

            // 搜索自己的队伍成员
            case TARGET_TYPE.MY_TREAM:
                {
                    // Team and all-enemy searches are centered on the attacker, honor
                    // is_include_self and set no near/far band beyond what Reset leaves.
                    s_findParam.Reset();
                    s_findParam.attackerPos = attackerPos;
                    s_findParam.refPos = attackerPos;
                    s_findParam.self = gameObject;
                    s_findParam.attackerCamp = attackerCamp;
                    s_findParam.targetCamp = TARGET_CAMP.MY_TREAM;
                    s_findParam.formationTypes = formationTypes;
                    s_findParam.includeSelf = isIncludeSelf;
                    s_findParam.num = targetMaxCount;
                    s_findParam.filter = targetFilterType;

                    targets = GlobalManager.instance.FindXObjects(s_findParam);
                    break;
                }

            // 搜索所有敌人
            case TARGET_TYPE.ALL_ENEMY:
                {
                    s_findParam.Reset();
                    s_findParam.attackerPos = attackerPos;
                    s_findParam.refPos = attackerPos;
                    s_findParam.attackerCamp = attackerCamp;
                    s_findParam.self = gameObject;
                    s_findParam.targetCamp = TARGET_CAMP.ENEMY;
                    s_findParam.formationTypes = formationTypes;
                    s_findParam.includeSelf = isIncludeSelf;
                    s_findParam.num = targetMaxCount;
                    s_findParam.filter = targetFilterType;

                    targets = GlobalManager.instance.FindXObjects(s_findParam);
                    break;
                }

            // 特殊目标类型
            case TARGET_TYPE.RANDOM_SPOT_AROUND_MYSELF:
                {
                    // -1 means no empty grid next to the attacker, which fails the search.
                    int index = GridManager.instance.FindEmptyGridNearby(gameObject);
                    if (index == -1)
                    {
                        findTargetResult.error = true;
                        return findTargetResult;
                    }
                    spots.Add(GridManager.instance.GetGridCenter(index));
                    break;
                }
            // 指定范围的坐标
            case TARGET_TYPE.RANGE_SPOTS:
                {
                    // 计算目标区域
                    Vector3 attackerDir = GlobalManager.GetAttackDirection(attackerPos, refPos, attackerCamp);

                    int count = targetMaxCount;
                    // For spot skills, near and far mark the front and back rows of the area.
                    int refFront = near;
                    int refBack = far;
                    findTargetResult.areaFront = GlobalManager.instance.GetAreaFrontPoint(attackerDir, refPos, refFront, refBack);
                    findTargetResult.areaCenter = GlobalManager.instance.GetAreaCenterPoint(attackerDir, refPos, refFront, refBack);
                    findTargetResult.areaFar = GlobalManager.instance.GetAreaFarPoint(attackerDir, refPos, refFront, refBack);

                    SPOT_FILTER_TYPE findSpotType = skillProp.GetEnum<SPOT_FILTER_TYPE>("spot_filter_type");
                    switch (findSpotType)
                    {
                        case SPOT_FILTER_TYPE.FRONT:
                        case SPOT_FILTER_TYPE.BACK:
                        case SPOT_FILTER_TYPE.CENTER:
                            {
                                Vector3 pos;
                                if (findSpotType == SPOT_FILTER_TYPE.FRONT)
                                {
                                    pos = findTargetResult.areaFront;
                                }
                                else if (findSpotType == SPOT_FILTER_TYPE.CENTER)
                                {
                                    pos = findTargetResult.areaCenter;
                                }
                                else
                                {
                                    pos = findTargetResult.areaFar;
                                }
                                spots.Add(pos);

                                break;
                            }
                        case SPOT_FILTER_TYPE.RANDOM:
                            {
                                // count random points from a region that starts at areaFront,
                                // spans the field width and is far - near deep. The side it
                                // extends toward comes from IsPositiveAttackDirection.
                                spots = GridManager.instance.GetRandomPoints(
                                    findTargetResult.areaFront, GlobalManager.IsPositiveAttackDirection(gameObject), gridMgr.fieldWidth, refBack - refFront, count);
                                break;
                            }
                        default:
                            {
                                // An unhandled spot filter only logs. The result still returns
                                // error false, with no spots and with the area points already set.
                                Debug.LogError("target type is found spot, target filter config error, filterType:" + targetFilterType + " skill id:" + skillProp.GetString("id"));
                                break;
                            }
                    }

                    break;
                }

            // 出错了
            default:
                {
                    // An unknown target type fails the search, so the caller goes to Alert.
                    Debug.LogError("unknow target_type:" + targetType + " skillID:" + skillProp.GetString("id"));
                    findTargetResult.error = true;
                    return findTargetResult;
                }
        }

        findTargetResult.error = false;
        return findTargetResult;
    }

    /// <summary>
    /// Corrects a moved reference position. Nothing changes when the position or its X grid is
    /// unchanged, or when the new point is no farther from the attacker than the old one. If the
    /// two points lie on opposite sides of the attacker's column, the old point is restored.
    /// Otherwise maxFar = formationRow + skillRange, and a farther point restores the old one. A
    /// point between formationRow and maxFar shortens skillRange to maxFar - curr_dis. Example:
    /// formationRow 1, skillRange 4 and a distance that grows from 2 to 3 give skillRange 2, while
    /// a distance of 6 restores the old point.
    /// </summary>
    static public void WrapRefPos(Vector3 attackerPos, int formationRow, Vector3 oldRefPos, ref Vector3 newRefPos, ref int skillRange)
    {
        // 没有移动参考点，不用修正
        if (oldRefPos == newRefPos)
        {
            return;
        }

        int gpZGrid, gpXGrid;
        GridManager.instance.GetGridXZ(oldRefPos, out gpZGrid, out gpXGrid);

        int rpZGrid, rpXGrid;
        GridManager.instance.GetGridXZ(newRefPos, out rpZGrid, out rpXGrid);

        // 没有修改层级，那么不用修正
        if (rpXGrid == gpXGrid)
        {
            return;
        }

        int myselfZGrid, myselfXGrid;
        GridManager.instance.GetGridXZ(attackerPos, out myselfZGrid, out myselfXGrid);

        int oringin_dis = gpXGrid - myselfXGrid;
        int curr_dis = rpXGrid - myselfXGrid;

        // 修正后的店离自身太近了，只有回退格子
        if (oringin_dis * curr_dis < 0)
        {
            newRefPos = oldRefPos;
            return;
        }

        oringin_dis = Mathf.Abs(oringin_dis);
        curr_dis = Mathf.Abs(curr_dis);
        if (oringin_dis >= curr_dis)
        {
            return;
        }

        int maxFarGrid = formationRow + skillRange;

        if (curr_dis > maxFarGrid)
        {
            newRefPos = oldRefPos;
        }
        else if (formationRow < curr_dis && curr_dis <= maxFarGrid)
        {
            skillRange = maxFarGrid - curr_dis;
        }
        else
        {
            return;
        }
    }

    /// <summary>
    /// True when either small_target_range or landmine_range has exactly two entries.
    /// </summary>
    static public bool IsSkillFindSpot(JsonTree skillProp)
    {
        List<int> small_target_range = skillProp.GetIntList("small_target_range");
        List<int> landmine_range = skillProp.GetIntList("landmine_range");
        return (small_target_range.Count == 2 || landmine_range.Count == 2);
    }

    /// <summary>
    /// Queries GlobalManager in line mode around the given spot. It uses small_target_range as the
    /// [near, far] pair, the configured camp and small_target_range_count as the limit, and keeps
    /// only living objects. The corpse camp is asserted against.
    /// </summary>
    static public List<GameObject> FindTargetInSmallRange(JsonTree skillProp, string attackCamp, Vector3 spot)
    {
        List<int> small_target_range = skillProp.GetIntList("small_target_range");
        int small_target_range_count = skillProp.GetInt("small_target_range_count");
        bool small_target_range_is_fixed = skillProp.GetBool("mall_target_range_count");
        TARGET_CAMP small_target_range_camp = skillProp.GetEnum<TARGET_CAMP>("small_target_range_camp");
        string attack_type = skillProp.GetString("attack_type");

        // A missing range defaults to [1, 1], so indexes 0 and 1 below always exist when the list
        // is empty.
        if (small_target_range.Count == 0){small_target_range = new List<int> { 1, 1 }; }

        GlobalManager.Assert(small_target_range_camp != TARGET_CAMP.CORPSE);

        List<GameObject> targets = GlobalManager.instance.FindXObjectsByLineMode(
            attackCamp,
            small_target_range_camp,
            spot,
            small_target_range[0],
            small_target_range[1],
            delegate(GameObject arg)
            {
                // 去掉死亡对象
                if (arg.IsDead())
                {
                    return false;
                }

                return true;
            },
            small_target_range_count
        );

        return targets;
    }
}
