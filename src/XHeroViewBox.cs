/*
 * Fills a hero portrait cell: icon sprite, a gray copy of the icon, a level label and a quality
 * border, each found as a named child and cached on first access. SetHero accepts a config ID or a
 * JsonTree, sets the icon, shows "Lv" plus the level, and picks the border sprite from the hero's
 * quality, logging any exception. SetIconGray swaps the sprite for a UITexture showing the same
 * atlas region, and Clear hides everything.
 */
using UnityEngine;
using System;

public class XHeroViewBox : XUIBehaviour
{
	GameObject m_iconGray;
	public GameObject icon_gray
	{
		get
		{
			// Unity's bool conversion is false for both null and destroyed objects, so a destroyed
			// cached child is searched for again.
			if(m_iconGray)
			{
				return m_iconGray;
			}
			
			m_iconGray = GameObjectEx.FindSubObjectRecursive(gameObject,"icon_gray");
			
			return m_iconGray;
		}
	}

	GameObject  m_icon;
	public GameObject   icon
	{
		get
		{
			if(m_icon)
			{
				return m_icon;
			}
			
			m_icon    = GameObjectEx.FindSubObjectRecursive(gameObject,"Icon");
			
			return m_icon;
		}
	}

	GameObject m_border;
	public GameObject   border
	{
		get
		{
			if(m_border!=null)
			{
				return m_border;
			}
			
			m_border = GameObjectEx.FindSubObjectRecursive(gameObject,"Border");
			return m_border;
		}
	}
	
	GameObject m_level;
	public GameObject   lbl_level
	{
		get
		{
			if(m_level)
			{
				return m_level;
			}
			
			m_level    = GameObjectEx.FindSubObjectRecursive(gameObject,"level");
			return m_level;
		}
	}

	JsonTree m_hero;

	void Start()
	{

	}

	public void SetHero(string heroID)
	{
		JsonTree heroProp = ConfigManager.GetConfig("object",heroID);
		SetHero(heroProp);
	}
	
	public void SetHero(JsonTree heroProp)
	{
		m_hero = heroProp;
		try{

			SetIcon (m_hero.GetString("icon"));

			lbl_level.SetActive(true);
			// For example, a level of 12 shows "Lv 12".
			lbl_level.GetComponent<UILabel>().text = "Lv "+heroProp.GetString("level");

			border.SetActive(true);
			NGUIEx.SetSpriteName(border.GetComponent<UISprite>(),XViewBox.GetHeroQualityBorder(MemoryController.GetQualitySN(m_hero)));
		}catch(Exception e){
			GlobalManager.LogException(e);
		}
	}
	
	public void SetListener(JsonTree userdata,UIEventCallback cb)
	{

	}
	
	public void SetIcon(string spriteName)
	{
		icon.SetActive(true);
		NGUIEx.SetSpriteName(icon.GetComponent<UISprite>(),spriteName);
	}

	public void SetIconGray(bool b)
	{
		if(b)
		{
			var sp = icon.GetComponent<UISprite>();
			var tex = sp.mainTexture;
			// With no atlas texture yet, the method returns and the normal icon stays visible.
			if(tex==null)
				return;

			var info = sp.GetAtlasSprite();
			// The sprite's pixel rectangle in the atlas is converted to 0–1 UV coordinates. The
			// gray UITexture keeps its own texture and only receives this UV rect.
			var rect = new Rect(info.x,info.y,info.width,info.height);
			rect = NGUIMath.ConvertToTexCoords( rect, tex.width, tex.height );

			icon.SetActive(false);
			icon_gray.SetActive(true);

			var icon_gray_texture = icon_gray.GetComponent<UITexture>();
			icon_gray_texture.uvRect = rect;
		}
		else
		{
			icon.SetActive (true);
			// The gray child is allowed to be missing on this branch.
			if(icon_gray!=null)
			icon_gray.SetActive (false);
		}
	}

	public void Clear()
	{
		lbl_level.SetActive(false);
		border.SetActive(false);

		icon.SetActive(false);
		icon_gray.SetActive(false);
	}
}
