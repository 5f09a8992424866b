/*
 * Singleton over the global "nation" data. It lists the nations of one mainland, optionally
 * including unopened ones and sorting them for display. GetNationData finds a nation's live record
 * by nation_id and sets the static "nation" config as its prototype. If there is no record, it
 * returns the config alone. The name and power helpers build on GetNationData and fall back to
 * empty values when it returns null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class NationMgr {
	
	public NationMgr ()
	{
	}
	
	static NationMgr s_instance = new NationMgr ();
	
	public static NationMgr instance {
		get {
			return s_instance;
		}
	} 
	
	/// <summary>
	/// 获取所有势力；
	/// </summary>
	/// <returns>
	/// 每个大区下的势力记录；
	/// </returns>
	public JsonTree GetAllNations()
	{
		return GlobalDataMgr.instance.GetData ("nation");
	}

	public List<JsonTree> GetNationList (string mainland_id, bool includeNotOpen = false, bool isSort = false)
	{
		JsonTree orderedNations = GlobalDataMgr.instance.GetData("nation");
		List<JsonTree> nationList = new List<JsonTree>();
		foreach (KeyValuePair<string, object> pair in orderedNations)
		{
			JsonTree nationJson = pair.Value as JsonTree;
			// A missing open_time counts as never open, and a missing pre_show_time equals
			// open_time.
			DateTime openTime = nationJson.GetTime("open_time",DateTime.MaxValue);
			DateTime preShowTime = nationJson.GetTime("pre_show_time",openTime);
			if (nationJson.GetString("mainland_id") == mainland_id)
			{
				if (!includeNotOpen)
				{
					if(!nationJson.GetBool("is_open")){continue;}
					// A nation is hidden only while the server time is before both times. For
					// example, a nation with an open_time tomorrow and a pre_show_time yesterday
					// is still listed.
					if (GlobalManager.serverTime < openTime && GlobalManager.serverTime < preShowTime){continue;}
				}
                nationList.Add(nationJson);
            }
		}
		
        if (isSort)
        {
		    // Sorts by ascending "order", where a missing value is 100000. Within equal orders,
		    // open nations come first, and among those the later open_time comes first. A nation
		    // counts as open when is_open is set, its open_time has passed and its status is not
		    // "full".
		    nationList.Sort ((JsonTree a, JsonTree b) => {
                   DateTime d1 = a.GetTime ("open_time");
                   DateTime d2 = b.GetTime ("open_time");
                   bool full1 = a.GetString("status") == "full";
                   bool full2 = b.GetString("status") == "full";
                   
                   int order1 = a.GetInt("order",100000);
                   int order2 = b.GetInt("order",100000);
                   
                   bool opened1 = (a.GetBool("is_open") && d1 < GlobalManager.serverTime) && !(full1);
                   bool opened2  = (b.GetBool("is_open") && d2 < GlobalManager.serverTime) && !(full2);
                   if (order1 != order2)
                   {
                       if (order1 < order2)
                           return -1;
                       return 1;
                   }
                   else if((opened1) && ((opened2)))
                   {
                       if (a.GetTime("open_time") > b.GetTime("open_time"))
                           return -1;
                       return 1;
                   }
                   else if((opened1))
                   {
                       return -1;
                   }
                   else if((opened2))
                   {
                       return 1;
                   }else{
                        return 0;
                   }
			     
            });
        }

        return nationList;
	}
	/// <summary>
	/// Sends the nation id and the user's id and login platform. cb runs when the request returns,
	/// but it is not given the result.
	/// </summary>
	public void IsCanEnterNation (string nationID, EventDelegate.Callback cb)
	{
		var userInfo = GlobalManager.instance.userInfo;
		JsonTree jsonTree = new JsonTree ();
        jsonTree.SetString("nation_id",nationID);
        jsonTree.SetString ("userID", userInfo.GetString("userID"));
        jsonTree.SetString ("login_platform_id" ,userInfo.GetString("login_platform_id"));
		GlobalManager.requestMgr.Request ("/nationMgr/isCanEnterNation",jsonTree, delegate(string url, JsonTree body, string error, JsonTree retmsg) {
			if (cb != null)
				cb ();
		},true,false);
	}

	/// <summary>
	/// Matches on the record's nation_id field, not on the key in the data, and returns the first
	/// match.
	/// </summary>
	public JsonTree GetNationData(string nation_id)
	{
		JsonTree nations = GlobalDataMgr.instance.GetData("nation");
		JsonTree nationConfig = ConfigManager.GetConfig("nation",nation_id);
		foreach (KeyValuePair<string, object> pair in nations)
		{
			JsonTree configJson = pair.Value as JsonTree;
			if (nation_id == configJson.GetString("nation_id"))
			{
				// The config becomes the prototype, so fields the live record lacks can come from
				// the static config.
				configJson.prototype = nationConfig;
				return configJson;
			}
		}
		return nationConfig;
	}
    
    public string GetNationName(string nationID)
    {
        JsonTree nationJson = GetNationData(nationID);
        if (nationJson != null)
        {
            return Localization.Get(nationJson.GetString("name"));
        }
        return string.Empty;
    }
    
    public int GetNationPower(string nationID)
    {
        JsonTree nationJson = GetNationData(nationID);
        if (nationJson != null)
        {
            return nationJson.GetInt("nation_power");
        }
        return 0;
    }
}
