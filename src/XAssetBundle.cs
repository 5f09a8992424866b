/*
 * Wraps one loaded AssetBundle together with a name, a reference count and a free policy that
 * starts as ON_LOAD_SCENE. IncRef and DecRef change the count atomically through Interlocked, and
 * IncRef also refreshes the last access time. Nothing in this class acts on the count or the
 * policy. Dispose unloads the bundle along with all objects loaded from it, and the load methods
 * strip the extension from the requested name.
 */
using UnityEngine;
using System;
using System.IO;
using System.Threading;

//<注意> 非ui
//为了提高加载速度，当前assetbundle是通过预加载机制配合缓存共同实现的
//1、asset资源开启LZMA压缩，减小下载量
//2、通过协程异步创建WWW，自动异步加载，缓存
//3、通过引用计数管理缓存，不用的预先销毁

//XAssetBundle管理一个文件
public class XAssetBundle : IDisposable {
    public enum FREE_POLICY {
        ON_LOAD_SCENE,
        NEVER,
    }

    FREE_POLICY m_freePolicy;
    AssetBundle m_bundle;
    string m_name;
    int m_refCount;
    float m_lastAccessTime;

    public XAssetBundle(string name, AssetBundle bundle) {
        m_bundle = bundle;
        m_name = name;
        m_lastAccessTime = Time.time;
        m_freePolicy = FREE_POLICY.ON_LOAD_SCENE;
    }

    public float lastAccessTime {
        get {
            return m_lastAccessTime;
        }
    }

    public FREE_POLICY freePolicy {
        get {
            return m_freePolicy;
        }
        set {
            m_freePolicy = value;
        }
    }

    public void IncRef() {
        Interlocked.Increment(ref m_refCount);
        m_lastAccessTime = Time.time;
    }

    public void DecRef() {
        Debug.Log(m_name + " before now = " + m_refCount);
        int v = Interlocked.Decrement(ref m_refCount);
        // Each DecRef must pair with an earlier IncRef so that v never drops below 0.
        GlobalManager.Assert(v >= 0);
        Debug.Log("now = " + v);
    }

    public int refCount {
        get {
            return m_refCount;
        }
    }

    //有可能在加载完成前Dispose。很多检查不能放在这里
    public virtual void Dispose() {
        // The null check makes a second Dispose do nothing.
        if (m_bundle != null) {
            Debug.Log("unload bundle " + m_name);
            // Unload(true) also destroys objects already loaded from this bundle.
            m_bundle.Unload(true);
            m_bundle = null;
        }
    }

    //asset bundle加载
    //UnityEngine.WWW -> AssetBundle -> LoadAsset
    public AssetBundleRequest LoadAssetAsync<T>(string name) where T : UnityEngine.Object {
        //因为文件名带后缀，但assets里并没有.bytes扩展名，所以需要处理一下
        name = Path.GetFileNameWithoutExtension(name);
        // m_bundle must be set; for example, "fx/hit.bytes" is looked up as "hit".
        return m_bundle.LoadAsync(name, typeof(T));
    }

    public T LoadAsset<T>(string name) where T : UnityEngine.Object {
        //因为文件名带后缀，但assets里并没有.bytes扩展名，所以需要处理一下
        name = Path.GetFileNameWithoutExtension(name);
        return m_bundle.Load(name, typeof(T)) as T;
    }
}
