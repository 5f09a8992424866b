/*
 * Starts a cave battle. After the dungeon start, it sets the type to cave so monster levels come
 * from cave_levels, takes the team for this cave_id from the cave controller, and enters the
 * combat scene.
 */
using UnityEngine;

/// <summary>
/// 洞穴战状态
/// 洞穴战：执行洞穴战
/// 洞穴胜利、脱离：增加一层洞穴层数，这时需要等待服务器处理好后，才能重新加载出来需要处理的怪
/// </summary>
public class CaveBattleState : DungeonBattleState
{
    public CaveBattleState(string name, XSmartBehaviour owner) : base(name, owner)
	{
	}

    override public void Start(JsonTree ps)
    {
        base.Start(ps);
        type = "cave";
        m_isShowBossAppearPrompt = true;

        string sceneName = ps.GetString("scene_name");
        string monsterSpawnGroupName = ps.GetString("spawn_group_name");

        JsonTree levelInfo = ps.GetSubJsonTree("level_info");
        m_team = m_aPlayer.GetCaveController().GetTeam(levelInfo.GetString("cave_id"));

        EnterCombatScene(sceneName, monsterSpawnGroupName, levelInfo);
    }
}
