/*
 * Gives the main actor's nation values: level, id, power and name. These come from the nation
 * record that NationMgr returns for the actor's nation_id at start. The resource bonus properties
 * read the "nation_grow" config row for the current nation level. The display helpers turn raw
 * counts into shown values using misc config factors. Opening the nation screen first sends a join
 * request when the actor has no corps level.
 */
using System;
using UnityEngine;

public class NationController : XActorBehaviour {
	PropController m_propCtrl;
	JsonTree m_nationProp;
	JsonTree m_myNationProp;

    /// <summary>
    /// Like every property built on m_nationProp, this only works after OnStart has set the record.
    /// </summary>
    public int nationLevel
	{
        get { return m_nationProp.GetInt("level"); }
	}
    public string nationID
    {
        get { return m_nationProp.GetString("nation_id");}
    }
    public int nationPower
    {
        get { return m_nationProp.GetInt("nation_power");}
    }
    public string nationName
    {
        get { return Localization.Get(m_nationProp.GetString("name"));}
    }
	public float staminaAddPercent{get { return GetResourceAddpercent("stamina"); }}
	public float energyAddPercent{get { return GetResourceAddpercent("energy"); }}
	public float moneyAddPercent{get { return GetResourceAddpercent("money"); }}
	public float nobilityHonorAddPercent{get { return GetResourceAddpercent("nobility_honor"); }}
	public float nobilityMoneyAddPercent{get { return GetResourceAddpercent("nobility_money"); }}
	/// <summary>
	/// Looks up the row keyed by the current nation level each time it is called, so a level change
	/// takes effect at once.
	/// </summary>
	private float GetResourceAddpercent(string resourceName)
	{
		JsonTree nationConfig = ConfigManager.GetConfig("nation_grow",nationLevel);
		return nationConfig.GetFloat(resourceName);
	}
    public int wmlFragmentCount 
    {
        get 
        {
            var value = GetResourceAddpercent("wml_fragment_count");
            // Convert.ToInt32 rounds to the nearest whole number, with halves going to the even
            // neighbour, so 2.5 becomes 2 and 3.5 becomes 4.
            return Convert.ToInt32(value);
        }
    }

	protected override void OnStart ()
	{
		base.OnStart ();

		m_propCtrl = gameObject.GetPropController();
		string id = m_propCtrl.GetString("nation_id");
		m_nationProp = NationMgr.instance.GetNationData(id);
		m_myNationProp = gameObject.GetPropController().GetSubJsonTree("nation");
	}
    
    /// <summary>
    /// Both factors default to 1, so with no config a count of 5 shows 6. With factors 3 and 2 it
    /// shows 17. The two methods below use the same formula.
    /// </summary>
    public int getNationCorpsCountShow(int count)
    {
        int factor_1 = ConfigManager.misc.GetInt("corps_count_show_factor_1", 1);
        int factor_2 = ConfigManager.misc.GetInt("corps_count_show_factor_2", 1);
        return  count * factor_1 + factor_2;
    }

    public int getNaitonHeroQualityCountShow(int count)
    {
        int factor_1 = ConfigManager.misc.GetInt("hero_quality_count_show_factor_1", 1);
        int factor_2 = ConfigManager.misc.GetInt("hero_quality_count_show_factor_2", 1);
        return count * factor_1 + factor_2;
    }
    
    public int getNationNobilityCountShow(int count)
    {
        int factor_1 = ConfigManager.misc.GetInt("nobility_count_show_factor_1", 1);
        int factor_2 = ConfigManager.misc.GetInt("nobility_count_show_factor_2", 1);
        return count * factor_1 + factor_2;
    }


    /// <summary>
    /// With corps level 0, sends "corps/join" and opens the nation screen only after the player
    /// confirms the message box. Otherwise the screen opens at once.
    /// </summary>
    public void OpenNationMainUI()
    {
        if (this.corpsLevel == 0)
        {
            GlobalManager.requestMgr.Request("corps/join",new JsonTree (), (string url, JsonTree req, string e, JsonTree data)=>
                                              {
                UIMgr.instance.ShowOKMessageBox (String.Format(Localization.Get("s_join_corps_level_prompt"),this.corpsName), (EventDelegate.Callback)(() =>
                    {
                    UINationMain.Show();
                }));
            }
            ,true,false);
        }
        else 
        {
            UINationMain.Show();
        }
    }

    public int corpsLevel
    {
        get { return m_propCtrl.GetInt("corps_level"); }
    }

    public string corpsName
    {
        get
        {
            // Level 0 uses the level-1 name, so the join prompt names the corps the actor is
            // joining.
            if (this.corpsLevel == 0)
            {
                return Localization.Get("s_corps_level_1");
            }
            return Localization.Get("s_corps_level_" + this.corpsLevel.ToString());
        }
    }
}
