/*
 * Scene-loading singleton: Awake stores the instance in a static field that is read through
 * instance. LoadScene starts an async level load through ResourceManager and keeps the returned
 * handle. GetLoadProgress reads that handle's progress and reports 1 when no load has been
 * started.
 */
using UnityEngine;

public class LoadingMgr : XSmartBehaviour
{
    WaitForLoadLevel m_asyncLoad = null;

    void Awake()
    {
        s_instance = this;
    }

    //---------------------------------------------------
    static protected LoadingMgr s_instance;
    static public LoadingMgr instance
    {
        get
        {
            return s_instance;
        }
    }

    //---------------------------------------------------
    protected override void OnStart()
    {
        base.OnStart();
    }

    //---------------------------------------------------
    public void LoadScene(string scene_name, ILoadLevelCallback onCreateHeros, LoadCallback on_over, JsonTree ps)
    {
        // Replaces any earlier handle, so progress always refers to the most recent load.
        m_asyncLoad = ResourceManager.LoadLevelAsync(scene_name, onCreateHeros, on_over, ps);
    }

    //---------------------------------------------------
    public void LoadScene(string scene_name, ILoadLevelCallback onCreateHeros, LoadCallback on_over)
    {
        // Same as the four-argument form, with JsonTree.Empty as the parameters.
        m_asyncLoad = ResourceManager.LoadLevelAsync(scene_name, onCreateHeros, on_over, JsonTree.Empty);
    }

    //---------------------------------------------------
    public float GetLoadProgress()
    {
        if (m_asyncLoad != null)
        {
            return m_asyncLoad.progress;
        }
        return 1f;
    }

    //---------------------------------------------------
}
