/*
 * Loads a list of asset bundles as one task through AssetBundleManager and keeps a reference on
 * each until Dispose. Bundles that are already finished when StartLoad asks for them are neither
 * referenced nor tracked. The coroutine yields every frame until each tracked bundle is finished,
 * then sets LOADED. progress is the number finished over the number tracked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WaitForLoadAssetBundles : IWaitForLoad, IDisposable
{
    int m_finished;
    //前置自动分析出来的依赖
    List<WaitForLoadAssetBundle> m_deps = new List<WaitForLoadAssetBundle>();
    List<string> m_bundleNames;

    public WaitForLoadAssetBundles(List<string> names)
    {
        m_bundleNames = names;
        m_state = STATE.UNLOADED;
    }

    public void Dispose()
    {
        foreach(WaitForLoadAssetBundle a in m_deps)
        {
            a.DecRef();
        }
        m_deps.Clear();
    }

    public override IEnumerator StartLoad()
    {
        m_state = STATE.LOADING;

        foreach(string n in m_bundleNames)
        {
            // Each name must resolve to a loader, since w is used without a null check.
            WaitForLoadAssetBundle w = AssetBundleManager.instance.LoadAssetBundleAsync(n);
            //如果已经加载完成就不需要加入依赖了
            if(!w.isLoadOver)
            {
                // Only tracked bundles get a reference, and Dispose releases exactly those, so
                // references taken and released stay paired.
                w.IncRef();
                m_deps.Add(w);
            }
        }

        while(true)
        {
            // With no bundles tracked, 0 equals 0 and the loop ends at once.
            m_finished = GetDepsFinishedCount();
            if(m_finished != m_deps.Count)
            {
                yield return false;
            }else
            {
                //除非下载失败，否则肯定到这步
                break;
            }
        }

        m_state = STATE.LOADED;
        yield return true;
    }

    int GetDepsFinishedCount()
    {
        int count = 0;
        foreach(WaitForLoadAssetBundle w in m_deps)
        {
            if(w.isLoadOver)
            {
                count++;
            }
        }

        return count;
    }

    //进度计算，总进度 = 全部加载完成已完成bundle数 / 总数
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
                        if(count != 0)
                        {
                            // For example, 2 of 5 tracked bundles finished gives 0.4; with none
                            // tracked, the value stays 0.
                            v = (float)m_finished / (float)count;
                        }
                    }break;
                default:
                    {
                        v = 1f;
                    }break;
            }

            return v;
        }
    }

    public int finished
    {
        get
        {
            return m_finished;
        }
    }

    public int count
    {
        get
        {
            return m_deps.Count;
        }
    }

    public override string loading_desc
    {
        get
        {
            return Localization.Get("s_loading_bundles");
        }
    }
}
