/*
 * Loads one asset of type T by resource path, either from its asset bundle or through
 * ResourceManager.Load when the path maps to no bundle. For a bundle, it gets the shared bundle
 * loader, takes a reference on it, and waits for that loader. It then requests the asset
 * asynchronously, and Dispose gives the reference back. The state becomes LOADED even when the
 * bundle ended in ERROR; GetObject then returns null.
 */
using System;
using System.Collections;
using UnityEngine;

public class WaitForLoadAsset<T> : IWaitForLoad, IDisposable where T : UnityEngine.Object {
	protected WaitForLoadAssetBundle m_bundleAsync;
	AssetBundleRequest m_asyncBundleLoad;
	ResourceRequest m_asyncResourceLoad;
	T m_obj;
	string m_resPath;
	string m_bundleName;
	static WaitForLoadAsset<GameObject> s_gameObjectInstance;
	
	public WaitForLoadAsset(string res_path) {
		m_state = STATE.UNLOADED;
		m_resPath	= res_path;
	}
	
	public void Dispose() {
		// Dispose must not run while StartLoad is still working with the bundle loader.
		GlobalManager.Assert(m_state != STATE.LOADING);

		if(m_bundleAsync != null)
		{
			m_bundleAsync.DecRef();
		}
		m_obj = null;
		m_bundleAsync = null;
		m_asyncBundleLoad = null;
		m_asyncResourceLoad = null;
	}
	
	public override IEnumerator StartLoad() {
		m_state = STATE.LOADING;

		m_bundleName = ResourceManager.GetBundleNameByResPath(m_resPath);
		if(!string.IsNullOrEmpty(m_bundleName))
		{
			m_bundleAsync = AssetBundleManager.instance.LoadAssetBundleAsync(m_bundleName);
			GlobalManager.Assert(m_bundleAsync != null);
			// This reference is held until Dispose, which calls DecRef once to match it.
			m_bundleAsync.IncRef();
			//创建bundle
			foreach(object o in m_bundleAsync)
			{
				yield return null;
			}
			
			// A bundle whose download failed holds no AssetBundle, so the asset is left null.
			if(m_bundleAsync.state != STATE.ERROR)
			{
				m_asyncBundleLoad = m_bundleAsync.LoadAssetAsync<T>(m_resPath);
				yield return m_asyncBundleLoad;

				// The as cast gives null if the asset is missing or of another type.
				m_obj = m_asyncBundleLoad.asset as T;
			}
		}else
		{
			m_obj = ResourceManager.Load<T>(m_resPath);
		}

		m_state = STATE.LOADED;

		yield return 0;
	}

	public T GetObject()
	{
		return m_obj;
	}

	//资源异步加载进度
	public override float progress {
		get {
			float v = 0f;
			
			switch (m_state) {
    		case STATE.UNLOADED:
    			v = 0f;
    			break;
			case STATE.LOADING:
				if (m_bundleName != null)
				{
					if(m_bundleAsync != null)
					{
						// Bundle work fills the first half; for example, a finished bundle (0.5)
						// plus an asset request at 0.4 gives 0.9.
						v = m_bundleAsync.progress * 0.5f;
					}
					if(m_asyncBundleLoad != null)
					{
						v += m_asyncBundleLoad.progress;
					}
				}else if(m_asyncResourceLoad != null)
				{
					v = m_asyncResourceLoad.progress;
				}
				break;
			default:
				v = 1f;
				break;
			}
			
			return v;
		}
	}
}
