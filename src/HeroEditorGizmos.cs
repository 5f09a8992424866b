/*
 * Draws scene-view gizmos for a selected hero's skill targeting from static fields set elsewhere.
 * OnDrawGizmos calls DrawSkillSelect on every gizmo pass, and nothing is drawn unless both a hero
 * and a skill tree are selected. For spot-finding skills it draws a cube at each spot with a red
 * grid-area box around it. It then draws green spheres on targets, blue markers for a non-zero
 * find-target area, and, for RANGE_SPOTS skills, a green area box around the hero. spots and
 * targets are dereferenced without null checks, so both lists must exist whenever a skill is
 * selected.
 */
using System.Collections.Generic;
using UnityEngine;

public class HeroEditorGizmos : MonoBehaviour {
    public static SkillFindTargetsResult findTargetResult;
    public static List<GameObject> targets;
    public static List<Vector3> spots;
    public static GameObject selectHero;
    public static JsonTree selectSkillProp;

    /// <summary>
    /// Size of the front and far area markers: 0.1 wide, 1 high and 6 deep.
    /// </summary>
    private Vector3 m_size = new Vector3(0.1f, 1, 6);

    void DrawSkillSelect()
    {
        GridManager gm = GridManager.instance;
        GameObject hero = selectHero;
        JsonTree jt_skill = selectSkillProp;
        if (jt_skill == null || hero == null)
        {
            return;
        }

        TARGET_TYPE target_type = jt_skill.GetEnum<TARGET_TYPE>("target_type");
        bool find_spot = XSkillExecuteState.IsSkillFindSpot(jt_skill);
        if (find_spot)
        {
            // The range comes from "small_target_range", falling back to "landmine_range". Entries
            // [0] and [1] are read below, so a non-empty list needs at least two values.
            List<int> att_range_list = jt_skill.GetIntList("small_target_range");
            if (att_range_list.Count == 0)
            {
                att_range_list = jt_skill.GetIntList("landmine_range");
            }

            // Spots are filled from the active targets only when the list is empty, so once filled
            // they persist across draws until cleared elsewhere.
            if (spots.Count == 0)
            {
                foreach (GameObject go in targets)
                {
                    if (!GameObjectEx.IsNullOrNotActivate(go))
                    {
                        spots.Add(go.GetPosition());
                    }
                }
            }

            for (int i = 0; i < spots.Count; i++)
            {
                Vector3 pos = spots[i];
                Gizmos.DrawCube(pos, Vector3.one * 0.2f);
                if (att_range_list.Count == 0)
                {
                    continue;
                }

                Gizmos.color = XColorTable.NameToColor("red");
                // Box size: width = range[0] * 1.6 and length = range[1] * 1.2, so [2, 3] gives
                // 3.2 by 3.6. The box is centred midway between the corner cells that
                // GetGridAreaRange returns for the hero's camp around the spot.
                float grid_wid = att_range_list[0] * 1.6f;
                float grid_lenth = att_range_list[1] * 1.2f;
                int upper_lx, lower_lx, upper_lz, lower_lz;
                gm.GetGridAreaRange(hero.GetCombatController().camp, pos, att_range_list[0], att_range_list[1],
                    out upper_lx, out lower_lx, out upper_lz, out lower_lz);
                Vector3 grid_up = gm.GetGridCenterXZ(gm.ComposeGridID(upper_lx, upper_lz));
                Vector3 grid_low = gm.GetGridCenterXZ(gm.ComposeGridID(lower_lx, lower_lz));
                Vector3 draw_target_grid = (grid_up + grid_low) / 2;
                // Height grows by 0.5 per spot index; for example, the spot at i = 2 gets a box
                // 1.0 taller than the first.
                Gizmos.DrawWireCube(draw_target_grid, new Vector3(grid_lenth, grid_wid + i * 0.5f, grid_wid));
            }
        }

        if (targets.Count > 0)
        {
            foreach (GameObject target in targets)
            {
                Gizmos.color = XColorTable.NameToColor("green");
                Gizmos.DrawWireSphere(target.GetPosition(), 1);
            }
        }

        SkillFindTargetsResult result = findTargetResult;
        // A zero area centre is treated as having no area to draw.
        if (result.areaCenter != Vector3.zero)
        {
            Gizmos.color = XColorTable.NameToColor("blue");
            Gizmos.DrawCube(result.areaFront, m_size);
            Gizmos.DrawCube(result.areaFar, m_size);
            Gizmos.DrawCube(result.areaCenter, Vector3.one * 0.1f);
        }

        // Uses the same size and centring maths as the spot boxes but around the hero's own
        // position. There is no empty-list guard here, so the range list must have two entries.
        if (target_type == TARGET_TYPE.RANGE_SPOTS)
        {
            List<int> att_range_list = jt_skill.GetIntList("small_target_range");
            if (att_range_list.Count == 0)
            {
                att_range_list = jt_skill.GetIntList("landmine_range");
            }

            Gizmos.color = XColorTable.NameToColor("green");
            float grid_wid = att_range_list[0] * 1.6f;
            float grid_lenth = att_range_list[1] * 1.2f;
            int upper_lx, lower_lx, upper_lz, lower_lz;
            gm.GetGridAreaRange(hero.GetCombatController().camp, hero.GetPosition(), att_range_list[0],
                att_range_list[1],
                out upper_lx, out lower_lx, out upper_lz, out lower_lz);
            Vector3 grid_up = gm.GetGridCenterXZ(gm.ComposeGridID(upper_lx, upper_lz));
            Vector3 grid_low = gm.GetGridCenterXZ(gm.ComposeGridID(lower_lx, lower_lz));
            Vector3 draw_target_grid = (grid_up + grid_low) / 2;
            Gizmos.DrawWireCube(draw_target_grid, new Vector3(grid_lenth, grid_wid, grid_wid));
        }
    }

    void OnDrawGizmos()
    {
        DrawSkillSelect();
    }
}
