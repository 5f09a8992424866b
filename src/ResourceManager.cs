/*
 * Loads assets, levels, files and asset bundles for a Unity game, and drives the startup update
 * sequence. Requests that implement IWaitForLoad are queued through ScheduleWaitForRequest, which
 * starts each one's coroutine at once and keeps it in a waiting list. SmartUpdate restarts entries
 * that fall back to WAITING and drops entries that are finished or failed. Synchronous Load looks
 * first in a type-keyed asset cache, then in the bundle the manifest index maps the asset to, then
 * in Resources. Startup reads the local server config, may refresh it from a server, lets the user
 * pick a region, then downloads the manifest, notice and bundles while progress and loading_desc
 * report the current stage.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Linq;
/// <summary>
/// Static helpers start coroutines on _inst, which Awake assigns, so a ResourceManager component
/// must have woken before any coroutine-based helper here is called.
/// </summary>
public class ResourceManager : XSmartBehaviour {
#region constant
    /// <summary>
    /// Platform folder names; GetBundleType returns one of these and it becomes a path segment in
    /// every download URL built in Startup.
    /// </summary>
    public const string S_WEBGL = "WebGL";
    public const string S_WINDOWS64 = "StandaloneWindows64";
    public const string S_IOS = "iPhone";
    public const string S_ANDROID = "Android";
    public const string S_WP8 = "WP8Player";
    public const string S_WSA = "MetroPlayer";
#endregion

#region assetbundle 

    /// <summary>
    /// Filled by Startup from the config: the down_url value,
    /// "&lt;down&gt;/&lt;platform&gt;/bundles" and "&lt;down&gt;/&lt;platform&gt;/&lt;core
    /// version&gt;". They are null until then, so the download helpers below must not run earlier.
    /// </summary>
    static string m_downRootUrl;
    static string m_bundleDownRootUrl;
    static string m_playerRootUrl;
 
    /// <summary>
    /// Localization key describing the current startup step.
    /// </summary>
    static string m_startupDesc;
#endregion
#region base_interface



    /// <summary>
    /// The request whose progress and loading_desc are reported during the DOWNING_BUNDLES and
    /// LOADING_SHARED_BUNDLES states; Startup sets it to null once startup completes.
    /// </summary>
    static IWaitForLoad m_curStartStage;


    /// <summary>
    /// Requests that have been scheduled but not yet seen as finished; m_toDeletes buffers removals
    /// so the list is not changed while SmartUpdate walks it.
    /// </summary>
    static List<IWaitForLoad> m_waitingList = new List<IWaitForLoad>();
    static List<IWaitForLoad> m_toDeletes = new List<IWaitForLoad>();
    /// <summary>
    /// Keyed by resource path plus type name, e.g. "ui/icon" loaded as Texture is stored under
    /// "ui/iconTexture", so one path loaded as two types gets two entries.
    /// </summary>
    static Dictionary<string, AssetCacheEntry> m_assetCache = new Dictionary<string, AssetCacheEntry>();
    /// <summary>
    /// Deactivated levels kept for reuse, keyed by level name.
    /// </summary>
    static Dictionary<string, LevelCacheEntry> m_levelCache = new Dictionary<string, LevelCacheEntry>();
    // downloaded from svr
    static JsonTree m_buildInfo = new JsonTree();
    /// <summary>
    /// Both are replaced by subtrees of the downloaded manifest: m_bundleVersions maps bundle names
    /// to info objects that carry at least "size", and m_bundleIndex maps asset file names without
    /// extension to bundle names.
    /// </summary>
    static JsonTree m_bundleVersions = new JsonTree();
    static JsonTree m_bundleIndex= new JsonTree();
    /// <summary>
    /// m_notice receives "title" and "content" from DownloadUpdateNotice; m_statusCfg is written by
    /// both the notice download and DownloadStatusNotice, so whichever runs last wins.
    /// </summary>
    static JsonTree m_notice = new JsonTree();
    static JsonTree m_statusCfg = new JsonTree();
    #region deprecated function
    
    public static bool debugMemory {
        get { return m_debugMemory; }
        set { m_debugMemory = value; }
    }

    /// <summary>
    /// Registers this component as the shared instance used by all static coroutine helpers.
    /// </summary>
    private void Awake() {
        _inst = this;
    }
    static ResourceManager _inst;
    public static ResourceManager instance {
        get {
            return _inst;
        }
    }
    /// <summary>
    /// Starts empty; Startup replaces it with the bundled "server" text asset, then applies the
    /// remote config and the selected region on top.
    /// </summary>
    static JsonTree m_serverConfig = new JsonTree();
    public static JsonTree serverConfig {
        get {
            return m_serverConfig;
        }
        set {
            m_serverConfig = value;
        }
    }
    
    /// <summary>
    /// Begins the base class's SmartUpdate loop, which advances the request queue.
    /// </summary>
    protected override void OnStart() {
        StartSmartUpdate();
    }
    
    /// <summary>
    /// Walks the waiting list: a request still in WAITING is started again, and LOADED or ERROR
    /// requests are collected and removed after the loop; LOADING requests are left untouched.
    /// </summary>
    protected override void SmartUpdate() {
        for(int i = 0; i < m_waitingList.Count; i++){
            IWaitForLoad waitFor = m_waitingList[i];
            if (waitFor.state == IWaitForLoad.STATE.WAITING){
                // The assert requires StartLoad to leave the UNLOADED state as soon as its
                // coroutine begins.
                StartCoroutine(waitFor.StartLoad());
                GlobalManager.Assert(waitFor.state != IWaitForLoad.STATE.UNLOADED);
            }else if (waitFor.state == IWaitForLoad.STATE.ERROR
                    ||waitFor.state == IWaitForLoad.STATE.LOADED){
                m_toDeletes.Add(waitFor);
            }
        }
        foreach(IWaitForLoad waitFor in m_toDeletes){
            m_waitingList.Remove(waitFor);
        }
        m_toDeletes.Clear();
    }



#endregion

#region  增量更新

    public static JsonTree bundleVersions {
        get { return m_bundleVersions; }
    }
    public static string bundleDownRootUrl {
        get {
            return m_bundleDownRootUrl;
        }
    }

    static string m_serverNodeUrl = string.Empty;
    /// <summary>
    /// Returns the empty string until Startup reads "server_url" from the config.
    /// </summary>
    public static string GetServerNodeUrl() {
        GlobalManager.Assert(m_serverNodeUrl != null);
        return m_serverNodeUrl;
    }
    
    /// <summary>
    /// Load-time threshold stored by SetWatchLoadTime; it starts at float.MaxValue.
    /// </summary>
    static float m_threshold = float.MaxValue;

    #endregion

    #endregion

    #region util interface

    public static JsonTree statusCfg {
        get { return m_statusCfg; }
    }
    public static JsonTree notice {
        get {
            return m_notice;
        }
    }

    /// <summary>
    /// Logs and returns an empty string when the asset is missing, so callers cannot tell a missing
    /// file from an empty one.
    /// </summary>
    public static string LoadTextAsset(string path) {
        TextAsset ret = Load<TextAsset>(path);
        if (ret == null) {
            Debug.LogError("fail to find resource " + path);
            return string.Empty;
        }
        return ret.text;
    }

    /// <summary>
    /// Returns null without logging when the texture cannot be found; LoadAudioClip below behaves
    /// the same way.
    /// </summary>
    public static Texture LoadTexture(string path) {
        Texture ret = Load<Texture>(path);
        if (ret == null) {
            return null;
        }
        return ret;
    }

    public static AudioClip LoadAudioClip(string path) {
        AudioClip ret = Load<AudioClip>(path);
        if (ret == null) {
            return null;
        }
        return ret;
    }

    /// <summary>
    /// Tries the asset cache, then the bundle named by the manifest index, then Resources. The
    /// result is cached even when null; since a cached null looks like a miss, the next call
    /// searches again and overwrites that entry.
    /// </summary>
    public static T Load<T>(string res_path) where T : UnityEngine.Object {
        T ret = null; 
        ret = __LoadFromCache<T>(res_path);
        if (ret == null) {
            // Only the file name counts, so "ui/a/sword.png" and "fx/sword" both resolve through
            // the index key "sword".
            string bundle_name = GetBundleNameByResPath(res_path);
            {
                //try find in bundles
                
                if (!string.IsNullOrEmpty(bundle_name)) {
                    // Only bundles AssetBundleManager already holds are used, and the assert
                    // requires them to be fully loaded; this method never waits for a bundle.
                    WaitForLoadAssetBundle bundle = AssetBundleManager.instance.GetAssetBundle(bundle_name);
                    if (bundle != null && bundle.state != IWaitForLoad.STATE.ERROR) {
                        GlobalManager.Assert(bundle.isLoadOver);
                        ret = bundle.LoadAsset<T>(res_path);
                    }
                }

                if (ret == null) {
                    // Also reached when the bundle exists but does not yield the asset.
                    ret = Resources.Load(res_path, typeof(T)) as T;
                }
            } 
            __AddToAssetCache<T>(res_path, ret);
        }
        return ret;
    }

    public static void SetWatchLoadTime(float threshhold) {
        m_threshold = threshhold;
    }
    
    /// <summary>
    /// A hit refreshes touchTime, so UnloadUnUsedAssetCache measures idle time from the last access
    /// rather than from the first load.
    /// </summary>
    static T __LoadFromCache<T>(string res_path) where T : UnityEngine.Object {
        string key = res_path + (typeof(T)).Name;
        if (m_assetCache.ContainsKey(key)) {
            AssetCacheEntry entry = m_assetCache[key];
            T t = entry.obj as T;
            entry.touchTime = Time.time;
            return t;
        }
        return null;
    }

    /// <summary>
    /// Any existing entry under the same key is replaced by a new one.
    /// </summary>
    static void __AddToAssetCache<T>(string res_path, UnityEngine.Object o) where T : UnityEngine.Object {
        string key = res_path + (typeof(T)).Name;
        m_assetCache[key] = new AssetCacheEntry(o);

    }
    /// <summary>
    /// Removes the entry before disposing it; an unknown key does nothing. Only T's name is used to
    /// build the key.
    /// </summary>
    public static void DestroyAssetCache<T>(string res_path) {
        string key = res_path + (typeof(T)).Name;
        AssetCacheEntry entry = null;
        if (m_assetCache.TryGetValue(key, out entry)) {
            m_assetCache.Remove(key);
            entry.Dispose();
        }
    }

    /// <summary>
    /// Coroutine whose last yielded value is the asset or null. A cache hit yields once; a miss
    /// schedules a WaitForLoadAsset, forwards each of its steps, caches the result and disposes the
    /// request. The check relies on Unity's object truth test, which is false for null or destroyed
    /// objects.
    /// </summary>
    public static IEnumerator LoadAssetAsync<T>(string res_path) where T : UnityEngine.Object {
        T  ret = __LoadFromCache<T>(res_path);
        if (ret) {
            yield return ret;
        } else {
                WaitForLoadAsset<T> w = null;
                w = new WaitForLoadAsset<T>(res_path);
                ResourceManager.ScheduleWaitForRequest(w);
                foreach (object o in w) {
                    yield return o;
                }
                T obj = w.GetObject();
                __AddToAssetCache<T>(res_path, obj);
                w.Dispose();
                yield return obj;
        }

    }

    /// <summary>
    /// The request itself is the last yielded value, so the caller reads the results from it;
    /// nothing is added to the asset cache or disposed here.
    /// </summary>
    public static IEnumerator LoadAssetsAsync<T>(HashSet<string> assets) where T : UnityEngine.Object {
        {
            WaitForLoadAssets<T> w = new WaitForLoadAssets<T>(assets.ToList());

            ResourceManager.ScheduleWaitForRequest(w);
            foreach (object o in w) {
                yield return o;
            }
            yield return w;
        }
    }
    /// <summary>
    /// Returns the scheduled request at once; progress and completion arrive through the supplied
    /// callbacks.
    /// </summary>
    public static WaitForLoadLevel LoadLevelAsync(string path, ILoadLevelCallback on_progress, LoadCallback on_over, JsonTree ps) {
        WaitForLoadLevel w = new WaitForLoadLevel(path, on_progress, on_over, ps);
        ScheduleWaitForRequest(w);
        return w;
    }

    /// <summary>
    /// Reactivates a cached level and drops it from the cache, so a level stored once can be
    /// restored once; returns false when none is cached.
    /// </summary>
    public static bool LoadLevelFromCache(string levelName) {
        if (m_levelCache.ContainsKey(levelName)) {
            LevelCacheEntry entry = m_levelCache[levelName];
            entry.Activate();
            m_levelCache.Remove(levelName);
            return true;
        }
        return false;
    }
    /// <summary>
    /// A new entry replaces any existing one under the same name, and the level is deactivated
    /// right after being stored.
    /// </summary>
    public static void AddLevelToCache(string levelName) {
        LevelCacheEntry entry = new LevelCacheEntry(levelName);
        m_levelCache[levelName] = entry;
        entry.Deactivate();
    }
    /// <summary>
    /// Removes the entry before disposing it; unknown names do nothing.
    /// </summary>
    public static void DestroyLevelFromCache(string levelName) {
        LevelCacheEntry entry = null;
        if (m_levelCache.TryGetValue(levelName, out entry)) {
            m_levelCache.Remove(levelName);
            entry.Dispose();
        }
    }

    public static WaitForDownloadFile DownloadFile(string url) {
        WaitForDownloadFile w = new WaitForDownloadFile(url);
        ScheduleWaitForRequest(w);
        return w;
    }

    /// <summary>
    /// Sums the manifest "size" of each bundle and skips names the manifest lacks, e.g. sizes
    /// 3145728 and 4194304 give 7340032.
    /// </summary>
    private static int GetTotalSize(List<string> bundles) {
        int ret = 0;
        foreach (string bundle in bundles) {
            JsonTree info = m_bundleVersions.GetSubJsonTree(bundle);
            if (info == null)
                continue;
            ret += info.GetInt("size");
        }
        return ret;
    }

    /// <summary>
    /// Returns null, scheduling nothing, when the bundle is not in the manifest.
    /// </summary>
    public static WaitForDownloadAssetBundle DownloadAssetBundle(string bundle_name) {
        JsonTree info = m_bundleVersions.GetSubJsonTree(bundle_name);
        if (info == null) {
            return null;
        }
        WaitForDownloadAssetBundle w = new WaitForDownloadAssetBundle(m_bundleDownRootUrl, info);
        ScheduleWaitForRequest(w);
        return w;
    }

    /// <summary>
    /// Downloads every bundle listed in the manifest. When the total exceeds the configured prompt
    /// threshold (default 5 * 1024 * 1024 = 5242880 bytes) and the device is not on a local
    /// network, the user must confirm or the game quits. The last yielded value is the request's
    /// error string, which Startup compares with "ok".
    /// </summary>
    static IEnumerator DownloadPreupdateAssetBundles() {
        List<string> bundle_names = GetPreUpdateList();
        int size = GetTotalSize(bundle_names);
        if (size > ConfigManager.misc.GetInt("download_size_prompt_threshold", 5 * 1024 * 1024)
            && Application.internetReachability != NetworkReachability.ReachableViaLocalAreaNetwork) {
            // Integer division gives whole megabytes, e.g. 12000000 bytes shows as 11.
            string prompt = string.Format(Localization.Get("s_no_wifi_prompt"), size / 1024 / 1024);
            Coroutine<string> w_prompt = _inst.StartCoroutine<string>(UIMgr.instance.ShowOKCancelMessageBoxAsync(prompt));
            yield return w_prompt.coroutine;
            if (w_prompt.Value != "ok") {
                GlobalManager.instance.Quit();
                yield return w_prompt.Value;
                yield break;
            }
        }
        WaitForDownloadAssetBundles w = new WaitForDownloadAssetBundles(bundle_names);
        ScheduleWaitForRequest(w);
        // Making this the current stage lets progress and loading_desc follow the download.
        m_curStartStage = w;
        foreach (object o in w) {
            yield return o;
        }
        yield return w.error;
    }

    /// <summary>
    /// Stage weights of overall progress: 0.1 + 0.7 + 0.2 = 1.0.
    /// </summary>
    static float m_perDownBasicScript = 0.1f;
    static float m_perDownloadBundles = 0.7f;
    static float m_perLoadSharedBundles= 0.2f;
    /// <summary>
    /// Sum of the weights of completed stages, added to the weighted progress of the running stage.
    /// </summary>
    static float m_progressBase = 0;

    /// <summary>
    /// Startup stages in the order Startup moves through them.
    /// </summary>
    enum STATE {
        IDLE,
        DOWNING_BASIC_SCRIPT,
        DOWNING_BUNDLES,
        LOADING_SHARED_BUNDLES,
        STARTED,
    }
    static STATE m_state  = STATE.IDLE;


    /// <summary>
    /// Runs manifest download, then notice download, then script bundle load. The yielded result
    /// reflects the manifest download; the notice and script steps run only after it has succeeded.
    /// </summary>
    public static IEnumerator InitBasicConfig() {
        m_state = STATE.DOWNING_BASIC_SCRIPT;
        m_startupDesc = "s_checking_update";
        string error = "ok";
        // w.Value is read as the string result of the started coroutine.
        Coroutine<string> w = _inst.StartCoroutine<string>(DownloadUpdateConfig());
        yield return w.coroutine;
        if (w.Value != "ok") {
            error = w.Value;
        } else {
            w = _inst.StartCoroutine<string>(DownloadUpdateNotice());
            yield return w.coroutine;
            w = _inst.StartCoroutine<string>(LoadScriptBundle());
            yield return w.coroutine;
            if (w.Value != "ok") {
            }
        }
        yield return error;
    }

    /// <summary>
    /// Fetches "&lt;playerRoot&gt;/&lt;core version&gt;_update.json", parses it and swaps
    /// m_bundleIndex and m_bundleVersions for its "index" and "bundles" subtrees; yields "ok" or
    /// the error.
    /// </summary>
    public static IEnumerator DownloadUpdateConfig() {
        WaitForDownloadFile wf = DownloadFile(m_playerRootUrl + "/" + VersionNo.core_version_string + "_update.json");
        m_curStartStage = wf;
        foreach (object o in wf) {
            yield return wf;
        }
        if (wf.state != IWaitForLoad.STATE.ERROR) {
            m_buildInfo.SetJsonString(wf.text);
            m_bundleIndex = m_buildInfo.GetSubJsonTree("index");
            m_bundleVersions = m_buildInfo.GetSubJsonTree("bundles");
            yield return "ok";
        } else {
            yield return wf.error;
        }
    }
    /// <summary>
    /// Loads "status_&lt;language&gt;.json" into m_statusCfg; yields "ok" or the download error.
    /// </summary>
    public static IEnumerator DownloadStatusNotice() {
        string status_file_name = "status_" + LocalizationMgr.language +".json";
        WaitForDownloadFile wf = DownloadFile(m_playerRootUrl + "/" + status_file_name);
        m_curStartStage = wf;
        foreach (object o in wf) {
            yield return wf;
        }
        if (wf.state != IWaitForLoad.STATE.ERROR) {
            m_statusCfg.SetJsonString(wf.text);
            yield return "ok";
        } else {
            yield return wf.error;
        }
    }
    /// <summary>
    /// Asks AssetBundleManager to load the "script" bundle and yields "ok" or its error.
    /// </summary>
    public static IEnumerator LoadScriptBundle() {
        WaitForLoadAssetBundle wf = AssetBundleManager.instance.LoadAssetBundleAsync("script");
        m_curStartStage = wf;
        foreach (object o in wf) {
            yield return wf;
        }
        if (wf.state != IWaitForLoad.STATE.ERROR) {
            yield return "ok";
        } else {
            yield return wf.error;
        }
    }




    /// <summary>
    /// The notice file's first line is status JSON, its second is the title, and the rest is
    /// content with "\n" after each line. Example: lines "{...}", "Update", "a", "b" give title
    /// "Update" and content "a\nb\n"; an empty file sets no title and empty content.
    /// </summary>
    static IEnumerator DownloadUpdateNotice() {
        string notice_file_name = "notice_" + LocalizationMgr.language + ".txt";
        
        WaitForDownloadFile wf = DownloadFile(m_playerRootUrl  + "/" + notice_file_name);
        m_curStartStage = wf;
        foreach (object o in wf) {
            yield return wf;
        }
        if (wf.state != IWaitForLoad.STATE.ERROR) {
            using (StringReader reader = new StringReader(wf.text)) {
                StringBuilder sb = new StringBuilder();
                int which_line = 0;
                string line = null;
                while ((line = reader.ReadLine()) != null) {
                    if (which_line == 0) {
                        m_statusCfg.SetJsonString(line);
                    } else if (which_line == 1) {
                        m_notice.SetString("title", line);
                    } else {
                        sb.Append(line);
                        sb.Append("\n");
                    }
                    which_line++;
                }

                m_notice.SetString("content", sb.ToString());
            }
            yield return "ok";
        } else {
             yield return wf.error;
        }
    }

    /// <summary>
    /// Maps a resource path to a bundle name through the manifest index using the file name without
    /// extension.
    /// </summary>
    public static string GetBundleNameByResPath(string path) {
        string asset_name = Path.GetFileNameWithoutExtension(path);
        var ret = m_bundleIndex.GetString(asset_name);
        return ret;
    }
    /// <summary>
    /// Same lookup as above, but returns the bundle's manifest info tree instead of its name.
    /// </summary>
    static JsonTree FindBundleByResPath(string path) {
        string asset_name = Path.GetFileNameWithoutExtension(path);
        var bundle_name = m_bundleIndex.GetString(asset_name);
        var ret = m_bundleVersions.GetSubJsonTree(bundle_name);
        return ret;
    }
    static bool IsMobilePlatform() {
        return Application.isMobilePlatform;
    }
    
    /// <summary>
    /// Every bundle key in the manifest, in the JSON tree's enumeration order.
    /// </summary>
    public static List<string> GetPreUpdateList() {
        List<string> ret = new List<string>();
        foreach (KeyValuePair<string, object> pair in m_bundleVersions) {
            ret.Add(pair.Key);
        }
        return ret;
    }

    /// <summary>
    /// Bundles loaded and given an extra reference at startup.
    /// </summary>
    static List<string> GetSharedBundleList() {
        List<string> ret = new List<string>();
        ret.Add("script");
        ret.Add("localization");
        return ret;
    }

    /// <summary>
    /// Blends stage weights with the current stage's own progress, e.g. base 0.1 and stage progress
    /// 0.5 while downloading give 0.1 + 0.5 * 0.7 = 0.45; base 0.8 and 0.5 while loading shared
    /// bundles give 0.9. STARTED reports 1.
    /// </summary>
    public static float progress {
        get {
            float cur = 0;
            switch (m_state) {
                case STATE.IDLE:
                    cur = 0;
                    break;
                case STATE.DOWNING_BASIC_SCRIPT:
                    cur = m_perDownBasicScript;
                    break;
                case STATE.DOWNING_BUNDLES:
                    cur = m_progressBase + m_curStartStage.progress * m_perDownloadBundles;
                    break;
                case STATE.LOADING_SHARED_BUNDLES:
                    cur = m_progressBase + m_curStartStage.progress * m_perLoadSharedBundles;
                    break;
                default:
                    cur = 1;
                    break;
            }
            return cur;
        }
    }

    /// <summary>
    /// STARTED has no case, so it returns the empty string like IDLE.
    /// </summary>
    public static string loading_desc {
        get {
            string ret = string.Empty;
            switch (m_state) {
                case STATE.IDLE:
                    ret = string.Empty;
                    break;
                case STATE.DOWNING_BASIC_SCRIPT:
                    ret = Localization.Get("s_checking_update");
                    break;
                case STATE.DOWNING_BUNDLES:
                    ret = m_curStartStage.loading_desc;
                    break;
                case STATE.LOADING_SHARED_BUNDLES:
                    ret = m_curStartStage.loading_desc;
                    break;
                }
            return ret;
        }
    }
    /// <summary>
    /// Yields a final string, "ok" on full success. Order: local and remote server config,
    /// localization, logo, OBB check, network check, region selection, URL setup, basic config,
    /// bundle download, shared bundles, config preload, late init, platform init.
    /// </summary>
    public IEnumerator Startup() {
        m_state = STATE.IDLE;
        m_progressBase = 0;
        Debug.Log("resource manager start...");

        // The "server" text asset must exist in Resources; its text is parsed before the asset is
        // unloaded.
        TextAsset asset = Resources.Load<TextAsset>("server");
        JsonTree cfg = new JsonTree();
        cfg.SetJsonString(asset.text);
        if(m_serverConfig.GetBool("debug")){
            Debug.Log(asset.text);
        }
        Resources.UnloadAsset(asset);

        m_serverConfig = cfg;
        string svr_update_url = m_serverConfig.GetString("server_update_url");
        if (!string.IsNullOrEmpty(svr_update_url)) {
            // A base URL not ending in ".json" is extended to "<url>/<platform>/<core
            // version>/server.json"; a URL ending in ".json" is used as is.
            if (!svr_update_url.EndsWith(".json")) {
                svr_update_url += "/" + GetBundleType() + "/" + VersionNo.core_version_string + "/server.json";
            }
            Debug.Log("try  update server url " + svr_update_url);
            Coroutine<GetResult> w_get_update = _inst.StartCoroutine<GetResult>(GlobalManager.instance.http.GetAsync(svr_update_url));
            yield return w_get_update.coroutine;
            GetResult result = w_get_update.Value;
            // On failure the local config stays in use and the error is only logged.
            if (result.error != "ok") {
                Debug.Log(result.error);
            } else {
                Debug.Log("updating server config");
                JsonTree js = new JsonTree();
                js.SetJsonString(result.text);
                m_serverConfig.Replace(js);
                if (m_serverConfig.GetBool("debug")) {
                    Debug.Log(m_serverConfig.ToString());
                }
            }
        }

        LocalizationMgr.instance.Start();
        
        UILogo.Show();
        // The logo stays for two seconds before the OBB check.
        yield return new WaitForSeconds(2.0f);
        yield return StartCoroutine(DownloadObbMgr.instance.CheckDownloadObb());

        // With no network at all the user sees a message, the game quits, and the button result is
        // yielded instead of "ok".
        if (Application.internetReachability == NetworkReachability.NotReachable) {
            Coroutine<string> w_prompt = _inst.StartCoroutine<string>(UIMgr.instance.ShowOKMessageBoxAsync("s_no_internet"));
            yield return w_prompt.coroutine;
            GlobalManager.instance.Quit();
            yield return w_prompt.Value;
            yield break;
        }
        // The chosen region is merged into the server config, which is why server_url and down_url
        // are read only after this step.
        yield return GlobalManager.instance.StartCoroutine(SelectRegion());

        UIUpdate.Show(GlobalManager.instance.currentState as UpdateState);

        m_serverNodeUrl = m_serverConfig.GetString("server_url");
        m_downRootUrl = m_serverConfig.GetString("down_url");
        // With down_url D on Android this gives "D/Android/bundles" and "D/Android/<core
        // version>".
        m_bundleDownRootUrl = m_downRootUrl + "/" + GetBundleType() + "/bundles";
        m_playerRootUrl = m_downRootUrl + "/" + GetBundleType() + "/" + VersionNo.core_version_string;
        Debug.Log(m_serverNodeUrl);
        Debug.Log(m_downRootUrl);
        {
            Coroutine<string> w = _inst.StartCoroutine<string>(InitBasicConfig());
            yield return w.coroutine;

            //下载script信息
            if (w.Value != "ok") {
                yield return w.Value;
            } else {
                // The basic-config stage is complete, so the base becomes 0.1.
                m_progressBase += m_perDownBasicScript;

                m_state = STATE.DOWNING_BUNDLES;
                //下载更新资源
                w = _inst.StartCoroutine<string>(DownloadPreupdateAssetBundles());
                yield return w.coroutine;

                // w.Value here is the bundle download's error string, "ok" on success.
                if (w.Value == "ok") {
                    m_progressBase += m_perDownloadBundles;

                    m_state = STATE.LOADING_SHARED_BUNDLES;
                    
                    yield return StartCoroutine(LoadSharedBundles());
                    
                    ConfigManager.instance.Preload();
                    yield return StartCoroutine(GlobalManager.instance.LateInit());

                    w = _inst.StartCoroutine<string>(UserPlatformMgr.instance.Init());
                    yield return w.coroutine;

                    // Only a successful platform init marks startup as STARTED; otherwise the
                    // state stays at LOADING_SHARED_BUNDLES and the failure string is yielded.
                    if (w.Value == "ok") {
                        Debug.Log("resource manager start ok");
                        m_curStartStage = null;
                        m_state = STATE.STARTED;
                        m_progressBase = 1;
                    }
                }
                // Yields the result of whichever step ended the sequence, or "ok".
                yield return w.Value;
            }
        }
    }
     
    /// <summary>
    /// Counts ping callbacks, failed or not, so SelectRegion knows when all regions have answered.
    /// </summary>
    static int m_ping_ret_count = 0;
    /// <summary>
    /// Measures round trip in milliseconds into the region's "ping_val", e.g. sent at 10.000 s and
    /// answered at 10.125 s gives 125; an error gives -1 and a negative time becomes 0.
    /// </summary>
    static void StartPing(string ping_url, JsonTree region){
        float st = Time.realtimeSinceStartup;
        GlobalManager.instance.http.Get(ping_url, delegate(string url, string error, string res){
            m_ping_ret_count++;
            if (error != "ok") {
                Debug.Log(ping_url + "ping result " + error);
                region.SetInt("ping_val", -1);
            } else {
                int passed = Mathf.RoundToInt((Time.realtimeSinceStartup - st) * 1000.0f);
                Debug.Log(ping_url + " ping val " + passed);
                if (passed < 0)
                    passed = 0;                
                region.SetInt("ping_val", passed);
            }
        }
        );
    }

    /// <summary>
    /// With no regions it returns without UI. Otherwise it pings all regions, waits until every
    /// callback has arrived or 2500 ms have passed while polling every 0.1 s, then shows the region
    /// picker and waits each frame for a choice before merging it into the server config.
    /// </summary>
    static IEnumerator SelectRegion(){
        List<JsonTree> region_list = m_serverConfig.GetSubJsonTreeList("regions");
        if (region_list.Count == 0)
            yield break;
            {
                UIMgr.instance.ShowUI("NetworkLoadingUI");
                m_ping_ret_count = 0;
                foreach (JsonTree r in region_list) {
                    JsonTree region = r;
                    string ping_url = region.GetString("server_url") + "/ping";
                    // Preset so regions that have not answered before the timeout read as -1.
                    region.SetInt("ping_val", -1);
                    Debug.Log("ping " + ping_url);
                    //start ping 
                    StartPing(ping_url, region);
                }
                float now = Time.realtimeSinceStartup;
                while (m_ping_ret_count != region_list.Count) {
                    int passed = Mathf.RoundToInt((Time.realtimeSinceStartup - now)*1000.0f);
                    if (passed > 2500) {
                        Debug.Log("ping time out");
                        break;
                    }
                    yield return new WaitForSeconds(0.1f);
                }
            }
            UIMgr.instance.CloseUI("NetworkLoadingUI");

            bool select_region = false;
            UIRegionSelect.Show(region_list, delegate() {
                select_region = true;
            });

            while (!select_region) {
                yield return null;
            }
            serverConfig.Replace(UIRegionSelect.selected);

            yield return null;
            
    }

    /// <summary>
    /// Loads the shared bundles and adds a reference to each before disposing the request, so they
    /// stay held afterwards; it always yields "ok".
    /// </summary>
    static IEnumerator LoadSharedBundles() {

        List<string>l = GetSharedBundleList();
        {
            WaitForLoadAssetBundles w = new WaitForLoadAssetBundles(l);
            m_curStartStage = w;
            ScheduleWaitForRequest(w);
            
            foreach(object o in m_curStartStage){
                yield return o;
            }
            foreach (var name in l) {
                WaitForLoadAssetBundle bundle = AssetBundleManager.instance.GetAssetBundle(name);
                if(bundle!=null)
                    bundle.IncRef();
            }
            w.Dispose();
        }
        yield return "ok";
    }



#endregion

#region waiting for request
    /// <summary>
    /// Precondition: the request is not LOADING. A LOADED request is neither queued nor started;
    /// any other is added to the list and started at once on _inst, and the assert requires
    /// StartLoad to leave UNLOADED immediately.
    /// </summary>
    public static void ScheduleWaitForRequest(IWaitForLoad w) {
        GlobalManager.Assert(w.state != IWaitForLoad.STATE.LOADING);
        if (w.state != IWaitForLoad.STATE.LOADED) {
            m_waitingList.Add(w);
            _inst.StartCoroutine(w.StartLoad());
            GlobalManager.Assert(w.state != IWaitForLoad.STATE.UNLOADED);
        }
    }
#endregion

#region destroy
    /// <summary>
    /// Releases pooled objects, bundles, stale asset and level cache entries first, so
    /// Resources.UnloadUnusedAssets and the GC pass can reclaim what they held.
    /// </summary>
    public static void UnloadUnusedResources() {
        ResourceObjectPool.instance.UnloadUnusedObjects(false);
        EmptyObjectPool.instance.UnloadUnusedObjects(false);
        AssetBundleManager.instance.UnloadUnusedBundles();

        UnloadUnUsedAssetCache();
        UnloadUnUsedLevelCache();
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }
#endregion

#region debug

    static bool m_debugMemory =false;
    /// <summary>
    /// For each type, logs the count from Resources.FindObjectsOfTypeAll, which includes assets and
    /// inactive objects, next to the count from FindObjectsOfType, which covers only active loaded
    /// objects, then the managed heap size.
    /// </summary>
    public static void PrintMemoryUsage() {
        UnityEngine.Object[] a0 = Resources.FindObjectsOfTypeAll(typeof(UnityEngine.Object));
        UnityEngine.Object[] a1 = UnityEngine.Object.FindObjectsOfType(typeof(UnityEngine.Object));
        Debug.Log("All " + a0.Length + " " + a1.Length);
        UnityEngine.Object[] a2 = Resources.FindObjectsOfTypeAll(typeof(UnityEngine.Texture));

        UnityEngine.Object[] b2 = UnityEngine.Object.FindObjectsOfType(typeof(UnityEngine.Texture));
        Debug.Log("Textures " + a2.Length + " " + b2.Length);

        UnityEngine.Object[] a3 = Resources.FindObjectsOfTypeAll(typeof(UnityEngine.AudioClip));
        UnityEngine.Object[] b3 = UnityEngine.Object.FindObjectsOfType(typeof(UnityEngine.AudioClip));
        Debug.Log("AudioClips " + a3.Length + " " + b3.Length);

        UnityEngine.Object[] a4 = Resources.FindObjectsOfTypeAll(typeof(UnityEngine.Mesh));
        UnityEngine.Object[] b4 = UnityEngine.Object.FindObjectsOfType(typeof(UnityEngine.Mesh));
        Debug.Log("Meshes " + a4.Length + " " + b4.Length);
        UnityEngine.Object[] a5 = Resources.FindObjectsOfTypeAll(typeof(UnityEngine.Material));
        UnityEngine.Object[] b5 = UnityEngine.Object.FindObjectsOfType(typeof(UnityEngine.Material));
        Debug.Log("Materials " + a5.Length + " " + b5.Length);

        UnityEngine.Object[] a6 = Resources.FindObjectsOfTypeAll(typeof(UnityEngine.GameObject));
        UnityEngine.Object[] b6 = UnityEngine.Object.FindObjectsOfType(typeof(UnityEngine.GameObject));
        Debug.Log("GameObjects " + a6.Length + " " + b6.Length);

        UnityEngine.Object[] a7 = Resources.FindObjectsOfTypeAll(typeof(UnityEngine.Component));
        UnityEngine.Object[] b7 = UnityEngine.Object.FindObjectsOfType(typeof(UnityEngine.Component));
        Debug.Log("Components " + a7.Length + " " + b7.Length);

        Debug.Log("gc memory " + System.GC.GetTotalMemory(false));
        PrintMemory(a0);
    }

    /// <summary>
    /// Only objects whose name contains a fixed substring are listed; a GameObject is shown with
    /// its ancestors, e.g. "Hand-Arm-Body", and the lines are sorted with string.CompareTo before
    /// logging.
    /// </summary>
    static void PrintMemory(UnityEngine.Object[] objs){
        List<string> o_list = new List<string>();
        StringBuilder sb = new StringBuilder();
        foreach(UnityEngine.Object o in objs){
            if (o.name.IndexOf("panduola") == -1)
                continue;
            if (o is Mesh) {
                o_list.Add(o.GetType().Name + " " + o.name);
            } else if(o is GameObject) {
                GameObject go = o as GameObject;
                sb.Remove(0, sb.Length);
                sb.Append(go.name);
                Transform t = go.transform.parent;
                while (t != null) {
                    sb.Append("-");
                    sb.Append(t.name);

                    t = t.parent;
                }
                o_list.Add(sb.ToString());
            }else {
                o_list.Add(o.GetType().Name + " " + o.name);
            }
        }
        o_list.Sort(delegate(string o1, string o2) {
            return o1.CompareTo(o2);
        });

        foreach (string s in o_list) {
            Debug.Log(s);
        }
    }

    #endregion
    /// <summary>
    /// Scratch list for keys to remove, since a dictionary cannot change while being enumerated;
    /// both unload methods clear it before and after use.
    /// </summary>
    static List<string> m_tempStringList = new List<string>();
    /// <summary>
    /// Evicts entries idle longer than the interval divided by timeScale in Time.time seconds, e.g.
    /// interval 60 at timeScale 2 evicts entries idle over 30 s; with a positive interval and
    /// timeScale 0 the limit is infinite, so nothing goes.
    /// </summary>
    static void UnloadUnUsedAssetCache() {
        float now = Time.time;
        m_tempStringList.Clear();
        foreach (KeyValuePair<string, AssetCacheEntry> pair in m_assetCache) {
            AssetCacheEntry entry = pair.Value;
            if (now - entry.touchTime > GlobalManager.defaultCacheClearInterval  / Time.timeScale) {
                m_tempStringList.Add(pair.Key);
            }
        }
        for (int i = 0; i < m_tempStringList.Count; i++) {
            string key = m_tempStringList[i];
            AssetCacheEntry entry = m_assetCache[key];
            entry.Dispose();
            m_assetCache.Remove(key);
        }
        if (m_tempStringList.Count > 0) {
            Debug.Log("destroy " + m_tempStringList.Count + " assets."
            +"asset cache count " + m_assetCache.Count);
        }
        m_tempStringList.Clear();
    }

    /// <summary>
    /// Same idle rule as the asset cache, with removal through DestroyLevelFromCache; the remaining
    /// count is logged on every call.
    /// </summary>
    static void UnloadUnUsedLevelCache() {
        float now = Time.time;
        m_tempStringList.Clear();
        foreach (KeyValuePair<string, LevelCacheEntry> pair in m_levelCache) {
            LevelCacheEntry entry = pair.Value;
            if (now - entry.touchTime > GlobalManager.defaultCacheClearInterval/ Time.timeScale) {
                m_tempStringList.Add(pair.Key);
            }
        }
        for (int i = 0; i < m_tempStringList.Count; i++) {
            string key = m_tempStringList[i];
            DestroyLevelFromCache(key);
        }
        Debug.Log("level cache count " + m_levelCache.Count);
        m_tempStringList.Clear();
    }
    /// <summary>
    /// Yields 0 once.
    /// </summary>
    public override IEnumerator Test() {
        yield return 0;
    }


    /// <summary>
    /// Maps the running platform to a bundle folder; any platform not listed falls back to
    /// StandaloneWindows64.
    /// </summary>
    static string GetBundleType(){
        if (Application.platform == RuntimePlatform.WindowsPlayer) {
            return S_WINDOWS64;
        } else if (Application.platform == RuntimePlatform.IPhonePlayer) {
            return S_IOS;
        } else if(Application.platform == RuntimePlatform.Android){
            return S_ANDROID;
        }else if(Application.platform == RuntimePlatform.WP8Player){
            return S_WP8;
        }else if ((Application.platform == RuntimePlatform.MetroPlayerARM) || (Application.platform == RuntimePlatform.MetroPlayerX86) || (Application.platform == RuntimePlatform.MetroPlayerX64)) {
            return S_WSA;
        }
        return S_WINDOWS64;
    }
    /// <summary>
    /// Inspector context menu entry that runs the unload and memory report.
    /// </summary>
    [ContextMenu("Print Mem")]
    void PrintMem() {
        StartCoroutine(__PrintMem());
    }
    
    /// <summary>
    /// Unloads first and waits until the end of the frame before counting.
    /// </summary>
    IEnumerator __PrintMem() {
        UnloadUnusedResources();
        yield return new WaitForEndOfFrame();
        PrintMemoryUsage();
        yield break;
    }
}
