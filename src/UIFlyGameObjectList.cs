/*
 * Flies copies of the given GameObjects to a target point with an eased move, a shrink and a short
 * fade, then closes itself. FlyToClone packs the settings into a JsonTree and shows a UI. OnShow
 * reads those keys back, clones each source under the "ui" child at its world position, and passes
 * the clones to FlyTo. FlyTo schedules one staggered tween chain per clone on a TimeSequence; when
 * the last clone's fade ends, the clones are destroyed, the view closes and the caller's callback
 * runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Ui fly game object.
/// </summary>
public class UIFlyGameObjectList : XUI
{
	UIFlyGameObjectList()
	{
		this.m_clickThrough = true;
	}

	/// <summary>
	/// UI GAMEOBJECT
	/// </summary>
	GameObject ui;

	/// <summary>
	/// 加载完就触发
	/// </summary>
	protected override void OnStart()
	{
		// The container holding the clones; Clear destroys its children.
		this.ui = this.gameObject.FindSubObject("ui");
		base.OnStart();
	}

	/// <summary>
	/// 界面显式时触发
	/// </summary>
	/// <param name="e">e.</param>
	protected override void OnShow(XEvent ev)
	{
		try
		{
			base.OnShow(ev);
			// Clones from any earlier show are removed before new ones are made.
			this.Clear();

			IEnumerable<GameObject> goList = ev.ps.GetObject("go_list") as IEnumerable<GameObject>;
			Vector3 targetPos = (Vector3)ev.ps.GetObject("target_pos");
			float targetScaleFactor = ev.ps.GetFloat("target_scale_factor");
			float flyTime = ev.ps.GetFloat("fly_time");
			float flyInterval = ev.ps.GetFloat("fly_interval");
			bool worldSpace = ev.ps.GetBool("world_space");
			bool clone = ev.ps.GetBool("clone");

			EventDelegate.Callback cb = ev.ps.GetObject("cb") as EventDelegate.Callback;

			List<GameObject> flyGos = new List<GameObject>();

			foreach (GameObject go in goList)
			{
				GameObject flyGo = NGUITools.AddChild(this.ui, go);
	            // Copying the world position makes each clone start exactly over its source.
	            flyGo.transform.position = go.transform.position;
	            flyGos.Add(flyGo);
			}
			//调整深度为置前
			UIMgr.AdjustDepthRecursive(this.ui, true, 0);

			UIFlyGameObjectList.FlyTo(this.gameObject, flyGos, targetPos, targetScaleFactor,flyTime, flyInterval, worldSpace, () => 
			{
				//停止动画关闭界面，恢复物体发射状态
				Clear();
				
				//隐藏界面
				this.CloseUI();

				if (cb != null) cb();
			});
		}
		catch(Exception e)
		{
			GlobalManager.LogException(e);
		}
	}
	/// <summary>
	/// 飞到指定目标点
	/// </summary>
	/// <param name="goList">Go list.</param>
	/// <param name="targetPos">Target position.</param>
	public static void FlyTo(GameObject seqAttachGo,
	                         IEnumerable<GameObject> goList,
	                         Vector3 targetPos,
	                         float targetScaleFactor,
	                         float flyTime,
	                         float flyInterval,
	                         bool worldSpace,
	                         EventDelegate.Callback cb)
	{
		var seq = seqAttachGo.CheckAddComponent<TimeSequence>();
		// Clearing first drops actions still queued from a previous flight on this object.
		seq.Clear();

		int i = 0;
		int count = goList.Count();
		foreach (GameObject go in goList)
		{
			GameObject theGo = go;
			// The per-iteration copies keep each closure bound to its own object and index.
			int idx = i;
			// Delays grow by flyInterval per object; e.g. interval 0.2 gives starts at 0, 0.2, 0.4
			// and so on.
			seq.AddDelayedAction(flyInterval * i, 
			                     null, 
			                     (object userdata, int __no) => 
			{
				UITweener moveAni = TweenPosition.Begin(theGo, flyTime, targetPos, worldSpace);
				// The move decelerates towards the target instead of moving at a constant speed.
				moveAni.method = UITweener.Method.EaseOut;
				// The end scale is the current local scale times the factor; e.g. 2 with 0.9 gives
				// 1.8.
				TweenScale.Begin(theGo, flyTime, theGo.transform.localScale * targetScaleFactor);
				moveAni.SetOnFinished(delegate ()
				{
					// Only the last index fires cb, after its 0.1 s fade; with an empty list
					// nothing is scheduled and cb is never called.
					TweenAlpha.Begin(theGo, 0.1f, 0f).SetOnFinished(() => { if (idx == (count - 1) && cb != null) cb(); });
				});
			});

			i++;
		}

		seq.Begin();
	}

	//清理
	private void Clear()
	{
		this.ui.DestroyAllChildren();
	}
	
	
	
	#region 静态方法
	public static void FlyToClone(IEnumerable<GameObject> goList,
	                              Vector3 targetPos,
	                              float flyTime, 
	                              float flyInterval, 
	                              float targetScaleFactor,
	                              EventDelegate.Callback cb)
	{
		JsonTree ps = new JsonTree();
		// The keys written here are the ones OnShow reads; world_space is fixed to true.
		ps.SetObject("go_list", goList);
		ps.SetObject("target_pos", targetPos);
		ps.SetFloat("target_scale_factor", 0.9f);
		ps.SetFloat("fly_time", flyTime);
		ps.SetFloat("fly_interval", flyInterval);
		ps.SetBool("world_space", true);
		ps.SetObject("cb", cb);
        UIMgr.instance.ShowUI("FlyGameObjectUI",ps);
	}
	#endregion
}
