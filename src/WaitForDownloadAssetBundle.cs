using System.Collections;
using UnityEngine;

public class WaitForDownloadAssetBundle : IWaitForLoad
{
    protected string m_downRoot;
    protected JsonTree m_bi;
	protected string m_resourceUrl;
    protected int m_version;

    public WaitForDownloadAssetBundle(string root, JsonTree bi)
    {
        m_bi = bi;
        m_downRoot = root;
        // For example, root "dl" and file "ui.ab" give "dl/ui.ab".
        m_resourceUrl = m_downRoot + "/" + bi.GetString("file");
        m_version = bi.GetInt("version");

        if(__IsVersionCached())
        {
            m_state = STATE.LOADED;
        }else
        {
            m_state = STATE.UNLOADED;
        }
    }

    bool __IsVersionCached()
    {
        if(Caching.IsVersionCached(m_resourceUrl, m_version))
        {
            return true;
        }
        return false;
    }

    public override IEnumerator StartLoad()
    {
        m_state = STATE.LOADING;

		// The WWW is disposed when the using block ends, after the state is recorded; its asset
		// bundle is never read here.
		using (WWW www = WWW.LoadFromCacheOrDownload(resourceDownUrl, m_version))
        {
            yield return www;

            if(string.IsNullOrEmpty(www.error))
            {
                m_state = STATE.LOADED;
            }else
            {
                m_state = STATE.ERROR;
                m_error = www.error;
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

    //下载进度			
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
                // There is no partial value: progress stays 0 while loading and becomes 1
                // afterwards.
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
}
