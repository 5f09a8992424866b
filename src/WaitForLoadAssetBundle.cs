using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

//等待资源加载完成。对外暴露的是下载进度或资源进度
public class WaitForLoadAssetBundle : IWaitForLoad
{
    protected AssetBundle m_bundle;
    protected string m_downRoot;
    protected JsonTree m_bi;
	protected string m_resourceUrl;
    protected string m_bundleName;
    private int m_refCount;
    float m_lastAccessTime;
    protected int m_version;
    //前置自动分析出来的依赖
    List<WaitForLoadAssetBundle> m_deps = new List<WaitForLoadAssetBundle>();

    public WaitForLoadAssetBundle(string root, JsonTree bi)
    {
        m_bi = bi;
        m_downRoot = root;
        m_resourceUrl = m_downRoot + "/" + bi.GetString("file");
        m_version = bi.GetInt("version");
        m_bundleName = bi.GetString("name");

		m_state = STATE.UNLOADED;
    }

    public void IncRef()
    {
        m_refCount++;
        // Only taking a reference updates the access time; DecRef leaves it unchanged.
        m_lastAccessTime = Time.time;
    }

    public void DecRef()
    {
        m_refCount--;
        // Each DecRef must match an earlier IncRef.
        GlobalManager.Assert(m_refCount >= 0);
    }

    public int refCount
    {
        get
        {
            return m_refCount;
        }
    }

    public float lastAccessTime
    {
        get
        {
            return m_lastAccessTime;
        }
    }

    public override IEnumerator StartLoad()
    {
        // Starting twice is rejected by the assert, since each start takes a reference on every
        // dependency.
        GlobalManager.Assert(m_state == STATE.UNLOADED);
        m_state = STATE.LOADING;

        //第一步获取依赖
        List<string> dep_list = m_bi.GetStringList("deps_bundle");
        // All dependencies are requested and referenced before any waiting; the loop below then
        // yields a frame until every one reports isLoadOver.
        foreach(string d in dep_list)
        {
            WaitForLoadAssetBundle w = AssetBundleManager.instance.LoadAssetBundleAsync(d);
            GlobalManager.Assert(w != null);
            w.IncRef();
            m_deps.Add(w);
        }

        while(true)
        {
            bool all_over = true;
            foreach(WaitForLoadAssetBundle w in m_deps)
            {
                if(!w.isLoadOver)
                {
                    all_over = false;
                    break;
                }
            }

            if(all_over)
            {
                break;
            }

            yield return false;
        }

        //第二步加载自己
		using (WWW www = WWW.LoadFromCacheOrDownload(resourceDownUrl, m_version))
        {
            yield return www;

            if(string.IsNullOrEmpty(www.error))
            {
                // The bundle is only kept on success; on error m_bundle stays null and the
                // loaders skip it.
                m_bundle = www.assetBundle;
                m_state = STATE.LOADED;
            }else
            {
                m_state = STATE.ERROR;
                m_error = www.error;
                Debug.LogError(m_error);
            }
        }
    }

    string resourceDownUrl
    {
        get
        {
            return m_resourceUrl;
        }
    }

    //加载进度			
    public override float progress
    {
        get
        {
            float v = 0f;

            switch(m_state)
            {
                case STATE.UNLOADED:
                    {
                        v = 0f;
                    }break;
                case STATE.LOADING:
                    {
                    }break;
                default:
                    {
                        v = 1f;
                    }break;
            }

            return v;
        }
    }

    public int fileSize
    {
        get
        {
            return m_bi.GetInt("size");
        }
    }

    public virtual void Dispose()
    {
        GlobalManager.Assert(m_state != STATE.LOADING);

        // Both the dependency release and the unload happen only when this loader holds a bundle.
        if (m_bundle != null) {

            foreach(WaitForLoadAssetBundle a in m_deps)
            {
                a.DecRef();
            }
            m_deps.Clear();

			Debug.Log("unload bundle " + m_bundleName);
			// Unload(true) also destroys every object already loaded from the bundle, so anything
			// still using those objects loses them.
			m_bundle.Unload(true);
			m_bundle = null;
		}
    }

    public AssetBundleRequest LoadAssetAsync<T>(string name) where T : UnityEngine.Object
    {
        //因为文件名带后缀，但assets里并没有.bytes扩展名，所以需要处理一下
        name = Path.GetFileNameWithoutExtension(name);
        // Both load methods need a loaded bundle, and m_bundle is null before LOADED and after
        // Dispose; for example, "ui/panel.bytes" becomes "panel".
        return m_bundle.LoadAsync(name, typeof(T));
    }

    public T LoadAsset<T>(string name) where T : UnityEngine.Object
    {
        //因为文件名带后缀，但assets里并没有.bytes扩展名，所以需要处理一下
        name = Path.GetFileNameWithoutExtension(name);
        return m_bundle.Load(name, typeof(T)) as T;
    }
}
