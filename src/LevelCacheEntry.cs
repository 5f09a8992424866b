/*
 * Caches one level so it can be shown again without reloading it. Deactivate parks selected root
 * objects under a level_cache_<name> child of GlobalManager.root, destroys the editor-only and
 * scene roots, and saves the lightmap and render settings. Activate moves the parked objects back
 * to the scene root, reactivates them and restores those settings. Deactivate must run before
 * Activate, because until then the saved fields hold defaults and Activate would write those
 * defaults out. Dispose destroys the cache holder and releases the saved lightmap, probe and
 * skybox references.
 */
using System;
using System.Linq;
using UnityEngine;


internal class LevelCacheEntry:IDisposable
{
    public string levelName;
    public float touchTime;

    LightmapData[] lmData;
    ColorSpace lmColorSpace;
    LightmapsMode lmMode;
    LightProbes lmProbes;

    // 备份持久修改的场景公共变量  
    Color ambientLight;
    float flareFadeSpeed;
    float flareStrength;
    bool fog;
    Color fogColor;
    float fogDensity;
    float fogEndDistance;
    FogMode fogMode;
    float fogStartDistance;
    float haloStrength;
    Material skybox;

    public LevelCacheEntry( string name )
    {
        levelName = name;
        touchTime = Time.time;
    }

    public void Activate()
    {
        // 使用关卡缓存
        GameObject root = GameObjectEx.FindSubObject(GlobalManager.root, "level_cache_" + levelName);
        // With no cache holder nothing is moved or restored, so the current lightmap and render
        // settings stay as they are.
        if (root == null)
            return;

        // 启用
        foreach (var v in root.GetSubObjects().ToList())
        {
            v.SetParent(null, false);
            v.SetActive(true);
        }
        
        // 启用过后 设置环境使用动态地图。避免有太多的Lightmap断开连接, 如果使用静态则在关卡卸载后多个不同关卡会错误使用lightmap，导致光照错误
        LightmapSettings.lightmaps = lmData;
        LightmapSettings.lightmapsMode = lmMode;
        LightmapSettings.lightProbes = lmProbes;
        LightmapSettings.bakedColorSpace = lmColorSpace;

        // 环境属性
        RenderSettings.ambientLight = ambientLight;
        RenderSettings.flareFadeSpeed = flareFadeSpeed;
        RenderSettings.flareStrength = flareStrength;
        RenderSettings.fog = fog;
        RenderSettings.fogColor = fogColor;
        RenderSettings.fogDensity = fogDensity;
        RenderSettings.fogEndDistance = fogEndDistance;
        RenderSettings.fogMode = fogMode;
        RenderSettings.fogStartDistance = fogStartDistance;
        RenderSettings.haloStrength = haloStrength;
        RenderSettings.skybox = skybox;
    }

    public void Deactivate()
    {
        // 删除不需要有的内容：贴花系统、关卡逻辑、云层、雾、等以单例形式存在的地图属性。
        const string RemoveGameObjectList = 
        "/Fx|/FX|/Static|/HeroSpawnPoint";
        GameObject root = GameObjectEx.CheckCreateChildObject(GlobalManager.root, "level_cache_" + levelName);
        if (root == null)
            return;
        foreach (var fullname in RemoveGameObjectList.Split('|'))
        {
            var p = GameObject.Find(fullname);
            if (p)
            {
                p.SetActive(false);
                p.SetParent(root, false);
            }
        }
        // 卸载不需要的逻辑..
        var go = GameObject.Find("/" + levelName + "_logic");
        if (go)
        {
            go.SetActive(false);
            go.SetParent(root, false);
        }
        // 删除编辑器多余元素
        var go1 = GameObject.Find("/EditorOnly");
        if (go1)
        {
            go1.SetActive(false);
            GameObject.DestroyImmediate(go1);
        }

        //销毁
        if (GlobalManager.sceneRoot)
            GameObject.DestroyImmediate(GlobalManager.sceneRoot);

        // 状态备份
        // lightmap备份
        lmData = LightmapSettings.lightmaps;
        lmMode = LightmapSettings.lightmapsMode;
        lmProbes = LightmapSettings.lightProbes;
        lmColorSpace = LightmapSettings.bakedColorSpace;

        // 环境属性
        ambientLight = RenderSettings.ambientLight;
        flareFadeSpeed = RenderSettings.flareFadeSpeed;
        flareStrength = RenderSettings.flareStrength;
        fog = RenderSettings.fog;
        fogColor = RenderSettings.fogColor;
        fogDensity = RenderSettings.fogDensity;
        fogEndDistance = RenderSettings.fogEndDistance;
        fogMode = RenderSettings.fogMode;
        fogStartDistance = RenderSettings.fogStartDistance;
        haloStrength = RenderSettings.haloStrength;
        skybox = RenderSettings.skybox;

        
    }

    public void Dispose()
    {
        // The method returns early only when no holder is obtained; otherwise the holder and
        // everything parked under it are destroyed immediately.
        var go = GameObjectEx.CheckCreateChildObject(GlobalManager.root, "level_cache_" + levelName);
        if (go == null)
            return;
        Debug.Log("destroy level cache " + levelName);
        GameObject.DestroyImmediate(go);
        lmData = null;
        skybox = null;
        lmProbes = null;
    }
}
