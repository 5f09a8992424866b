/*
 * Caches server data in m_data as type, then object uid, then object tree. The two startup
 * coroutines fill the cache from globalDataMgr/getAllDataList, one for global data and one for the
 * main actor's data. SlowSync later posts the version of every cached object to
 * globalDataMgr/syncAllDataList, and UpdateProp merges the reply. It fires a
 * "globalDataMgr.<type>" event for each type that changed. Awake sets the singleton and OnStart
 * clears the cache, so the startup loads must run after OnStart or their data is wiped.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 全局数据管理器，用来管理一些以uid为索引的全局数据，例如玩家拥有的卡牌等。
/// </summary>
public class GlobalDataMgr : XSmartBehaviour
{
	/// <summary>
	/// Set in Awake, so the most recently awakened instance is the one returned.
	/// </summary>
	private static GlobalDataMgr s_instance;

	private JsonTree m_data = new JsonTree();

	public static GlobalDataMgr instance
	{
		get { return s_instance; }
	}

	void Awake ()
	{
		s_instance = this;
	}

	protected override void OnStart()
	{
		base.OnStart ();

		m_data.Clear ();
	}

	public IEnumerator GlobalDataStartUp()
	{
		Coroutine<ReqResult> w = this.StartCoroutine<ReqResult> (GlobalManager.requestMgr.RequestAsync (
					"globalDataMgr/getAllDataList", 
					JsonTree.Create (
						"data_type", "global"
						),
					true
					));
		yield return w.coroutine;
		
		// The reply's "data" is read as type mapped to a list of object trees.
		JsonTree data = w.Value.res.GetSubJsonTree ("data");
		InitData (data);
	}

	public IEnumerator ActorDataStartUp()
	{
		// Needs GlobalManager.main_actor to be set, because its uid is sent as owner_uid. Both
		// loads merge into the same cache.
		string uid = GlobalManager.main_actor.GetPropController().GetString ("uid");

		Coroutine<ReqResult> w = this.StartCoroutine<ReqResult> (GlobalManager.requestMgr.RequestAsync (
					"globalDataMgr/getAllDataList", 
					JsonTree.Create (
						"data_type", "actor",
						"owner_uid", uid
						),
					true
					));
		yield return w.coroutine;

		JsonTree data = w.Value.res.GetSubJsonTree ("data");
		InitData (data);
	}

	private void InitData(JsonTree dataList)
	{
		foreach (var item in dataList)
		{
			string dataType = item.Key;
			List<object> uidInfoList = item.Value as List<object>;
			
			foreach (var raw_info in uidInfoList)
			{
				JsonTree dataInfo = raw_info as JsonTree;
				
				// The dotted "type.uid" path stores each object under its type, and a repeated uid
				// overwrites the earlier entry.
				m_data.SetSubJsonTree(dataType + "." + dataInfo.GetString("uid"), dataInfo);
			}
		}
	}

	private void UpdateProp(JsonTree dataInfo)
	{
		foreach (var item in dataInfo)
		{
			string dataType = item.Key;
			JsonTree value = item.Value as JsonTree;
			bool needFireUpdate = false;

			foreach (var clientDataItem in value)
			{
				string objectUid = clientDataItem.Key;
				JsonTree valueInfo = clientDataItem.Value as JsonTree;
				string dataTypePropUid = dataType + "." + objectUid;

				JsonTree currentValue = m_data.GetSubJsonTree (dataTypePropUid);

				// A null value removes the object, a non-empty tree is merged into an existing
				// entry or added as a new one, and an empty tree changes nothing. For example,
				// {"card":{"u1":null,"u2":{"lv":3}}} removes card.u1, updates or adds card.u2, and
				// fires one "globalDataMgr.card" event.
				if (valueInfo == null) {
					// 没找到Object的uid表示要删除卡片
					m_data.Remove (dataTypePropUid);
					needFireUpdate = true;
				}
				else if (currentValue != null && valueInfo.Count > 0)
				{
					needFireUpdate = true;
				
					// key.subKey 格式
					currentValue.Replace(valueInfo);

					continue;
				}
				else if (valueInfo.Count > 0) {
					needFireUpdate = true;
					m_data.SetSubJsonTree(dataTypePropUid, valueInfo);
					continue;
				}
			}

			// At most one event per type, fired after all of that type's objects are processed.
			if (needFireUpdate) {
				FireEvent (dataType);
			}
		}
	}
	
	private void FireEvent(string type)
	{

		// The "globalDataMgr." prefix matches SetEventListener, so listeners subscribe using the
		// bare type name.
		GlobalManager.instance.eventService.FireEvent (
			"globalDataMgr." + type,
			JsonTree.Empty
		);
	}

	public void SetEventListener(string type, CsCallbackFunc cb)
	{
		GlobalManager.instance.eventService.SetEventListener ("globalDataMgr." + type, this, cb);
	}

	public JsonTree GetData(string type)
	{
		return m_data.GetSubJsonTree (type);
	}

	public int GetDataCount(string type, string ownerUID)
	{
		// Counts the objects cached under the type, and returns 0 for a type that is not cached.
		JsonTree requireList = GetData (type);

		if (requireList == null) {
			return 0;
		}

		return requireList.Count;
	}

	public void DeleteData(string type, string objectUID)
	{

	}

	/// <summary>
	/// 同步所有的全局数据版本，并更新版本太老的数据。
	/// </summary>
	public void SlowSync()
	{
		// No sync is sent while the state is named "editor".
		if (GlobalManager.instance.currentState.name == "editor") {
			return;
		}

		JsonTree post_data = new JsonTree ();

		// 遍历每种数据类型
		foreach (var item in m_data)
		{
			string dataType = item.Key;
			JsonTree datas = item.Value as JsonTree;
			JsonTree versionInfo = new JsonTree();
			
			post_data.SetSubJsonTree (dataType, versionInfo);
			
			// 遍历每种数据类型下每个对象
			foreach (var object_item in datas)
			{
				JsonTree data = object_item.Value as JsonTree;
				int version = data.GetInt("version");
				
				// Builds uid_version_info as type, then uid, then version, for example
				// {"card":{"u1":3}}.
				versionInfo.SetInt (object_item.Key, version);
			}
		}
		
		GlobalManager.requestMgr.Request ("globalDataMgr/syncAllDataList",
		                                  JsonTree.Create (
		                                  "uid_version_info", post_data
		                                  ),
		                                  (string url, JsonTree req, string error, JsonTree data) => {
			// The reply's "data" has the same type and uid shape that UpdateProp merges.
			UpdateProp (data.GetSubJsonTree ("data"));
		}
		);
	}
}
