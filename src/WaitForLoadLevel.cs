/*
 * Switches to a level while driving a loading screen, with progress split into fixed shares: 0.001
 * for the bundle step, 0.4 for the level, 0.3 for scene setup and 0.3 for preloading. StartLoad
 * shows SceneLoadingUI with itself as load_state, enters high-performance mode, unloads unused
 * resources and may cache the current level. It then records the new scene in GlobalManager and
 * loads the level from the cache or through Application.LoadLevelAsync. Next it sets up the scene
 * root, lets the optional progress callback set up the scene, preloads the resources that scene
 * objects and managers list, closes the loading UI and runs the optional finish callback.
 * m_progressBase grows after each step, and progress adds the running step's share times that
 * step's own progress.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class WaitForLoadLevel : IWaitForLoad
{
	ILoadLevelCallback m_onProgressCB;	//不依赖LuaFramework
    LoadCallback m_onOverCB;
    WaitForLoadAssetBundle m_bundleAsync;
	WaitForLoadAssets<UnityEngine.Object> m_preLoadAsync;
	bool m_initingScene;
	float m_progressBase;
    float m_perLoadBundle = 0.001f;
    float m_perLoadLevel = 0.4f;
    float m_perInitScene = 0.3f;
    float m_perPreLoad = 0.3f;
    string m_levelName;
	AsyncOperation m_asyncLoadLevel;
    JsonTree m_ps;

    //level_name 格式为 场景名/level路径
    public WaitForLoadLevel(string level_name, ILoadLevelCallback on_progress, LoadCallback on_over, JsonTree ps)
    {
        m_levelName = level_name;
        m_onProgressCB = on_progress;
        m_onOverCB = on_over;
        m_state = STATE.UNLOADED;
        m_ps = ps;
    }

    public override IEnumerator StartLoad()
    {
        //切换场景不会调用gc。虽然这次有一些删除了，但是heap还有，切场回不去
        //因为bundle保留了unity引用，所以需要先全部卸载

        m_progressBase = 0f;

		GlobalManager.Assert(m_state == STATE.UNLOADED);
		m_state = STATE.LOADING;

		// The loading UI receives this task as load_state and is shown before any of the heavy
		// work starts.
		yield return ResourceManager.instance.StartCoroutine(UIMgr.instance.ShowUIAsync("SceneLoadingUI",
													JsonTree.Create("load_state", this), false));

		//load a lot of asset bundle below, enter high performance mode
        BatteryMgr.instance.StartHighPerfMode();

        ResourceManager.UnloadUnusedResources();
        //top loading takes the responsibility of expliciting call
        ResourceManager.SetWatchLoadTime(float.MaxValue);

		//场景设置
		//如果缓存时间为0，那么不加进入缓存
        if(GlobalManager.defaultCacheClearInterval > 0f && GlobalManager.instance.currentScene.GetString("scene_name") != string.Empty && !m_ps.GetBool("no_cache"))
        {
            ResourceManager.AddLevelToCache(GlobalManager.instance.currentScene.GetString("scene_name"));
        }

		JsonTree currentScene = new JsonTree();
		currentScene = new JsonTree();
		currentScene.SetString("scene_name", m_levelName);
		// loaded stays false until the level and the scene root are set up.
		currentScene.SetBool("loaded", false);
		GlobalManager.instance.currentScene	= currentScene;

        //以前为了避免sceenroot不静态的问题给bundle打了个tag，现在不需要了
        m_bundleAsync = null;

		//LOAD LEVEL
		m_progressBase += m_perLoadBundle;
        // Both branches add the full level share, so the base is the same afterwards whichever
        // path runs.
        if(ResourceManager.LoadLevelFromCache(m_levelName))
        {
            Debug.Log("load from cache " + m_levelName);
            //不是常规加载场景流程，下次常规加载场景会再次通知
            AttackMgr.instance.OnLevelWasLoaded(-1);
            m_progressBase += m_perLoadLevel;
        }else
        {
		    m_asyncLoadLevel = Application.LoadLevelAsync(m_levelName);
		    yield return m_asyncLoadLevel;
		    // Clearing the operation moves the progress getter on to its later branches.
		    m_asyncLoadLevel = null;
		    m_progressBase += m_perLoadLevel;
        }
	
		//PRIVATE SCENE
		GlobalManager.sceneRoot = GlobalManager.CheckCreateGameObject("/SceneRoot");
		GlobalManager.sceneRoot.CheckAddComponent<EventController>();

		GlobalManager.instance.currentScene.SetBool("loaded", true);

		GridManager.instance.Reset();

        //有可能场景非常简单，不需要人工干预，也有可能复杂时，需要人工干预
        if(m_onProgressCB != null)
        {
		    //INTO SCENE
    		m_initingScene = true;
            // While this runs, m_initingScene makes progress read the callback's own progress.
            yield return ResourceManager.instance.StartCoroutine(m_onProgressCB.StartLoad("scene_load_ok", JsonTree.Empty));
    		m_initingScene = false;
        }
		m_progressBase += m_perInitScene;

		yield return ResourceManager.instance.StartCoroutine(__PreLoadResource());
		m_progressBase += m_perPreLoad;
		// The preload task is disposed as soon as its coroutine ends, which releases the bundle
		// references its assets held.
		m_preLoadAsync.Dispose();

        // The loading UI opened at the start must still be active when it is closed here.
        GlobalManager.Assert(UIMgr.instance.IsUIActive("SceneLoadingUI"));
		UIMgr.instance.CloseUI("SceneLoadingUI");

        if(m_onOverCB != null)
        {
            yield return ResourceManager.instance.StartCoroutine(m_onOverCB("scene_all_ready", JsonTree.Empty));
        }

		//报告加载完成
		m_progressBase = 1f;
		m_state = STATE.LOADED;

		m_preLoadAsync = null;
		m_asyncLoadLevel = null;
		m_bundleAsync = null;
    }

	IEnumerator __PreLoadResource()
	{
		Dictionary<string, bool> preloads = new Dictionary<string, bool>();
		//暂时不调用GetResourcesUsed/GetComponent，因为会触发skill_FX控制器的Awake()

		GameObject[] xos = GameObject.FindGameObjectsWithTag("XObject");
		foreach(GameObject xo in xos)
		{
			// Objects that are not started are skipped, and their controllers are not queried.
			if(!xo.IsStarted())
			{
				continue;
			}
			xo.GetCombatController().GetPreLoadSkillFxResource(preloads);
			xo.GetAnimationController().GetPreLoadResource(preloads);
		}

		AvatarController.GetPreLoadResource(preloads);
		HudMgr.GetPreLoadResource(preloads);
        ObjectBuilder.GetPreLoadResource(preloads);

		// Dictionary keys remove duplicates, so each resource is loaded once however many sources
		// list it.
		List<string> resList = preloads.Select(o=>o.Key).ToList();
		m_preLoadAsync = new WaitForLoadAssets<UnityEngine.Object>(resList);
		ResourceManager.ScheduleWaitForRequest(m_preLoadAsync);

		foreach(var v in m_preLoadAsync)
		{
			yield return v;
		}

        //预申请一些
        for(int i = 0; i < resList.Count; i++)
        {
            // After loading, the pool is asked to prepare one instance of each preloaded resource.
            ResourceObjectPool.instance.PreAllocate(resList[i], 1);
        }
	}

	//资源加载+场景初始化的进度
	public override float progress {
		get {
			float v = 0f;

			switch (m_state) {
			case STATE.UNLOADED:
				v = 0f;
				break;
			case STATE.LOADING:
				if (m_bundleAsync != null) {
					// For example, during the level load with a base of 0.001 and the operation at
					// 0.5, progress is 0.001 + 0.5 × 0.4 = 0.201.
					v = m_progressBase + m_perLoadBundle * m_bundleAsync.progress;
				} else if (m_asyncLoadLevel != null) {
					v = m_progressBase + m_asyncLoadLevel.progress * m_perLoadLevel;
				}else if(m_initingScene) {
					v = m_progressBase + m_onProgressCB.GetLoadProgress() * m_perInitScene;

				}else if(m_preLoadAsync != null) {
					v = m_progressBase + m_preLoadAsync.progress * m_perPreLoad;
				}
				else {
					// Between steps, only the shares already completed count.
					v = m_progressBase;
				}
				break;
			case STATE.LOADED:
				v = 1f;
				break;
			}

			return v;
		}
	}
}
