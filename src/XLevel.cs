/*
 * Fills one level button on a stage map from a level's JsonTree config: star rating, drop items,
 * icon box, background, boss tag, name, pass marker and guide button. It also offers toggles for
 * the gray, enabled and highlighted looks. Child objects are found by name the first time their
 * property is read and cached in the m_ fields; a lookup that finds nothing stays null and is
 * tried again on the next read. Both SetStage methods catch and log any exception, so a bad config
 * can leave the button partly filled without stopping the caller.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class XLevel : XUIBehaviour
{
	/// <summary>
	/// Each of these properties follows the same lazy, cached lookup by child name.
	/// </summary>
	public GameObject levelName
	{
		get
		{
			if (this.m_levelName != null)
			{
				return this.m_levelName;
			}
			this.m_levelName = base.gameObject.FindSubObjectRecursive("Name");
			return this.m_levelName;
		}
	}

	public GameObject pass
	{
		get
		{
			if (this.m_pass != null)
			{
				return this.m_pass;
			}
			this.m_pass = base.gameObject.FindSubObjectRecursive("Pass");
			return this.m_pass;
		}
	}

	public GameObject bossTag
	{
		get
		{
			if (this.m_bossTag != null)
			{
				return this.m_bossTag;
			}
			this.m_bossTag = base.gameObject.FindSubObjectRecursive("BossTag");
			return this.m_bossTag;
		}
	}

	public GameObject box
	{
		get
		{
			if (this.m_box != null)
			{
				return this.m_box;
			}
			this.m_box = base.gameObject.FindSubObjectRecursive("Box");
			return this.m_box;
		}
	}

	public GameObject starLevel
	{
		get
		{
			if (this.m_starLevel != null)
			{
				return this.m_starLevel;
			}
			this.m_starLevel = base.gameObject.FindSubObjectRecursive("StarLevel");
			return this.m_starLevel;
		}
	}

	public GameObject itemList
	{
		get
		{
			if (this.m_itemList != null)
			{
				return this.m_itemList;
			}
			this.m_itemList = base.gameObject.FindSubObjectRecursive("ItemList");
			return this.m_itemList;
		}
	}

	public GameObject highlight
	{
		get
		{
			if (this.m_highlight != null)
			{
				return this.m_highlight;
			}
			this.m_highlight = base.gameObject.FindSubObjectRecursive("Highlight");
			return this.m_highlight;
		}
	}

	public GameObject guideBtn
	{
		get
		{
			if (this.m_guideBtn != null)
			{
				return this.m_guideBtn;
			}
			this.m_guideBtn = base.gameObject.FindSubObjectRecursive("GuideBtn");
			return this.m_guideBtn;
		}
	}

	private void SetBg(MAINLINE_LEVEL_TYPE type)
	{
		// "Group26" is used for any type other than Boss or Treasure. The UIButton and the
		// UISprite on this object both receive the same name.
		string spriteName = "Group26";
		if (type == MAINLINE_LEVEL_TYPE.Boss)
		{
			spriteName = "Group25";
		}
		else if (type == MAINLINE_LEVEL_TYPE.Treasure)
		{
			spriteName = "Group27";
		}
		base.gameObject.GetComponent<UIButton>().SetButtonSpriteName(spriteName);
		base.gameObject.GetComponent<UISprite>().SetSpriteName(spriteName);
	}

	/// <summary>
	/// Loads the entry from the "levels" config and shows no guide button.
	/// </summary>
	public void SetStage(string levelID)
	{
		try
		{
			JsonTree config = ConfigManager.GetConfig("levels", levelID);
			this.SetStage(config, false);
		}
		catch (Exception ex)
		{
			GlobalManager.LogException(ex);
		}
	}

	public void SetStage(JsonTree level, bool isShowGuideBtn)
	{
		try
		{
			MAINLINE_LEVEL_TYPE levelType = level.GetEnum<MAINLINE_LEVEL_TYPE>("type");
			int starCount = level.GetInt("star_level");
			// Treasure levels never show stars, and neither does a level whose star_level is 0.
			if (starCount == 0 || levelType == MAINLINE_LEVEL_TYPE.Treasure)
			{
				this.starLevel.SetActive(false);
			}
			else
			{
				this.starLevel.SetActive(true);
				this.starLevel.GetComponent<XStarLevel>().SetStarLevel(starCount);
			}
			this.highlight.SetActive(false);
			List<string> dropItemIds = level.GetStringList("drop_item_ids");
			XList dropList = this.itemList.GetComponent<XList>();
			// Resize adds or removes slots until there is exactly one per drop id. Each slot then
			// shows its item with tooltips turned off.
			dropList.Resize(dropItemIds.Count);
			for (int i = 0; i < dropItemIds.Count; i++)
			{
				XViewBox viewBox = dropList[i].GetComponentInChildren<XViewBox>();
				viewBox.showTip = false;
				viewBox.SetItem(dropItemIds[i]);
			}
			XViewBox boxViewBox = this.box.GetComponent<XViewBox>();
			boxViewBox.SetIcon(level.GetString("icon"));
			// "border" defaults to 1 and is used as an index into
			// XViewBox.s_findingQualityBorders.
			boxViewBox.SetBorder(XViewBox.s_findingQualityBorders[level.GetInt("border", 1)]);
			this.SetBg(levelType);
			if (levelType == MAINLINE_LEVEL_TYPE.Boss)
			{
				this.bossTag.SetActive(true);
			}
			else
			{
				this.bossTag.SetActive(false);
			}
			this.levelName.GetComponent<UILabel>().SetTextKey(level.GetString("name"));
			// The pass marker is shown only for Treasure levels whose config has "once" set to
			// true.
			if (levelType == MAINLINE_LEVEL_TYPE.Treasure)
			{
				this.pass.SetActive(level.GetBool("once"));
			}
			else
			{
				this.pass.SetActive(false);
			}
			this.guideBtn.SetActive(isShowGuideBtn);
		}
		catch (Exception ex)
		{
			GlobalManager.LogException(ex);
		}
	}

	public void SetListener(JsonTree userdata, UIEventCallback cb)
	{
		// The closure captures userdata, so the callback later receives the config given here.
		// Only the first UIButton in the hierarchy gets the listener.
		base.gameObject.GetComponentInChildren<UIButton>().SetListener(delegate()
		{
			cb(userdata);
		});
	}

	/// <summary>
	/// true gives the normal look: the drop slots and box get SetGray(false) and the name is white.
	/// false grays them and colours the name with the colour table's "gray".
	/// </summary>
	public void SetGray(bool b)
	{
		XList dropList = this.itemList.GetComponent<XList>();
		foreach (UIWidget dropSlot in dropList)
		{
			dropSlot.GetComponent<XViewBox>().SetGray(!b);
		}
		XViewBox boxViewBox = this.box.GetComponent<XViewBox>();
		boxViewBox.SetGray(!b);
		if (b)
		{
			this.levelName.GetComponent<UILabel>().color = Color.white;
		}
		else
		{
			this.levelName.GetComponent<UILabel>().color = XColorTable.NameToColor("gray");
		}
	}

	public void SetEnable(bool b)
	{
		base.gameObject.GetComponent<UIButton>().isEnabled = b;
	}

	public void SetHighlight(bool b)
	{
		this.highlight.SetActive(b);
	}

	private GameObject m_levelName;

	private GameObject m_pass;

	private GameObject m_bossTag;

	private GameObject m_box;

	private GameObject m_starLevel;

	private GameObject m_itemList;

	private GameObject m_highlight;

	private GameObject m_guideBtn;
}
