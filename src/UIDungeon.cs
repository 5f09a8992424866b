/*
 * Shows one dungeon's mainline and treasure levels as two lists, keeps one level selected with the
 * level info screen open for it, and offers buttons to step to the neighbouring dungeon or area.
 * OnShow resolves the area and dungeon from the event. UpdateUI then rebuilds both lists, works
 * out m_lastActivateLevel across them, and picks which level to select. SelectLevel is the single
 * place that sets m_curLevel and opens "LevelInfoUI", which OnClose closes again. The previous and
 * next moves show "DungeonUI" with new area and dungeon ids rather than rebuilding the lists in
 * place.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class UIDungeon : XUI
{
	private JsonTree m_area;
	private JsonTree m_dungeon;
	private JsonTree m_curLevel;

	private JsonTree m_preSelectLevel;
	private List<JsonTree> m_levelList;
	private List<JsonTree> m_treasureLevelList;
	private ItemController m_itemCtrl;
	private MainlineController m_mainlineCtrl;
	/// <summary>
	/// Level that UpdateUI falls back to selecting. It is first set to the last activated mainline
	/// level, then may be replaced by the first unpassed treasure level in UpdateTreasureLevelList.
	/// </summary>
	private JsonTree m_lastActivateLevel;
	/// <summary>
	/// Level id from the event's "sub_ui" entry, used for preselection and to find the area and
	/// dungeon when the event lacks them.
	/// </summary>
	private string m_preSelectLevelID;
	private GuideController m_guideCtrl;

	private UIDungeon ()
	{
		this.isNeedGoBack = true;
		modal = XUI.MODAL_TYPE.MODAL_WITH_BLUR;
		uiType = XUI.UI_TYPE.FULL_SCREEN;
	}

	protected override void OnStart()
	{
		base.OnStart();
	}

	protected override void OnShow (XEvent xevent)
	{
		m_guideCtrl = GlobalManager.main_actor.GetGuideController ();

		base.OnShow(xevent);

		UIMgr.instance.ShowUI("SystemBar");

		try
		{
			var areaID 			= xevent.ps.GetString("areaID");
			var dungeonID 		= xevent.ps.GetString("dungeonID");
			m_preSelectLevelID 	= xevent.ps.GetString("sub_ui");
			// When either id is missing, both are taken from the "levels" config entry for the
			// sub_ui level id, so a caller can open the screen with only a level id.
			if (string.IsNullOrEmpty(areaID) || string.IsNullOrEmpty(dungeonID))
			{
				JsonTree level = ConfigManager.GetConfig("levels", m_preSelectLevelID);
				areaID 		= level.GetString("area_id");
				dungeonID 	= level.GetString("dungeon_id");
			}

			m_itemCtrl 		= GlobalManager.main_actor.GetItemController();
			m_mainlineCtrl 	= GlobalManager.main_actor.GetMainlineController();
			m_area = m_mainlineCtrl.GetArea(areaID);
			var dungeon = m_mainlineCtrl.GetDungeon(m_area, dungeonID);
			// m_curLevel is kept only when the same dungeon is shown again, so reopening it can
			// reselect the previous level; a different dungeon clears it so the old selection
			// isn't carried over.
			if (m_dungeon != dungeon)
			{
				m_curLevel 			= null;
				m_dungeon 			= dungeon;
			}
			UpdateUI();
			m_guideCtrl.OnMainlineDungeonUIShow ();
		}
		catch (Exception ex) 
		{
			// Any exception from resolving the ids or building the lists is logged, and the rest
			// of the setup, including the guide callback, is skipped.
			GlobalManager.LogException (ex);
		}
	}

	private void UpdateUI()
	{
		m_preSelectLevel 		= null;
		if (!string.IsNullOrEmpty (m_preSelectLevelID))
		{
			m_preSelectLevel 		= m_mainlineCtrl.GetLevel (m_dungeon, m_preSelectLevelID);
		}			

		m_levelList 			= m_mainlineCtrl.GetLevelList(m_area, m_dungeon);
		m_treasureLevelList 	= m_mainlineCtrl.GetTreasureLevelList(m_area, m_dungeon);

		// UpdateLevelList must run before UpdateTreasureLevelList: the first sets
		// m_lastActivateLevel, the second reads and may replace it, and the selection below
		// depends on the final value.
		UpdateLevelList();
		UpdateTreasureLevelList();
		UpdateSwitchBtns();

		// Selection priority: the requested sub_ui level; else the previous selection, kept only
		// while m_lastActivateLevel is passed; else the first mainline level when it is passed;
		// else m_lastActivateLevel itself. E.g. with levels 1 to 5 where 1 to 3 are activated, 3
		// is not passed and nothing is preselected, level 3 is selected.
		if (m_preSelectLevel != null) 
		{
			SelectLevel (m_preSelectLevelID);
		}
		else if (m_curLevel != null && m_mainlineCtrl.IsLevelPass(m_lastActivateLevel))
		{
			SelectLevel(m_curLevel.GetString("id"));
		}	
		else if (m_mainlineCtrl.IsLevelPass(m_lastActivateLevel))
		{	
			SelectLevel(m_levelList[0].GetString("id"));
		}		
		else
		{
			SelectLevel (m_lastActivateLevel.GetString ("id"));
		}
	}

	private void UpdateLevelList()
	{
		NGUIEx.SetTextKey(xLabel("Title"), m_dungeon.GetString("name"));

		XList levelList 		    = xWidget<XList>("LevelList");
		levelList.Resize(m_levelList.Count);
		// Defaults to the first level, so the list must not be empty; an empty list throws here
		// and OnShow's catch logs it.
		m_lastActivateLevel 		= m_levelList[0];
		// Each activated level overwrites m_lastActivateLevel, so it ends as the last activated
		// level in list order, or the first level when none is activated.
		for (int i = 0; i < m_levelList.Count; i++)
		{
			// level is declared inside the loop body, so each click handler below captures its own
			// level rather than a shared one.
			JsonTree level = m_levelList[i];
			string levelID 	= level.GetString("id");
			XLevel xLevel	= levelList[i].GetComponentInChildren<XLevel>();
			xLevel.SetStage(level, false);

			if (m_mainlineCtrl.IsMainlineLevelActivate (levelID)) 
			{
				xLevel.SetListener (null, _ => SelectLevel (level.GetString ("id")));
				xLevel.SetEnable (true);
				xLevel.SetGray (true);
				m_lastActivateLevel = level;
			}
			else
			{
				// A locked level's listener only shows the not-activated message.
				xLevel.SetListener (null, _ => UIMgr.instance.ShowMessage ("s_level_not_activate"));
				xLevel.SetEnable (false);
				xLevel.SetGray (false);
			}
		}
	}

	private void UpdateTreasureLevelList()
	{
		XList treasureLevelList 	= xWidget<XList>("TreasureLevelList");
		treasureLevelList.Resize(m_treasureLevelList.Count);
		for (int i = 0; i < m_treasureLevelList.Count; i++)
		{
			JsonTree level = m_treasureLevelList[i];
			string levelID = level.GetString ("id");
			XLevel xLevel	= treasureLevelList[i].GetComponentInChildren<XLevel>();
			xLevel.SetStage(level, false);
			// Treasure levels stay enabled either way. The listener checks activation at click
			// time, and for a locked one the message names the level given by its
			// "condition_level_id".
			xLevel.SetListener(null, _ => 
			{
				if (m_mainlineCtrl.IsMainlineLevelActivate (levelID)) 
				{
					SelectLevel (level.GetString ("id"));
				} 
				else 
				{
					string conditionLevelID = level.GetString("condition_level_id");
					JsonTree conditionLevel = ConfigManager.GetConfig("levels", conditionLevelID);
					UIMgr.instance.ShowMessage(string.Format(Localization.Get("s_treasure_level_not_activate"), Localization.Get(conditionLevel.GetString("name"))));
				}
			});
			xLevel.SetEnable (true);
			if (m_mainlineCtrl.IsMainlineLevelActivate (levelID)) 
			{
				xLevel.SetGray (true);
			} 
			else 
			{
				xLevel.SetGray (false);
			}

			// Replaces m_lastActivateLevel only while it is passed. Once replaced by an unpassed
			// level the condition fails for later entries, so at most the first unpassed treasure
			// level in list order takes its place.
			if( !m_mainlineCtrl.IsLevelPass(level) && m_mainlineCtrl.IsLevelPass (m_lastActivateLevel) )
			{
				m_lastActivateLevel = level;	
			}
		}
	}

	private void UpdateSwitchBtns()
	{
		GameObject preBtn = gameObject.FindSubObjectRecursive ("PreBtn");
		// The listener is attached only when the button is shown, using the same checks that
		// GoPreDungeon and GoNextDungeon repeat.
		preBtn.SetActive (IsCanGoPreDungeon ());
		if (preBtn.activeSelf)
			preBtn.SetListener (GoPreDungeon);

		GameObject nextBtn = gameObject.FindSubObjectRecursive ("NextBtn");
		nextBtn.SetActive (IsCanGoNextDungeon ());
		if (nextBtn.activeSelf)
			nextBtn.SetListener (GoNextDungeon);
	}

	/// <summary>
	/// Scans both lists by id. The match is highlighted, scrolled into view, stored in m_curLevel
	/// and shown in "LevelInfoUI"; every other entry is unhighlighted. An id found in neither list
	/// leaves m_curLevel unchanged and opens nothing.
	/// </summary>
	private void SelectLevel(string selectLevelID)
	{
		XList levelList 		    = xWidget<XList>("LevelList");
		for (int i = 0; i < m_levelList.Count; i++)
		{
			JsonTree level = m_levelList[i];
			XLevel xLevel	= levelList[i].GetComponentInChildren<XLevel>();

			if (selectLevelID == level.GetString ("id")) 
			{
				xLevel.SetHighlight (true);
				gameObject.GetComponentInChildren<UIScrollView>().SetGameObjectOnView (xLevel.gameObject, false);

				m_curLevel 			= level;
				ShowLevelInfo ();
			}
			else
			{
				xLevel.SetHighlight (false);
			}
		}

		XList treasureLevelList 	= xWidget<XList>("TreasureLevelList");
		// The treasure section title is hidden when the dungeon has no treasure levels.
		gameObject.FindSubObjectRecursive ("TreasureLevelTitle").SetActive (m_treasureLevelList.Count > 0);
		for (int i = 0; i < m_treasureLevelList.Count; i++)
		{
			JsonTree level 	= m_treasureLevelList[i];
			XLevel xLevel	= treasureLevelList[i].GetComponentInChildren<XLevel>();

			if (selectLevelID == level.GetString ("id")) 
			{
				xLevel.SetHighlight (true);
				gameObject.GetComponentInChildren<UIScrollView>().SetGameObjectOnView (xLevel.gameObject, false);

				m_curLevel 			= level;
				ShowLevelInfo ();
			}
			else
			{
				xLevel.SetHighlight (false);
			}
		}
	}

	private void ShowLevelInfo()
	{
		// Passes the selected level with its dungeon and area; it is called on each selection, so
		// the info screen follows the current level.
		UIMgr.instance.ShowUI("LevelInfoUI", JsonTree.Create("level", m_curLevel, "dungeon", m_dungeon,  "area", m_area));
	}

	protected override void OnClose(XEvent e)
	{
		base.OnClose (e);

		// Closes the info screen that SelectLevel opened, so it doesn't stay up after this one.
		UIMgr.instance.CloseUI ("LevelInfoUI");
	}

	/// <summary>
	/// True when the next dungeon of this area is activated. At the area's last dungeon, it is true
	/// only when a next area exists in the mainline "big_areas" order and is activated.
	/// </summary>
	private bool IsCanGoNextDungeon()
	{
		List<string> dungeonIDs 		= m_area.GetStringList ("dungeon_ids");
		string dungeonID 				= m_dungeon.GetString ("id");
		int curIndex 					= dungeonIDs.IndexOf (dungeonID);
		if (curIndex != dungeonIDs.Count - 1) 
		{
			return m_mainlineCtrl.IsDungeonActivate (m_area.GetString ("id"), dungeonIDs[curIndex + 1], false);
		}
		else
		{			
			JsonTree mainline 	= ConfigManager.GetConfig ("mainline");
			List<string> areaIDs = mainline.GetStringList ("big_areas");
			curIndex		 	= areaIDs.IndexOf (m_area.GetString("id"));
			return curIndex != areaIDs.Count - 1 && m_mainlineCtrl.IsAreaActivate(areaIDs[curIndex + 1]);
		}
	}

	/// <summary>
	/// Mirror of IsCanGoNextDungeon in the other direction: the previous dungeon, or at the area's
	/// first dungeon the previous area, must be activated.
	/// </summary>
	private bool IsCanGoPreDungeon()
	{
		List<string> dungeonIDs 		= m_area.GetStringList ("dungeon_ids");
		string dungeonID 				= m_dungeon.GetString ("id");
		int curIndex 					= dungeonIDs.IndexOf (dungeonID);
		if (curIndex != 0) 
		{
			return m_mainlineCtrl.IsDungeonActivate (m_area.GetString ("id"), dungeonIDs[curIndex - 1], false);
		}
		else
		{			
			JsonTree mainline 	= ConfigManager.GetConfig ("mainline");
			List<string> areaIDs = mainline.GetStringList ("big_areas");
			curIndex		 	= areaIDs.IndexOf (m_area.GetString("id"));
			return curIndex != 0 && m_mainlineCtrl.IsAreaActivate(areaIDs[curIndex - 1]);
		}
	}

	private void GoNextDungeon()
	{		
		List<string> dungeonIDs 		= m_area.GetStringList ("dungeon_ids");
		string dungeonID 				= m_dungeon.GetString ("id");
		int curIndex = dungeonIDs.IndexOf (dungeonID);
		if (curIndex != dungeonIDs.Count - 1) 
		{
			UIMgr.instance.ShowUI("DungeonUI", JsonTree.Create("areaID", m_area.GetString ("id"), "dungeonID", dungeonIDs[curIndex + 1]));
		}
		else
		{			
			JsonTree mainline 	= ConfigManager.GetConfig ("mainline");
			List<string> areaIDs = mainline.GetStringList ("big_areas");
			curIndex 			= areaIDs.IndexOf (m_area.GetString("id"));
			if (curIndex != areaIDs.Count - 1)
			{
				// At an area's last dungeon, moves on to the first dungeon listed in the next
				// area's "dungeon_ids".
				m_area 			= m_mainlineCtrl.GetArea(areaIDs[curIndex + 1]);	
				UIMgr.instance.ShowUI("DungeonUI", JsonTree.Create("areaID", m_area.GetString ("id"), "dungeonID", m_area.GetStringList("dungeon_ids")[0]));
			}
		}
	}

	private void GoPreDungeon()
	{
		List<string> dungeonIDs 		= m_area.GetStringList ("dungeon_ids");
		string dungeonID 				= m_dungeon.GetString ("id");
		int curIndex 					= dungeonIDs.IndexOf (dungeonID);
		if (curIndex != 0) 
		{
			UIMgr.instance.ShowUI("DungeonUI", JsonTree.Create("areaID", m_area.GetString ("id"), "dungeonID", dungeonIDs[curIndex - 1]));
		}
		else
		{			
			JsonTree mainline 	= ConfigManager.GetConfig ("mainline");
			List<string> areaIDs = mainline.GetStringList ("big_areas");
			curIndex 			= areaIDs.IndexOf (m_area.GetString("id"));
			if (curIndex != 0)
			{
				// Going back across an area boundary also lands on that area's first dungeon, not
				// its last.
				m_area 			= m_mainlineCtrl.GetArea(areaIDs[curIndex - 1]);	
				UIMgr.instance.ShowUI("DungeonUI", JsonTree.Create("areaID", m_area.GetString ("id"), "dungeonID", m_area.GetStringList("dungeon_ids")[0]));
			}
		}
	}
}
