/*
 * Enters the city: Start loads the scene named there unless it is already the current scene. When
 * loading is over, OnSceneLoadOver moves the camera to City, waits for the last recorded UI to
 * reopen, starts the main music and switches to low-power mode. isStartOK stays false until that
 * coroutine finishes.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// 单个城市内的状态
/// </summary>
public class CityState : GameState {

    public CityState(string name, XSmartBehaviour owner)
        : base(name, owner)
    {
    }

	//开始时一切东西要准备好
	public override void Start(JsonTree cfg)
	{
		base.Start(cfg);
        // base.Start has just set this to true, so it is cleared here to keep the state unstarted
        // until OnSceneLoadOver completes.
        m_startOK = false;

        // If the scene is already loaded, the same completion coroutine runs directly on
        // ResourceManager with a placeholder name and empty params, and no load happens.
        if (GlobalManager.instance.currentScene.GetString("scene_name") != "zhucheng")
        {
            LoadingMgr.instance.LoadScene("zhucheng", null, OnSceneLoadOver);
        }
        else
        {
            ResourceManager.instance.StartCoroutine(OnSceneLoadOver("scene_all_ready", JsonTree.Empty));
        }
	}

    IEnumerator OnSceneLoadOver( string name, JsonTree ps )
    {
        // reset is read from state_ps and defaults to true.
        Camera.main.gameObject.CheckAddComponent<CameraController>().GotoState("City", JsonTree.Create(
            "reset", state_ps.GetBool("reset", true)
            ));

        yield return m_owner.StartCoroutine( UIOpenRecordMgr.instance.ShowLastUIAsync() );

        string bgm = ConfigManager.misc.GetString("bgm_main");
        GlobalManager.instance.PlayBackGroundMusic(bgm);

        BatteryMgr.instance.StartLowPerfMode(); // 打开城市切为低电量的模式
        
        m_startOK = true;
    }

	public override void End()
	{
        Camera.main.gameObject.CheckAddComponent<CameraController>().GotoState("Idle");
		GlobalManager.instance.StopBackGroundMusic();

		base.End();
	}

	public override void OnNetworkError(JsonTree cfg, EventDelegate.Callback handleOverCb)
	{
		base.OnNetworkError(cfg, handleOverCb);
	}

}
