/*
 * Exploration state: Start always loads its scene. The completion coroutine then registers a
 * listener that shows ExploreUI once the camera reports ready, moves the camera to Explore and
 * starts the music. Going back from here enters the city rather than reopening the last UI.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// 探索状态
/// </summary>
public class ExploreState : GameState {

    public ExploreState(string name, XSmartBehaviour owner)
        : base(name, owner)
    {
    }

	//开始时一切东西要准备好
	public override void Start(JsonTree cfg)
	{
		base.Start(cfg);

        // This is cleared after base.Start, so isStartOK is false until the scene load completes.
        m_startOK = false;
        LoadingMgr.instance.LoadScene("tansuo", null, OnSceneLoadOver);
	}

    IEnumerator OnSceneLoadOver(string name, JsonTree ps)
    {
        // The UI opens only after the explore camera fires its ready event, not here.
        GlobalManager.instance.eventService.SetEventListener("exploreCameraOk", null, (e2) =>
        {
            UIMgr.instance.ShowUI("ExploreUI");
        });
        
        Camera.main.gameObject.CheckAddComponent<CameraController>().GotoState("Explore", new JsonTree());
         
        GlobalManager.instance.PlayBackGroundMusic("sound/bgm/bgm_main");

        m_startOK = true;
        // Nothing is awaited, so the coroutine ends in the same step it starts.
        yield break;
    }

	//退出界面状态清除现场
	public override void End()
	{
		GlobalManager.instance.StopBackGroundMusic();
		base.End();
	}

	public override void OnNetworkError(JsonTree cfg, EventDelegate.Callback handleOverCb)
	{
		base.OnNetworkError(cfg, handleOverCb);
	}

	public override void ReturnToLastUI()
	{
		CityMgr.instance.EnterCity();
	}

}
