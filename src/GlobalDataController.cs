/*
 * Forwards every slow-sync event of this actor to GlobalDataMgr.SlowSync, registering in OnStart.
 */
using UnityEngine;

/// <summary>
/// 用来监视全局数据变化的事件控制器
/// </summary>
public class GlobalDataController : XActorBehaviour
{
	protected override void OnStart ()
	{
		base.OnStart ();

		// 设置慢同步监听
		gameObject.GetSyncController ().SetSlowSyncListener (this, (XEvent e) => {
			GlobalDataMgr.instance.SlowSync ();
		});
	}
}
