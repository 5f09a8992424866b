/*
 * Pools GameObjects by key so inactive instances are reused instead of being created again.
 * ObjectPool keeps one CacheObjectList per key, a prefab path or a type name, whose queue holds
 * deactivated instances parented under pool_node. Allocate takes an instance from that queue or
 * creates one and tags it with a PoolController bound to the list. PoolController.Free sends the
 * object back to its list, and UnloadUnusedObjects destroys cached instances from lists not drawn
 * from within the clear interval.
 */
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds only free instances; instances in use are tracked only by their PoolController state.
/// </summary>
public class CacheObjectList {
	private GameObject m_poolNode;
	private Queue<GameObject> m_freeList = new Queue<GameObject>();

	public CacheObjectList(GameObject node) {
		m_poolNode = node;
	}

	/// <summary>
	/// Updated only on a cache hit; a miss returns before this, so a list fed only by fresh
	/// creations keeps its old time, 0 at first.
	/// </summary>
	public float last_allocate_time { get; private set; }

	/// <summary>
	/// Asserts the object is in use and belongs to this list; OnDestroyObject receivers run before
	/// it is reparented and deactivated. The caller, PoolController.Free, sets the state to FREE
	/// afterwards.
	/// </summary>
	public void Free(GameObject go) {
		PoolController pool = go.CheckAddComponent<PoolController>();
		GlobalManager.Assert(pool.state == PoolController.STATE.IN_USE);
		GlobalManager.Assert(pool.pool == this);

		go.BroadcastMessage("OnDestroyObject", null, SendMessageOptions.DontRequireReceiver);

		go.SetParent(m_poolNode);
		go.SetActive(false);

		m_freeList.Enqueue(go);
	}

	/// <summary>
	/// Returns null on an empty cache so the caller creates a new instance; a null parent puts the
	/// object under sceneRoot, and scale is reset to one.
	/// </summary>
	public GameObject Allocate(GameObject parent, Vector3 pos, Quaternion orient) {
		if (m_freeList.Count == 0) {
			return null;
		}

		last_allocate_time = Time.time;

		GameObject go = m_freeList.Dequeue();

		PoolController controller = go.GetComponent<PoolController>();
		controller.Reuse();

		if (parent != null) {
			go.SetParent(parent);
		} else {
			go.SetParent(GlobalManager.sceneRoot);
		}
		
		go.SetPosition(pos);
		go.SetOrientation(orient);
        go.transform.localScale = Vector3.one;

		go.SetActive(true);

		go.BroadcastMessage("OnCreateObject", null, SendMessageOptions.DontRequireReceiver);

		return go;
	}

	public int cache_size {
		get { 
			return m_freeList.Count;
		}
	}

	/// <summary>
	/// Destroys every cached instance at once and returns how many; instances in use are untouched.
	/// </summary>
	public int UnloadObjects() {
		int cnt = m_freeList.Count;
		for (int i = 0; i < cnt; ++i) {
			GameObject go = m_freeList.Dequeue();
			GameObject.DestroyImmediate(go);
		}
		return cnt;
	}
}

public class EmptyObjectPool : ObjectPool {
	private static EmptyObjectPool _instance;

	private Dictionary<string, CacheObjectList> m_pools = new Dictionary<string, CacheObjectList>();

	void Awake() {
		_instance = this;
	}

	protected override void OnStart() {
		base.OnStart();
		pool_node	 = GlobalManager.pool_node.CheckCreateChildObject("empty");
		m_name = "empty";
	}

	public static EmptyObjectPool instance {
		get { return _instance; }
	}

	/// <summary>
	/// On a cache miss the object comes from create_f and is tagged and bound to the list here;
	/// placement for a miss is left to create_f.
	/// </summary>
	public GameObject Allocate(GameObject parent, string type, Vector3 pos, Quaternion orient, ObjectCreateCallback create_f) {
        GameObject go = null;

        CacheObjectList list = __GetOrCreateCache(type);
		go = list.Allocate(parent, pos, orient);

		if (go == null) {
			go = create_f();
			PoolController p = go.CheckAddComponent<PoolController>();
			p.Init(type, list);
		}

		if (parent != null) {
			go.SetParent(parent, pos == Vector3.zero && orient == Quaternion.identity);
		}

        return go;
	}

	public void Free(GameObject go) {
		Free(go, 0);
	}

	/// <summary>
	/// An object without a PoolController is logged and destroyed after the delay; with one, a
	/// delay of 0 frees it at once and any other delay frees it later through Invoke.
	/// </summary>
	public void Free(GameObject go, float delay) {
		PoolController pool = go.GetComponent<PoolController>();
		if (pool == null) {
			Debug.LogError("game object not allocated by pool");
			GameObject.Destroy(go, delay);
		} else {
			if (delay == 0) {
				pool.Free();
			} else {
				pool.DelayFree(delay);
			}
		}

	}
}


public class ObjectPool : XSmartBehaviour {
	/// <summary>
	/// Seconds; replaced in OnStart by GlobalManager.defaultCacheClearInterval.
	/// </summary>
	private float m_clearInterval = 300;
	protected Dictionary<string, CacheObjectList> m_cacheLists = new Dictionary<string, CacheObjectList>();
	protected string m_name = string.Empty;

	public GameObject pool_node { get; protected set; }

	protected override void OnStart() {
		m_clearInterval = GlobalManager.defaultCacheClearInterval;
		Debug.Log("object pool clear interval " + m_clearInterval);
	}

	/// <summary>
	/// Lists are created on the first use of a key and share pool_node, so this must run after a
	/// subclass's OnStart has set pool_node.
	/// </summary>
	public CacheObjectList __GetOrCreateCache(string type) {
		CacheObjectList resList;
		if (m_cacheLists.TryGetValue(type, out resList)) {
			return resList;
		}
			
		resList = new CacheObjectList(pool_node);
		m_cacheLists[type] = resList;

		return resList;
	}

	/// <summary>
	/// A list expires when game time since its last cache hit exceeds the interval divided by
	/// timeScale: an interval of 300 at timeScale 2 gives 150 seconds. A timeScale of 0 makes the
	/// limit infinite, so only force clears then.
	/// </summary>
	public void UnloadUnusedObjects(bool force) {
		float cur_time = Time.time;
		int cleared_cnt = 0;
		int total_cnt = 0;
		foreach (var item in m_cacheLists) {
			CacheObjectList list = item.Value;
			total_cnt += list.cache_size;
			if (force || (cur_time - list.last_allocate_time) > m_clearInterval / Time.timeScale) {
				cleared_cnt += list.UnloadObjects();
			}
		}

		Debug.Log(m_name + " total " + total_cnt + " free " + cleared_cnt);
	}

    /// <summary>
    /// One builder is reused and emptied after each line.
    /// </summary>
    public void DebugLog() {
        StringBuilder builder = new StringBuilder();

        foreach (var item in m_cacheLists) {
            Debug.Log(builder.AppendFormat("pool: {0}, size {1}", item.Key, item.Value.cache_size).ToString());
            builder.Remove(0, builder.Length);
        }
    }
}

/// <summary>
/// Tags a pooled instance with its key and owning list; the FREE and IN_USE state is checked by
/// asserts on every allocate and free.
/// </summary>
public class PoolController : MonoBehaviour {
	public enum STATE {
		FREE,
		IN_USE,
	}

	public STATE m_state;
	public string m_type;

	private CacheObjectList m_pool;

	public STATE state {
		get { return m_state; }
	}

	public CacheObjectList pool {
		get { return m_pool; }
	}

	public string type {
		get { return m_type; }
	}

	public void Init(string type, CacheObjectList cache) {
		GlobalManager.Assert(state == STATE.FREE);
		m_type = type;
		m_pool = cache;
		m_state = STATE.IN_USE;
	}

	public void Reuse() {
		GlobalManager.Assert(state == STATE.FREE);
		m_state = STATE.IN_USE;
	}

	/// <summary>
	/// Invoke finds Free by name, so renaming Free would break delayed frees.
	/// </summary>
	public void DelayFree(float delay) {
		Invoke("Free", delay);
	}

	/// <summary>
	/// The state changes only after CacheObjectList.Free has asserted IN_USE.
	/// </summary>
	public void Free() {
		GlobalManager.Assert(state == STATE.IN_USE);
		pool.Free(this.gameObject);
		m_state = STATE.FREE;
	}

	void OnDestroy() {
		
	}
}

public class ResourceObjectPool : ObjectPool {
	private static ResourceObjectPool _instance;

	void Awake() {
		_instance = this;
	}

	protected override void OnStart() {
		base.OnStart();
		pool_node	 = GlobalManager.pool_node.CheckCreateChildObject("resource");
		m_name = "resource";
	}

	public static ResourceObjectPool instance {
		get { return _instance; }
	}

	private List<GameObject> m_tempList = new List<GameObject>();

	/// <summary>
	/// Tops the cache up to count free instances: a count of 5 with 2 cached creates 3. Each one is
	/// instantiated, bound and freed at once, which parents it under pool_node and deactivates it.
	/// A missing prefab returns without a log.
	/// </summary>
	public void PreAllocate(string path, int count) {
        CacheObjectList list = __GetOrCreateCache(path);
		count -=list.cache_size;

		if (count <= 0) {
			return;
		}

		GameObject go = ResourceManager.Load<GameObject>(path);
		if (!go) {
			return;
		}

		for (int i = 0; i < count; ++i) {
			GameObject newGo = GameObject.Instantiate(go, Vector3.zero, Quaternion.identity) as GameObject;
			PoolController p = newGo.CheckAddComponent<PoolController>();
			p.Init(path, list);
			p.Free();
		}

	}

	public GameObject Allocate(GameObject parent, string path) {
		return Allocate(parent, path, Vector3.zero, Quaternion.identity);
	}


	/// <summary>
	/// On a miss the prefab is loaded by path and instantiated at pos and orient; if it can't be
	/// loaded, this logs and returns null.
	/// </summary>
	public GameObject Allocate(GameObject parent, string path, Vector3 pos, Quaternion orient) {
		GameObject go = null;

		CacheObjectList list = __GetOrCreateCache(path);
		go = list.Allocate(parent, pos, orient);

		if (go == null) {
			GameObject pf = ResourceManager.Load<GameObject>(path);
			if (!pf) {
				Debug.LogError("fail to find prefab " + path);
				return null;
			}
			go = GameObject.Instantiate(pf, pos, orient) as GameObject;
			PoolController p = go.CheckAddComponent<PoolController>();
			p.Init(path, list);
		}

		if (parent != null) {
			go.SetParent(parent, pos == Vector3.zero && orient == Quaternion.identity);
		}

		return go;
	}

	public void Free(GameObject go) {
		Free(go, 0);
	}

	public void Free(GameObject go, float delay) {
		PoolController pool = go.GetComponent<PoolController>();
		if (pool == null) {
			Debug.LogError("game object not allocated by resource pool");
			GameObject.Destroy(go, delay);
		} else {
			if (delay == 0) {
				pool.Free();
			} else {
				pool.DelayFree(delay);
			}
		}

	}

	[ContextMenu("Test")]
	void __Test() {
		StartCoroutine(Test());
	}

	/// <summary>
	/// Forces an unload, allocates 10 instances, frees them all, expects 10 cached, then forces an
	/// unload again and expects none.
	/// </summary>
	public override IEnumerator Test() {
		string path = @"bahamute/bahamute_1_attack_1";

		CacheObjectList cache = __GetOrCreateCache(path);
		UnloadUnusedObjects(true);
		GlobalManager.Assert(cache.cache_size == 0);

		List<GameObject> l = new List<GameObject>();
		int times = 10;
		for (int i = 0; i < times; ++i) {
			GameObject go = Allocate(null, path);
			GlobalManager.Assert(go);
			l.Add(go);
		}

		foreach (GameObject go in l) {
			Free(go);
		}
		l.Clear();
		GlobalManager.Assert(cache.cache_size == times);

		UnloadUnusedObjects(true);
		GlobalManager.Assert(cache.cache_size == 0);

		yield break;
	}

}
