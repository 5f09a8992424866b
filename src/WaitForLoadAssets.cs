/*
 * Loads a list of assets of one type by creating one WaitForLoadAsset per name and handing each to
 * ResourceManager.ScheduleWaitForRequest to run. StartLoad then polls the children every frame
 * until all are finished and sets LOADED. progress is the finished share of the list. Dispose is
 * allowed only outside LOADING and disposes each child, which gives back that child's bundle
 * reference.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WaitForLoadAssets<T> : IWaitForLoad, IDisposable where T : UnityEngine.Object {
    int m_finished;
    List<WaitForLoadAsset<T>> m_deps = new List<WaitForLoadAsset<T>>();
    List<string> m_assetNames;
    static WaitForLoadAssets<UnityEngine.Object> s_objectInstance;

    public WaitForLoadAssets(List<string> names)
    {
        m_assetNames = names;
        m_state = STATE.UNLOADED;
    }

    public void Dispose()
    {
        // Each child also asserts in its own Dispose that it is not LOADING.
        GlobalManager.Assert(m_state != STATE.LOADING);
        foreach(WaitForLoadAsset<T> a in m_deps)
        {
            a.Dispose();
        }
        m_deps.Clear();
    }

    public override IEnumerator StartLoad()
    {
        m_state = STATE.LOADING;

        for(int i = 0; i < m_assetNames.Count; ++i)
        {
            string n = m_assetNames[i];
            // Duplicate names create separate loaders, and each one holds its own bundle
            // reference.
            WaitForLoadAsset<T> w = new WaitForLoadAsset<T>(n);
            ResourceManager.ScheduleWaitForRequest(w);
            m_deps.Add(w);
        }

        while(true)
        {
            // An empty name list leaves m_deps empty, so the loop ends at once.
            m_finished = GetDepsFinishedCount();
            if(m_finished != m_deps.Count)
            {
                yield return null;
            }else
            {
                //除非下载失败，否则肯定到这步
                break;
            }
        }

        m_state = STATE.LOADED;
        // The task itself is yielded as the final value.
        yield return this;
    }

    int GetDepsFinishedCount()
    {
        int count = 0;
        foreach(WaitForLoadAsset<T> w in m_deps)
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
                            // For example, 3 of 12 assets done gives 0.25.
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
