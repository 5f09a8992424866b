/*
 * Runs the opening guide sequence for a new player. Start loads the zhucheng scene. When the load
 * finishes, OnSceneOver plays the main music, reads the envoy's start and end markers from the
 * scene, puts the camera in its Newbie state and shows the mainland selection UI. It then runs its
 * steps as coroutines in order: wait until the selection callback sets m_selectNationFinish, spawn
 * the envoy prefab at the start marker, fly it along a three-point path to the end marker, and
 * show the actor creation UI. End destroys the spawned envoy.
 */
using System;
using System.Collections;
using UnityEngine;

public class NewbieGuideState : GameState
{
	private Vector3 m_envoyStartPos ;
	private Vector3 m_envoyEndPos ;
	private GameObject m_envoyEndPosObject;
	private GameObject m_envoy = null;
	private bool m_selectNationFinish = false;
	public NewbieGuideState (string name, XSmartBehaviour owner)
		: base(name, owner)
	{
		
	}
	public override void End ()
	{
		base.End ();
		UnityEngine.Object.DestroyObject (m_envoy);
	}
	public override void Start (JsonTree cfg)
	{
		// Cleared before the load, so a restarted guide waits for a new selection.
		m_selectNationFinish = false ;
		base.Start (cfg);
		LoadingMgr.instance.LoadScene ("zhucheng", null, new LoadCallback (OnSceneOver));
	}

	IEnumerator OnSceneOver (string name, JsonTree ps)
	{
		string bgm = ConfigManager.misc.GetString("bgm_main");
		GlobalManager.instance.PlayBackGroundMusic(bgm); 
		GameObject startPos = GameObject.Find ("zhucheng_logic/guide_envoy_start_pos") ;
		m_envoyStartPos = startPos.GetPosition () ;
		m_envoyEndPosObject = GameObject.Find ("zhucheng_logic/guide_envoy_end_pos") ;
		m_envoyEndPos = m_envoyEndPosObject.GetPosition () ;

		CameraController cameraCtl = Camera.main.gameObject.CheckAddComponent<CameraController> () ;
	
		cameraCtl.GotoState ("Newbie", new JsonTree ()) ;
		
		UISelectMainland.Show (() => {
			m_selectNationFinish = true ;
		}) ;
		// Polls every 0.1 s until the UISelectMainland callback fires.
		yield return  m_owner.StartCoroutine (WaitForSelectNation()) ;
		//ÂûÇÁõ¥‰∏ãÈôç

		yield return  m_owner.StartCoroutine<GameObject> (GuideEnvoyAppear (m_envoyStartPos, startPos.GetOrientation ())).coroutine ;
		//Âç±ÊÄ•Âá∫Áé∞‰ΩøËÄÖÁöÑÈ£ôË°åË°®Êºî
		//‰ΩøËÄÖÂÆåÊàêËá™Â∑±ÁöÑÈ£ôË°å
		yield return  m_owner.StartCoroutine (EnvoyFlying ()) ;
		yield return m_owner.StartCoroutine (EnvoySay ()) ;

	
	}

	IEnumerator WaitForSelectNation ()
	{
		while(!m_selectNationFinish)
		{
			yield return new WaitForSeconds(0.1f) ;
		}
	}

    IEnumerator GuideEnvoyAppear(Vector3 pos, Quaternion orient)
    {
        string resPath = ConfigManager.misc.GetString("guide_envoy_res_path");
        var w = m_owner.StartCoroutine<GameObject>(ObjectBuilder.instance.CreatePrefabAsync(GlobalManager.sceneRoot, resPath, pos, orient));
        // Waits for the async prefab build, then keeps the instance so that EnvoyFlying and End
        // can use it.
        yield return w.coroutine;
        m_envoy = w.Value;
        yield return w.Value;
	}
	IEnumerator EnvoyFlying ()
	{
		Vector3 cur_pos = m_envoy.GetPosition () ;

		// The midpoint is pushed 3 units on x so that the path bows; from (0,0,0) to (10,0,0) the
		// middle point is (8,0,0).
		Vector3 mid_pos = (cur_pos + m_envoyEndPos) / 2f;
		mid_pos.x += 3 ;
		Vector3[] path = new Vector3[3]{cur_pos,mid_pos,m_envoyEndPos} ;
		
		iTween.MoveTo(m_envoy, iTween.Hash("position", m_envoyEndPos,
		                                   "path", path,
		                                   "speed", 10f,
		                                   "orienttopath", true,
		                                   "easetype", iTween.EaseType.linear));
				bool bTweenEnd = false;
		while(true)
		{
			// A squared distance under 0.05 means the envoy is within about 0.22 units of the end
			// marker. This is checked every 0.5 s, so the final turn can come up to half a second
			// after arrival.
			float dis = Vector3.SqrMagnitude (m_envoy.GetPosition () - m_envoyEndPos) ;
			if(dis <0.05f)
			{
				bTweenEnd = true ;
				
			}
			yield return new WaitForSeconds(0.5f);
			if(bTweenEnd)
			{
				// Applies the end marker's facing after the tween, which had turned the envoy
				// along the path.
				m_envoy.SetOrientation(m_envoyEndPosObject.GetOrientation()) ;
				yield return 0 ;
				break ;
			}
			
		}
	}
	IEnumerator EnvoySay ()
	{
		UIMgr.instance.ShowUI("ActorCreateUI") ;
		yield return 0;
	}
}
