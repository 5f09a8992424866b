/*
 * Runs a test battle. It loads a fixed scene without a loader and calls LateStart once the scene
 * is loaded; End turns the global show_grid property off before the base end.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// 战斗测试用状态
/// </summary>
public class CombatTestBattleState : BattleState
{
    public CombatTestBattleState(string name, XSmartBehaviour owner) : base(name, owner)
	{
	}

    override public void Start(JsonTree ps)
    {
        base.Start(ps);
        LoadingMgr.instance.LoadScene("youansenlin", null, OnSceneLoadOver);
    }

    private IEnumerator OnSceneLoadOver(string name, JsonTree ps)
    {
        LateStart();
        yield break;
    }

    public override void End()
    {
        GlobalManager.instance.globalProperties.SetBool("show_grid", false, false);
        base.End();
    }
}
