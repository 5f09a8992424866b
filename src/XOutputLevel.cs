/*
 * Fills a mainline level tile from config. The string form resolves the level, area and dungeon
 * configs. The three-config form sets the icon (grey unless the main actor has activated the
 * level), the quality border, the boss tag, the area name, and "dungeon.level" localized text.
 * Child objects are found by name on first use and cached. Exceptions are logged.
 */
using UnityEngine;

public class XOutputLevel : XUIBehaviour
{
	GameObject m_bossTag;
	public GameObject bossTag
	{
		get
		{
			// A failed lookup is not cached, so the search repeats on every access until the child
			// exists.
			if(m_bossTag != null)
				return m_bossTag;
			m_bossTag = GameObjectEx.FindSubObjectRecursive (gameObject, "BossTag");
			return m_bossTag;
		}
	}
	GameObject m_box;
	public GameObject box 
	{
		get
		{
			if(m_box != null)
				return m_box;
			m_box = GameObjectEx.FindSubObjectRecursive (gameObject, "Box");
			return m_box;
		}
	}
	GameObject m_areaLbl;
	public GameObject areaLbl
	{
		get
		{
			if(m_areaLbl != null)
				return m_areaLbl;
			m_areaLbl = GameObjectEx.FindSubObjectRecursive (gameObject, "BigArea");
			return m_areaLbl;
		}
	}
	GameObject m_levelInfo;
	public GameObject levelInfo
	{
		get
		{
			if(m_levelInfo != null)
				return m_levelInfo;
			m_levelInfo = GameObjectEx.FindSubObjectRecursive (gameObject, "LevelInfo");
			return m_levelInfo;
		}
	}
	public void SetLevel(string levelID)
	{
		try {
			var levelCfg = ConfigManager.GetConfig ("levels",levelID);
			var areaCfg  = ConfigManager.GetConfig ("mainline_area",levelCfg.GetString("area_id"));
			var dungeonCfg  = ConfigManager.GetConfig ("dungeons",levelCfg.GetString("dungeon_id"));
			SetLevel(areaCfg,dungeonCfg,levelCfg);
		}
		catch(System.Exception err)
		{
			GlobalManager.LogException(err);
		}
	}
	public void SetLevel(JsonTree area, JsonTree dungeon,JsonTree level)
	{
		try {
			//set icon
			var icon = box.GetWidget<XTextureWithMask>("Icon");
			icon.SetTextureBySpriteName(level.GetString("icon"));
			var main_ctrl = GlobalManager.main_actor.GetMainlineController();
			var isAct = main_ctrl.IsMainlineLevelActivate(level.GetString("id"));
			icon.SetGray(!isAct);
			//set border
			var border = box.GetWidget<UISprite>("Border");
			// "border" defaults to 1 when absent and indexes the shared quality border sprite
			// names.
			border.SetSpriteName(XViewBox.s_findingQualityBorders[level.GetInt("border", 1)]);
			//set boss mask
			var lvType = level.GetEnum<MAINLINE_LEVEL_TYPE>("type");
			// Only the Boss level type shows the tag; every other type hides it.
			if(lvType == MAINLINE_LEVEL_TYPE.Boss)
			{
				bossTag.SetActive(true);
			}else{
				bossTag.SetActive(false);
			}
			areaLbl.GetComponent<UILabel>().SetTextKey(area.GetString("name"));
			levelInfo.GetComponent<UILabel>().text = Localization.Get(dungeon.GetString("name")) + "." + Localization.Get(level.GetString("name"));
		}
		catch(System.Exception err){
			GlobalManager.LogException(err);
		}
	}
	/// <summary>
	/// The first child UIButton calls cb with the userdata captured here.
	/// </summary>
	public void SetListener(JsonTree userdata,UIEventCallback cb){
		gameObject.GetComponentInChildren<UIButton>().SetListener(delegate {
			cb(userdata);
		});
	}
}
