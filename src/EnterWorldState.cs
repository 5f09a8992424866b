/*
 * World-screen state that keeps only the base behaviour, which fires the enter and leave events
 * and marks the state started at once.
 */
using UnityEngine;

/// <summary>
/// 世界界面状态
/// </summary>
public class EnterWorldState : GameState {

    public EnterWorldState(string name, XSmartBehaviour owner)
        : base(name, owner)
    {
    }

	//开始时一切东西要准备好
	public override void Start(JsonTree cfg)
	{
		base.Start(cfg);
		JsonTree userInfo = GlobalManager.instance.userInfo;
	}

	//退出界面状态清除现场
	public override void End()
	{
		base.End();
	}

}
