/*
 * Keeps a static index from hero id to the ids of that hero's "memory" config entries, which
 * OnStart rebuilds. The static methods use this index to find a hero's memories by quality and
 * sub-quality. From those they work out the next step up, its order number, and its growth values,
 * each scaled by the property's maximum. The component part watches the actor's items, money and
 * hero properties and sets guide flags on whether each hero can take its next memory or be
 * activated. ActivateMemory sends the server request and shows a level-up window when the hero's
 * quality changes. The static lookups return nothing useful until some instance's OnStart has
 * built the index.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;

public class MemoryController : XActorBehaviour, IEnumerable<JsonTree>
{
	PropController m_psCtrl;
	HeroController m_heroCtrl;
	GuideController m_guideCtrl;
	ItemController m_itemCtrl;
	MainActorController m_actorCtrl;

	/// <summary>
	/// Shared by all instances and by the static methods. Each list keeps ids in the order the
	/// "memory" config enumerates them, and GetMemory and GetMaxSubQuality depend on that order.
	/// </summary>
	static Dictionary<string, List<string>> s_heroMemoryIndex = new Dictionary<string, List<string> >();

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}

	/// <summary>
	/// Clears the index first, so a second OnStart rebuilds it rather than adding duplicate ids.
	/// For example, entries m1 and m2 with hero_id "h1" give "h1" -&gt; [m1, m2].
	/// </summary>
	void InitIndex()
	{
		s_heroMemoryIndex.Clear();
		JsonTree memory_json = ConfigManager.GetConfig("memory");
		GlobalManager.Assert(memory_json != null);
		foreach (var pair in memory_json)
		{
			string id = (string)pair.Key;
			JsonTree config = pair.Value as JsonTree;
			string hero_id = config.GetString("hero_id");

			List<string> list;
			if (s_heroMemoryIndex.TryGetValue(hero_id, out list))
			{
				list.Add(id);
				continue;
			}

			list = new List<string>();
			list.Add(id);
			s_heroMemoryIndex[hero_id] = list;
		}
	}

	protected override void OnStart()
	{
		base.OnStart();
		
		// The index must be built before CheckIsMemoryNeedHandle runs below, because that method
		// calls GetNextMemoryNeedActivate.
		InitIndex();

		m_psCtrl = gameObject.GetPropController();
		m_heroCtrl = gameObject.GetHeroController();
		m_guideCtrl = gameObject.GetGuideController();
		m_itemCtrl = gameObject.GetItemController();
		m_actorCtrl = gameObject.GetMainActorController();
		// A change to any of these three properties can change what the player can afford or which
		// heroes exist, so each one triggers a full recount of the guide flags.
		m_psCtrl.SetPropertyChangeEventListener("items", this, (XEvent e)=>{CheckIsMemoryNeedHandle();});
		m_psCtrl.SetPropertyChangeEventListener("money", this, (XEvent e)=>{CheckIsMemoryNeedHandle();});
		m_psCtrl.SetPropertyChangeEventListener("hero", this, (XEvent e)=>{CheckIsMemoryNeedHandle();});

		// Runs once now so the flags are correct before any property changes.
		CheckIsMemoryNeedHandle();
	}

	/// <summary>
	/// Sets two kinds of guide flag. For each hero, "actor.hero.&lt;uid&gt;.memory" is set when its
	/// next memory is affordable. For each hero not yet activated, "actor.hero.&lt;id&gt;.activate"
	/// is set when enough activation items are held.
	/// </summary>
	void CheckIsMemoryNeedHandle()
	{
		foreach (JsonTree config in m_heroCtrl)
		{
			// A null entry returns from the whole method, so the activation loop below is skipped
			// as well.
			if (config == null)
				return;

			JsonTree heroProp = m_heroCtrl.GetHeroByUID(config.GetString("uid"));
			string heroUID = heroProp.GetString("uid");

			JsonTree memory = MemoryController.GetNextMemoryNeedActivate(heroProp);
			
			m_guideCtrl.SetHandleState( "actor.hero." + heroUID + ".memory", IsMemoryCanActivate(memory));
		}

		// The predicate accepts every hero, so every hero that is not activated is checked.
		List<JsonTree> noActivateHeros = m_heroCtrl.GetNoActivateHeros((JsonTree hero)=>{return true;});
		foreach(JsonTree hero in noActivateHeros)
		{
			string heroID = hero.GetString("id");
			int counter = m_itemCtrl.GetItemCount(hero.GetString("activate_item_id"));
			int needCount = hero.GetInt("activate_item_count");
			
			// For example, 3 items held against an activate_item_count of 5 gives false.
			bool satisfy = (counter >= needCount);
			m_guideCtrl.SetHandleState( "actor.hero." + heroID + ".activate", satisfy);
		}
	}

	/// <summary>
	/// Returns false for a null memory, when money is below need_money, or when any need_item entry
	/// is held in a smaller count than it requires. It returns true only after every entry passes.
	/// </summary>
	public bool IsMemoryCanActivate(JsonTree memory)
	{
		if (memory == null)
			return false;

		if (m_actorCtrl.money < memory.GetInt("need_money"))
			return false;

		List<string> idCounts = memory.GetStringList("need_item");
		List<ID_Count> array = JsonTree.ToID_CountArray(idCounts);
		for (int ii=0; ii<array.Count; ii++)
		{
			int needCount;
			ID_Count pair = array[ii];
			needCount= pair.count;
			if (m_itemCtrl.GetItemCount(array[ii].id) < needCount)
				return false;
		}

		return true;
	}

	public IEnumerator<JsonTree> GetEnumerator()
	{
		return null;
	}

	/// <summary>
	/// Returns the first indexed memory of the hero whose quality and sub_quality both match. It
	/// returns null when the hero has no index entry or nothing matches.
	/// </summary>
	public static JsonTree GetMemory(JsonTree hero, int quality, int sub_quality)
	{
		List<string> list;
		if (s_heroMemoryIndex.TryGetValue(hero.GetString("id"), out list))
		{
			foreach (var id in list)
			{
				JsonTree memory = ConfigManager.GetConfig("memory", id);
				if (memory == null)
					continue;
				if (memory.GetInt("quality") != quality)
					continue;
				if (memory.GetInt("sub_quality") != sub_quality)
					continue;

				return memory;
			}
		}

		return null;
	}

	public static List<JsonTree> GetAllMemories(JsonTree hero, int quality)
	{
		List<JsonTree> result = new List<JsonTree>();
		List<string> list;
		if (s_heroMemoryIndex.TryGetValue(hero.GetString("id"), out list))
		{
			foreach (var id in list)
			{
				JsonTree memory = ConfigManager.GetConfig("memory", id);
				if (memory == null)
					continue;
				if (memory.GetInt("quality") != quality)
					continue;

				result.Add(memory);
			}
		}

		return result;
	}

	/// <summary>
	/// Starts from the hero's base n_cp_grow. It then sums the n_cp_grow of every memory at or
	/// below the given step, where a lower quality always counts and the same quality counts only
	/// when sub_quality is not higher. The sum is passed through EachAddNumber(1f) and multiplied
	/// into a copy of the base.
	/// </summary>
	public static JsonTree GetQualityTotalGrow(JsonTree hero, int quality, int sub_quality)
	{
		JsonTree res0 = ConfigManager.GetConfig("object", hero.GetString("id"));
		JsonTree grow  = res0.GetSubJsonTree("n_cp_grow");
		JsonTree added = new JsonTree();
		
		List<string> list;
		if (s_heroMemoryIndex.TryGetValue(hero.GetString("id"), out list))
		{
			foreach (var id in list)
			{
				JsonTree memory = ConfigManager.GetConfig("memory", id);
				if (memory == null)
					continue;

				int mQuality = memory.GetInt("quality");
				int mSubQuality = memory.GetInt("sub_quality");
				if (mQuality > quality)
					continue;
				if (mQuality == quality && mSubQuality > sub_quality)
					continue;

				JsonTree memGrow = memory.GetSubJsonTree("n_cp_grow");
				added.AddNumberic(memGrow);
			}
		}

		JsonTree result = new JsonTree();
		// The base goes into a new tree, so mulNumberic works on that tree and not on the tree
		// returned by the config.
		result.Replace(grow);

		added.EachAddNumber(1f);
		result.mulNumberic(added);
		
		return result;
	}

	public static JsonTree GetNormalizedQualityTotalGrow(JsonTree hero, int quality, int sub_quality)
	{
		JsonTree result = MemoryController.GetQualityTotalGrow(hero, quality, sub_quality);
		return NormalizeGrowValue(result);
	}

	/// <summary>
	/// Without a sub-quality, the top sub-quality of that quality is used, so every memory of the
	/// quality counts.
	/// </summary>
	public static JsonTree GetQualityTotalGrow(JsonTree hero, int quality)
	{
		int sub_quality = GetMaxSubQuality(hero, quality);
		return GetQualityTotalGrow(hero, quality, sub_quality);
	}

	/// <summary>
	/// Divides each value by the grow_max of its property_desc entry. The divisor is 1 when there
	/// is no entry or no grow_max. For example, 50 with a grow_max of 200 gives 0.25.
	/// </summary>
	public static JsonTree NormalizeGrowValue(JsonTree grow)
	{
		JsonTree result = new JsonTree();
		foreach (var pair in grow)
		{
			JsonTree propDesc = ConfigManager.GetConfig("property_desc", pair.Key);
			if (propDesc == null)
				propDesc = JsonTree.Empty;

			float normalized = grow.GetFloat(pair.Key) / propDesc.GetFloat("grow_max", 1);
			result.SetFloat(pair.Key, normalized);
		}

		return result;
	}

	public static JsonTree GetNextMemoryNeedActivate(JsonTree hero)
	{
		int next_quality, next_sub_quality;
		if (GetNextQuality(hero, out next_quality, out next_sub_quality))
			return GetMemory(hero, next_quality, next_sub_quality);

		return null;
	}

	/// <summary>
	/// Works out the step after the hero's current one. For example, with quality 2, sub-quality 1
	/// and a maximum sub-quality of 3, the result is (2, 2). At (2, 3) it is (3, 0), or false if 2
	/// has already reached max_hero_quality.
	/// </summary>
	public static bool GetNextQuality(JsonTree hero, out int quality, out int sub_quality)
	{
		int qlt = hero.GetInt("quality");
		int maxSubQlt = GetMaxSubQuality(hero, qlt);
		
		quality = qlt;
		sub_quality = hero.GetInt("sub_quality");
		// Only an exact match with the maximum moves up a quality; any other value just raises
		// sub_quality.
		if (hero.GetInt("sub_quality") == maxSubQlt)
		{
			if (qlt >= ConfigManager.GetConfig("misc").GetInt("max_hero_quality"))
				return false;

			quality++;
			sub_quality = 0;
		}
		else
		{
			sub_quality++;
		}

		return true;
	}

	/// <summary>
	/// Counts the hero's memories at or below the given step. For example, with memories (1,0),
	/// (1,1), (2,0) and (2,1), the step (2,0) gives 3.
	/// </summary>
	public static int GetQualitySN(string heroID, int quality, int sub_quality)	//SN=serial number
	{
		int result = 0;
		List<string> list;
		if (s_heroMemoryIndex.TryGetValue(heroID, out list))
		{
			foreach (var id in list)
			{
				JsonTree memory = ConfigManager.GetConfig("memory", id);
				if (memory == null)
					continue;

				if (memory.GetInt("quality") < quality)
				{
					result++;
					continue;
				}

				if (memory.GetInt("quality") == quality && memory.GetInt("sub_quality") <= sub_quality)
				{
					result++;
					continue;
				}
			}
		}

		return result;
	}

	public static int GetQualitySN(JsonTree hero)
	{
		int quality = hero.GetInt("quality");
		int sub_quality = hero.GetInt("sub_quality");
		string heroID = hero.GetString("id");
		return GetQualitySN(heroID, quality, sub_quality);
	}

	/// <summary>
	/// Returns 0 when the hero has no memory at this quality.
	/// </summary>
	public static int GetMaxSubQuality(JsonTree hero, int quality)
	{
		List<JsonTree> list = GetAllMemories(hero, quality);
		int result = 0;
		foreach (JsonTree memory in list)
		{
			if (memory.GetInt("sub_quality") > result)
			{
				result = memory.GetInt("sub_quality");
			}
		}

		return result;
	}

	/// <summary>
	/// Reads the old quality before the request goes out, so the callback can tell whether
	/// activation raised the hero's step.
	/// </summary>
	public void ActivateMemory(JsonTree hero, string memory_id, EventDelegate.Callback cb)
	{
		int old_quality = hero.GetInt("quality");
		int old_sub_quality = hero.GetInt("sub_quality");
		GlobalManager.requestMgr.Request("memory/activate",JsonTree.Create(
				"hero_uid", hero.GetString("uid"),
				"memory_id", memory_id
			), 
			delegate(string url, JsonTree req, string error, JsonTree res){
				if (cb != null)
					cb();

				// Compares against the same hero tree after the response. The level-up window is
				// shown only if the quality or sub_quality now reads differently, and it opens
				// after a delay of 0.8.
				if (hero.GetInt("quality") != old_quality ||
				    hero.GetInt("sub_quality") != old_sub_quality)
				{
					DelayCall(0.8f, delegate(XEvent ev) {
						UIHeroQualityLevelup.Show(hero, old_quality, old_sub_quality, 
							hero.GetInt("quality"), hero.GetInt("sub_quality"));
					});
				}
			}, true, false);
	}
}
