/*
 * Exposes the player's "items" subtree, whose entries are keyed by UID and carry an id and a
 * count, and sends item actions to the server. Lookups attach the "item" config as prototype
 * lazily, and count queries add up every entry sharing an id. The compound check walks recipe
 * lists recursively with a shared tree of quantities already reserved, so one material is not
 * counted twice across a recipe. Compounding, selling, using experience items and opening boxes
 * only build requests and run the given callbacks on reply.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using System.IO;

public class ItemController : XActorBehaviour
{
	private JsonTree m_items;
	private HeroController m_heroCtrl;

	protected override void OnStart()
	{
		base.OnStart();
		m_items = this.gameObject.GetPropController().GetSubJsonTree("items");
		m_heroCtrl = this.gameObject.GetHeroController();
	}

	#region 

	public bool IsEquip(JsonTree item)
	{
		// The stored type number is cast to ITEM_TYPE, and only EQUIP counts as equipment.
		ITEM_TYPE t = (ITEM_TYPE)item.GetInt("type");
		return (t == ITEM_TYPE.EQUIP);
	}

	#endregion
	#region 超级地图物品查找

	public JsonTree GetItem(string uid)
	{
		// m_items is keyed by UID; an unknown UID gives null without logging.
		JsonTree item = m_items.GetSubJsonTree(uid);
		if (item == null)
		{
			return null;
		}
		if (item.prototype == null)
		{
			item.prototype = ConfigManager.GetConfig("item", item.GetString("id"));
		}
		return item;
	}

	/// <summary>
	/// 物品合成框合成物品----从设配器转移过来
	/// </summary> 
	public void OnCompound(JsonTree item, UIEventCallback callback)
	{
		// Money comes from the global main actor, not this object; a shortfall of money or
		// materials shows a message and sends no request.
		PropController prop = GlobalManager.main_actor.GetPropController();
		if (prop.GetInt("money") < item.GetInt("need_money"))
		{
			UIMgr.instance.ShowMessage("s_not_enough_money");
			return;
		}
		if (!this.IsCanCompound(item.GetString("id")))
		{
			UIMgr.instance.ShowMessage("s_not_enough_items");
			return;
		}
		JsonTree req = new JsonTree();
		req.Add("item_id", item.GetString("id"));
		GlobalManager.requestMgr.Request("/item/compound", req,
											(string url, JsonTree body, string error, JsonTree retmsg) =>
											{
												if (callback != null)
												{
													// The callback gets a tree wrapping the item that
													// was compounded.
													callback(JsonTree.Create("item", item));
												}
											}, true);
	}

	public void SaleItem(string itemID, int count, EventDelegate.Callback cb)
	{
		JsonTree req = new JsonTree();
		req.Add("item_id", itemID);
		req.Add("count", count);
		GlobalManager.requestMgr.Request("/item/saleItem", req,
											(string url, JsonTree body, string error, JsonTree retmsg) =>
											{
												// When the config says selling yields diamonds,
												// sale_get_diamond times count is reported, for
												// example 5 per item times 3 sold gives 15, tagged
												// "sell_item_" plus the id.
												JsonTree item = ConfigManager.GetConfig("item", itemID);
												if (item != null && item.GetInt("sale_get_diamond") > 0)
												{
													AnalysisMgr.instance.OnRewardDiamond(item.GetInt("sale_get_diamond") * count, "sell_item_" + itemID);
												}
												if (cb != null)
												{
													cb();
												}
											}, true);
	}

	public bool IsCanCompound(string itemID)
	{
		// A fresh reservation record so each top-level check starts with nothing set aside.
		JsonTree record = new JsonTree();
		return IsCanCompound(itemID, record);
	}

	//碎片合成判断
	//判断此物品是否能被合成出来
	//item_id:需要合成物品的id
	//record:互相消耗材料的记录
	private bool IsCanCompound(string itemID, JsonTree jt)
	{
		// "need_item" is a flat list alternating id and count, so ["a","2","b","1"] means two of a
		// and one of b; a recipe with fewer than two entries makes the item not compoundable.
		JsonTree item = ConfigManager.GetConfig("item", itemID);
		List<string> need_items = item.GetStringList("need_item");
		if (!IsCanCompoundByOthers(item))
		{
			//返回上一次的调用
			return false;
		}
		for (int i = 0; i < need_items.Count; i += 2)
		{
			string target_id = need_items[i];
			int count = int.Parse(need_items[i + 1]);
			// Available stock is the owned count minus what this check has already reserved; with
			// 5 owned and 3 reserved, a need of 3 leaves 2, which is short.
			int kucun = GetItemCount(target_id) - jt.GetInt(target_id);
			if (kucun < count)
			{
				// A shortfall recurses into the material's own recipe with the same record, so
				// reservations made deeper count against later materials; nothing is reserved for
				// the shortfall itself.
				if (!this.IsCanCompound(target_id, jt))
				{
					return false;
				}
			}
			else
			{
				// Enough stock reserves the needed count so later materials sharing this id see
				// less.
				jt.AddInt(target_id, count);
			}
		}
		return true;
	}
	public bool IsCanCompoundByOthers(JsonTree item)
	{
		List<string> items = item.GetStringList("need_item");
		// Compoundable here means the recipe lists at least one id and count pair.
		return (items.Count >= 2);
	}

	public void UseExpItem(JsonTree item, JsonTree heroUseInfo)
	{
		JsonTree req = new JsonTree();
		req.SetSubJsonTree("hero_use_info", heroUseInfo);
		req.SetString("item_id", item.GetString("id"));

		// No callback is passed, so nothing runs locally after the reply.
		GlobalManager.requestMgr.Request("/item/useExpItem", req, null, true);
	}

	#endregion

	#region 超级地图卡牌查找

	/// <summary>
	/// 背包中加载卡牌信息
	/// </summary>
	public List<JsonTree> GetItems(ITEM_TYPE type)
	{
		// Each entry is resolved again through its "uid" field so it carries a prototype;
		// ITEM_TYPE.ANY keeps every entry.
		List<JsonTree> items = new List<JsonTree>();
		foreach (var item in m_items)
		{
			JsonTree uid_to_item = item.Value as JsonTree;
			JsonTree itemTemplate = this.GetItem(uid_to_item.GetString("uid"));
			if (type == ITEM_TYPE.ANY)
			{
				items.Add(itemTemplate);
				continue;
			}
			if (itemTemplate.GetEnum<ITEM_TYPE>("type") == type)
			{
				items.Add(itemTemplate);
			}
		}
		return items;
	}

	/// <summary>
	/// 通过物品ID来获取物品的数量，存在同一个物品有重复的ID
	/// </summary>
	/// <param name="item_id"></param>
	/// <returns></returns>
	public int GetItemCount(string item_id)
	{
		// Several UIDs can share one id, so all their counts are added; an id not owned gives 0.
		int count = 0;
		foreach (var item in m_items)
		{
			JsonTree item_t = item.Value as JsonTree;
			if (item_t.GetString("id") == item_id)
			{
				count += item_t.GetInt("count");
			}
		}
		return count;
	}
	/// <summary>
	/// 	判断当前物品是否足够
	/// 	前期简单高效用吧！
	/// </summary>
	/// <param name="itemID">物品ID</param>
	/// <param name="needCount">需要的数量</param>
	/// <returns></returns>
	public bool IsItemEnough(string itemID,int needCount)
	{
		return GetItemCount(itemID) >=needCount;
	}

	/// <summary>
	/// 	通过ID获取物品
	/// </summary>
	public JsonTree GetItemByID(string item_id)
	{
		// Returns the first matching entry in enumeration order, with its prototype attached.
		JsonTree item = null;
		foreach (var item_uid in m_items)
		{
			JsonTree item_t = item_uid.Value as JsonTree;
			if (item_t.GetString("id") == item_id)
			{
				item = item_t;
				break;
			}
		}
		if (item == null)
		{
			return null;
		}
		if (item.prototype == null)
		{
			item.prototype = ConfigManager.GetConfig("item", item.GetString("id"));
		}
		return item;
	}

	public List<JsonTree> GetFindingList(string hand_book_id)
	{
		List<JsonTree> findingList = new List<JsonTree>();

		foreach (var item in m_items)
		{
			JsonTree item_t = item.Value as JsonTree;
			// The prototype is attached for every entry scanned, not only those returned; the list
			// keeps FINDING items of this hand book with a positive count.
			if (item_t.prototype == null)
			{
				item_t.prototype = ConfigManager.GetConfig("item", item_t.GetString("id"));
			}
			if (item_t.GetEnum<ITEM_TYPE>("type") != ITEM_TYPE.FINDING)
			{
				continue;
			}
			if (item_t.GetString("hand_book_id") != hand_book_id)
			{
				continue;
			}
			if (item_t.GetInt("count") <= 0)
			{
				continue;
			}
			findingList.Add(item_t);
		}
		return findingList;
	}

	public void OpenRandomBox(string itemID, int count, UIEventCallback cb)
	{
		// Only an owned count of zero stops the request here; the requested count is sent as
		// given.
		if (GetItemCount(itemID) == 0)
		{
			return;
		}
		GlobalManager.requestMgr.Request("/item/openRandomBox",
											JsonTree.Create("item_id", itemID, "count", count),
											(url, body, error, retmsg) =>
											{
												if (cb != null)
												{
													cb(retmsg);
												}
											}, true);
	}

	/// <summary>
	/// 	从数据库读取数据
	/// </summary>
	public static List<JsonTree> GetAllFindingItems(string hand_book_id)
	{
		// Reads the item config table, not the inventory, and sorts the matches by limit_level
		// ascending.
		List<JsonTree> findingList = new List<JsonTree>();

		JsonTree items = ConfigManager.GetConfig("item");

		foreach (var item in items)
		{
			JsonTree item_t = item.Value as JsonTree;
			if (item_t.GetEnum<ITEM_TYPE>("type") != ITEM_TYPE.FINDING)
			{
				continue;
			}
			if (item_t.GetString("hand_book_id") != hand_book_id)
			{
				continue;
			}
			findingList.Add(item_t);
		}
		findingList.Sort((JsonTree o1, JsonTree o2) =>
		 {
			 int i = o1.GetInt("limit_level");
			 int j = o2.GetInt("limit_level");
			 return i.CompareTo(j);
		 });
		return findingList;
	}

	#endregion
}
