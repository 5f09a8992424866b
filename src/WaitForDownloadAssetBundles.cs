/*
 * Downloads a list of asset bundles as one task and gathers counts, size and speed for a loading
 * screen. StartLoad asks ResourceManager for a downloader for each name and stops with ERROR on
 * the first name it cannot resolve. It keeps only the downloaders not yet finished and sums their
 * size fields. It then polls them every frame, counting the finished ones and summing the sizes of
 * LOADED ones, until all are finished, and then sets LOADED. progress, loading_desc and downSpeed
 * read the counters from the latest poll.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WaitForDownloadAssetBundles : IWaitForLoad
{
    int m_totalSize;   
    int m_bytesDownloaded;
    float m_startTime;
    int m_finished;
    //前置自动分析出来的依赖
    List<string> m_bundleNames;
    List<WaitForDownloadAssetBundle> m_deps = new List<WaitForDownloadAssetBundle>();

    public WaitForDownloadAssetBundles(List<string> names)
    {
        m_error = "ok";
        m_bundleNames = names;
        m_state = STATE.UNLOADED;
    }

    //各种端的WWW下载统一使用www.progress
    //但是除了win端，其他平台的下载，返回progress == 0
    //所以自己计算bundle size和下载速度
    public override IEnumerator StartLoad()
    {
        m_error = "ok";
        m_state = STATE.LOADING;
        m_startTime = Time.realtimeSinceStartup;

        // The total covers only bundles still to fetch, so bundles that are already finished do
        // not inflate the size shown.
        m_totalSize = 0;	//计算总size

        //创建下载组件
        foreach(string n in m_bundleNames)
        {
            WaitForDownloadAssetBundle w = ResourceManager.DownloadAssetBundle(n);
            // A null downloader means the name is unknown; m_error names it, and no later name is
            // examined.
            if(w == null)
            {
                m_error = n + " not found";
                m_state = STATE.ERROR;
                break;
            }

            if(!w.isLoadOver)
            {
                m_deps.Add(w);
                m_totalSize += w.fileSize;
            }
        }

        // The coroutine ends without polling, so callers see ERROR rather than LOADED.
        if(m_state == STATE.ERROR)
        {
            yield break;
        }

        while(true)
        {
            // Both counters are rebuilt from zero on each pass rather than added to, so each
            // bundle is counted once per pass.
            m_finished = 0;
            m_bytesDownloaded = 0;

            foreach(WaitForDownloadAssetBundle w in m_deps)
            {
                if(w.isLoadOver)
                {
                    m_finished++;
                }

                // Bytes count only the whole file size of bundles in LOADED; partial downloads add
                // nothing.
                if(w.state == STATE.LOADED)
                {
                    m_bytesDownloaded += w.fileSize;
                }
            }

            // With nothing to download, m_deps is empty, 0 equals 0, and the loop exits on its
            // first pass.
            if(m_finished == m_deps.Count)
            {
                break;
            }

            yield return false;
        }

        m_state = STATE.LOADED;
    }

    int GetDepsFinishedCount()
    {
        int count = 0;
        foreach(WaitForDownloadAssetBundle w in m_deps)
        {
            if(w.isLoadOver)
            {
                count++;
            }
        }

        return count;
    }

    //进度计算，总进度 = 下载中已完成bundle数 / 总数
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
                        // When the total size is zero, progress stays 0 instead of dividing; for
                        // example, 3 of 4 finished gives 0.75.
                        if(m_totalSize != 0)
                        {
                            v = (float)m_finished / (float)m_deps.Count;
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

    public override string loading_desc
    {
        get
        {
            if(count != 0)
            {
                // Fills the localized template with the formatted total size and a
                // "finished/count" string such as "3/4".
                return string.Format(Localization.Get("s_update_desc"), XUtil.FormatM(totalSize), finished + "/" + count).ToString();
            }
            return string.Empty;
        }
    }

    public int totalSize
    {
        get
        {
            return m_totalSize;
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

    public int downSpeed
    {
        //字节/s
        get
        {
            float t = Time.realtimeSinceStartup - m_startTime;
            if(t > 0)
            {
                // Integer bytes are divided by float seconds; for example, 2,000,000 bytes after 4
                // s gives 500000.
                return (int)(m_bytesDownloaded / t);
            }
            return 0;
        }
    }

    public string error
    {
        get
        {
            return m_error;
        }
    }
}
