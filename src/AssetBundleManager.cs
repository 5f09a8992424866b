/*
 * Keeps one table of asset bundle load requests keyed by bundle name, so every request for the
 * same name returns the same WaitForLoadAssetBundle. LoadAssetBundleAsync first checks that the
 * name exists in ResourceManager's version data, then creates, schedules and stores a new request.
 * UnloadUnusedBundles later disposes and drops entries whose refCount is zero once they have been
 * idle past the interval read in OnStart. The static instance is set in Awake, so it stays null
 * until this component has woken.
 */
using UnityEngine;
using System.Collections.Generic;

public class AssetBundleManager: XSmartBehaviour
{
    static AssetBundleManager _inst;
    public static AssetBundleManager instance 
    {
        get { return _inst; }
    }
    private float m_clearInterval;   // 清理时间间隔
    private Dictionary<string, WaitForLoadAssetBundle> m_bundleMap = new Dictionary<string, WaitForLoadAssetBundle>();

    void Awake()
    {
        _inst = this;
    }

    override protected void OnStart()
    {
        m_clearInterval = GlobalManager.defaultCacheClearInterval;
    }

    /// <summary>
    /// Reused scratch list of keys to drop; keys are collected first because a Dictionary cannot be
    /// changed while it is being enumerated.
    /// </summary>
    List<string> m_tempList = new List<string>();
    // 自动清理无用的bundle
    public void UnloadUnusedBundles()
    {
        var now = Time.time;
        foreach (var v in m_bundleMap)
        {
            var wal = v.Value;
            if (wal.refCount == 0)
            {
                // 已经很久没有访问了。
                if (m_clearInterval > 0)
                {
                    var inv = now - wal.lastAccessTime;
                    // The idle limit is scaled by timeScale: with an interval of 30 and timeScale
                    // 2 the limit is 15 seconds, so a bundle last touched 10 seconds ago is kept.
                    // An interval of zero or less skips this check, so every zero-ref bundle is
                    // disposed at once.
                    if (inv < m_clearInterval / Time.timeScale)
                        continue;
                }

                wal.Dispose();
                m_tempList.Add(v.Key);
            }
        }

        foreach (var v in m_tempList)
        {
            m_bundleMap.Remove(v);
        }
        m_tempList.Clear();
    }

    // 得到名字为name的bundle.. 可能不存在 返回为null
    public WaitForLoadAssetBundle GetAssetBundle(string name)
    {
        WaitForLoadAssetBundle b;
        if (m_bundleMap.TryGetValue(name, out b))
        {
            return b;
        }
        return null;
    }

    public WaitForLoadAssetBundle LoadAssetBundleAsync(string bundle_name)
    {
        JsonTree abInfo = ResourceManager.bundleVersions.GetSubJsonTree(bundle_name);
        if (abInfo == null)
        {
            Debug.LogError("fail to find bundle " + bundle_name);
            return null;
        }
        // An existing entry is returned as it is, so only the first request for a name creates and
        // schedules a load.
        WaitForLoadAssetBundle bundle = GetAssetBundle(bundle_name);
        if (bundle != null)
            return bundle;
        
        if (string.IsNullOrEmpty(abInfo.GetString("name")))
            abInfo.SetString("name", bundle_name);

        // The name field is filled in before the request is built, so the request always has a
        // name even when the version data has none.
        bundle = new WaitForLoadAssetBundle(ResourceManager.bundleDownRootUrl, abInfo);
        ResourceManager.ScheduleWaitForRequest(bundle);
        m_bundleMap[bundle_name] = bundle;
        return bundle;
    }
}
