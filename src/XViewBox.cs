/*
 * Builds one reusable icon cell ("view box") out of child objects looked up by fixed names, and
 * lets callers give it the look of an item, fragment, skill, hero, monster, actor, soul equipment
 * or reward. Each high-level Set* entry point first calls Clear to hide and reset every part, then
 * switches on only the pieces it needs: icon texture, mask, background, quality border, corner
 * texts and images, stars, front image. The border sprite comes from the static quality tables,
 * keyed by the config's quality or star value. When showTip is set, a press listener is attached
 * that opens a tip while pressed and closes it on release; SetListener instead wires a click
 * callback and records the clicked box in s_current.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 就是Box，你的包裹。
/// 因为格式实在太多了，虽然很对象化，但是对象内部具体如何组织，本身是很没有意义的事情。
/// 目前统一使用指定名称的控件命名来操做，通过函数操作，组装出不同外形的 ViewBox。
/// 
/// 由于我的prefab有组合关系，这导致SetListener或者使用EventTrigger不能响应所有区域，
/// 所以这里开发者应该使用SetPressListener，这样能响应伤害区域
/// </summary>
public class XViewBox : XUIBehaviour
{
	/// <summary>
	/// Hero quality to square border sprite, keyed 1 to 15; any other key makes the indexer throw
	/// KeyNotFoundException, so callers must pass a value in range (GetHeroQualityBorder clamps
	/// only the upper end).
	/// </summary>
	public static IDictionary<int, string> s_heroQualityBorders = new Dictionary<int, string>()
	{
		{ 1, "hero_quality_white_1" } ,
		{ 2, "hero_quality_green_1" } ,
		{ 3, "hero_quality_green_2" } ,
		{ 4, "hero_quality_blue_1" } ,
		{ 5, "hero_quality_blue_2" } ,
		{ 6, "hero_quality_blue_3" } ,
		{ 7, "hero_quality_purple_1" } ,
		{ 8, "hero_quality_purple_2" } ,
		{ 9, "hero_quality_purple_3" } ,
		{ 10, "hero_quality_purple_4" } ,
		{ 11, "hero_quality_orange_1" } ,
		{ 12, "hero_quality_orange_2" } ,
		{ 13, "hero_quality_orange_3" } ,
		{ 14, "hero_quality_orange_4" } ,
		{ 15, "hero_quality_orange_5" } ,
	};

	/// <summary>
	/// Circular counterpart of the hero table, with the same 1 to 15 keys, used by SetHeroCircle.
	/// </summary>
	public static IDictionary<int, string> s_heroQualityCircleBorders = new Dictionary<int, string>()
	{
		{ 1, "hero_circle_quality_white_1" } ,
		{ 2, "hero_circle_quality_green_1" } ,
		{ 3, "hero_circle_quality_green_2" } ,
		{ 4, "hero_circle_quality_blue_1" } ,
		{ 5, "hero_circle_quality_blue_2" } ,
		{ 6, "hero_circle_quality_blue_3" } ,
		{ 7, "hero_circle_quality_purple_1" } ,
		{ 8, "hero_circle_quality_purple_2" } ,
		{ 9, "hero_circle_quality_purple_3" } ,
		{ 10, "hero_circle_quality_purple_4" } ,
		{ 11, "hero_circle_quality_orange_1" } ,
		{ 12, "hero_circle_quality_orange_2" } ,
		{ 13, "hero_circle_quality_orange_3" } ,
		{ 14, "hero_circle_quality_orange_4" } ,
		{ 15, "hero_circle_quality_orange_5" } ,
	};

	/// <summary>
	/// Item quality to frame sprite, keys 1 to 8; SetItem skips the border for quality 0, and
	/// SetReward uses key 7 for every currency-style reward.
	/// </summary>
	public static IDictionary<int, string> s_itemQualityBorders = new Dictionary<int, string>()
	{
		{ 1, "item_frame_white" } ,
		{ 2, "item_frame_green" } ,
		{ 3, "item_frame_blue" } ,
		{ 4, "item_frame_blue_uncommon" } ,
		{ 5, "item_frame_purple" } ,
		{ 6, "item_frame_purple_uncommon" } ,
		{ 7, "item_frame_orange" } ,
		{ 8, "item_frame_orange_uncommon" } ,
	};
	/// <summary>
	/// Same 1 to 8 keys as the item table, applied to fragment and hero-memory items in SetItem.
	/// </summary>
	public static IDictionary<int, string> s_fragmentQualityBorders = new Dictionary<int, string>()
	{
		{ 1, "fragment_frame_white" } ,
		{ 2, "fragment_frame_green" } ,
		{ 3, "fragment_frame_blue" } ,
		{ 4, "fragment_frame_blue_uncommon" } ,
		{ 5, "fragment_frame_purple" } ,
		{ 6, "fragment_frame_purple_uncommon" } ,
		{ 7, "fragment_frame_orange" } ,
		{ 8, "fragment_frame_orange_uncommon" } ,
	};

	/// <summary>
	/// Skill quality to border, keys 1 to 5, read by SetSkill from the quality config that
	/// SkillController returns.
	/// </summary>
	public static IDictionary<int, string> s_skillQualityBorders = new Dictionary<int, string>()
	{
		{ 1, "skill_quality_white" } ,
		{ 2, "skill_quality_green" } ,
		{ 3, "skill_quality_blue" } ,
		{ 4, "skill_quality_purple" } ,
		{ 5, "skill_quality_orange" } ,
	};

	/// <summary>
	/// Finding items reuse the skill border sprites: eight quality keys fold onto five sprites, so
	/// 3 and 4 share one sprite, as do 5 and 6, and 7 and 8.
	/// </summary>
	public static IDictionary<int, string> s_findingQualityBorders = new Dictionary<int, string>()
	{
		{ 1, "skill_quality_white" } ,
		{ 2, "skill_quality_green" } ,
		{ 3, "skill_quality_blue" } ,
		{ 4, "skill_quality_blue" } ,
		{ 5, "skill_quality_purple" } ,
		{ 6, "skill_quality_purple" } ,
		{ 7, "skill_quality_orange" } ,
		{ 8, "skill_quality_orange" } ,
	};

	/// <summary>
	/// Soul equipment star level to border; unlike the other tables it starts at key 0, so a zero
	/// star level still gets a border.
	/// </summary>
	public static IDictionary<int, string> s_soulEquipQualityBorders = new Dictionary<int, string>()
	{
		{ 0, "sequip_quality_gray" } ,
		{ 1, "sequip_quality_white" } ,
		{ 2, "sequip_quality_green" } ,
		{ 3, "sequip_quality_blue" } ,
		{ 4, "sequip_quality_purple" } ,
		{ 5, "sequip_quality_orange" } ,
	};

	/// <summary>
	/// Star sprite per enchant tier, keys 0 to 4, selected by SetSoulEquipEnchantLevel from the
	/// enchant level.
	/// </summary>
	public static IDictionary<int, string> s_soulEquipEnchatStar = new Dictionary<int, string>()
	{
		{ 0, "enchant_level_white" } ,
		{ 1, "enchant_level_green" } ,
		{ 2, "enchant_level_blue" } ,
		{ 3, "enchant_level_purple" } ,
		{ 4, "enchant_level_orange" } ,
	};

	/// <summary>
	/// Gray border sprites that SetGray(true) swaps in, one per mask type recorded by
	/// SetMaskTexture.
	/// </summary>
	public static string s_heroQualityBorderGray = "hero_quality_gray";
	public static string s_itemQualityBorderGray = "item_frame_gray";
	public static string s_fragmentQualityBorderGray = "fragment_frame_gray";
	public static string s_skillQualityBorderGray = "skill_quality_gray";
	public static string s_heroCircleBorderGray = "hero_circle_quality_gray";
	public static string s_sEquipQualityBorderGray = "sequip_quality_gray";

	/// <summary>
	/// Bit flags that change what Clear resets; only SKIP_TEXT is tested, with a bitwise AND.
	/// </summary>
	public enum CLEAR_FLAG
	{
		NONE = 0x0,
		SKIP_TEXT = 0x10,
	}

	/// <summary>
	/// When SKIP_TEXT is set, Clear leaves the children of "Text" as they are, so labels set
	/// earlier survive the next Set* call.
	/// </summary>
	private CLEAR_FLAG m_clearFlag;

	private GameObject m_iconGray;
	private GameObject m_icon;
	private GameObject m_border;
	/// <summary>
	/// Glow sprite widget created by StartGlow and kept for reuse; m_glowName is the sprite name it
	/// was built with.
	/// </summary>
	UIBasicSprite m_glow;
	string m_glowName;
	private UIButton m_button;
	private GameObject m_selected;


	private GameObject m_lbLbl;
	private GameObject m_rbLbl;
	private GameObject m_ltLbl;
	private GameObject m_rtLbl;
	private GameObject m_topLbl;
	private GameObject m_midLbl;
	private GameObject m_bottomLbl;
	private GameObject m_starLevel;
	private GameObject m_frontImg;

	private Dictionary<string, Texture> s_maskTexture = new Dictionary<string, Texture>();

	public XViewBox.CLEAR_FLAG clear_flag
	{
		get
		{
			return this.m_clearFlag;
		}
		set
		{
			this.m_clearFlag = value;
		}
	}
	/// <summary>
	/// Display switches read by the Set* methods at the time they run; they change nothing already
	/// shown.
	/// </summary>
	private bool m_showTip = true;
	private bool m_showCount = false;
	private bool m_showLevel = true;
	private string m_viewboxType;
	private bool m_showCanUseHero = false;
	/// <summary>
	/// Shared by all boxes: the box whose SetListener callback ran most recently, set just before
	/// that callback is invoked.
	/// </summary>
	public static XViewBox s_current = null;

	public bool showCanUseHero
	{
		get
		{
			return this.m_showCanUseHero;
		}
		set
		{
			this.m_showCanUseHero = value;
		}
	}
	/// <summary>
	/// Setting this removes press listeners already on the box, so a tip attached earlier stops at
	/// once; a new value takes effect at the next Set* call.
	/// </summary>
	public bool showTip
	{
		get
		{
			return this.m_showTip;
		}
		set
		{
			this.m_showTip = value;
			NGUIEx.ClearPressListener(base.gameObject);
		}
	}
	public bool showCount
	{
		get
		{
			return this.m_showCount;
		}
		set
		{
			this.m_showCount = value;
		}
	}
	public bool showLevel
	{
		get
		{
			return this.m_showLevel;
		}
		set
		{
			this.m_showLevel = value;
		}
	}

	/// <summary>
	/// Lazy lookup: the child is searched once and cached, and the Unity null comparison also
	/// treats a destroyed object as missing, so it is searched again.
	/// </summary>
	public GameObject selected
	{
		get
		{
			if (null != this.m_selected)
			{
				return this.m_selected;
			}

			// Stays null when the prefab has no "selected" child; SetSelected checks for that
			// case.
			this.m_selected = this.xSubObject("selected");
			return this.m_selected;
		}
	}

	/// <summary>
	/// Looked up by the name "Icon"; SetIcon, SetMaskTexture, SetGray and Clear use it without a
	/// null check, so every prefab needs that child.
	/// </summary>
	public GameObject icon
	{
		get
		{
			if (m_icon)
			{
				return m_icon;
			}

			this.m_icon = this.xSubObject("Icon");
			return this.m_icon;
		}
	}

	public GameObject border
	{
		get
		{
			if (null != this.m_border)
			{
				return this.m_border;
			}
			this.m_border = this.xSubObject("Border");
			return this.m_border;
		}
	}

	/// <summary>
	/// Taken from this object's own component, not from a child; SetListener, TriggerListener and
	/// ClearListener rely on it.
	/// </summary>
	public UIButton button
	{
		get
		{
			if (m_button)
			{
				return m_button;
			}
			this.m_button = base.GetComponent<UIButton>();
			return this.m_button;
		}
	}

	/// <summary>
	/// The four corner labels and their optional backgrounds follow the same caching pattern; the
	/// Set*Text methods show a background only when it exists.
	/// </summary>
	public GameObject lbLbl
	{
		get
		{
			if (null != this.m_lbLbl)
			{
				return this.m_lbLbl;
			}

			this.m_lbLbl = this.xSubObject("LbLbl");
			return this.m_lbLbl;
		}
	}


	private GameObject m_lbBg;

	public GameObject lbBg
	{
		get
		{
			if (null != this.m_lbBg)
			{
				return this.m_lbBg;
			}

			this.m_lbBg = this.xSubObject("LbBg");
			return this.m_lbBg;
		}
	}

	public GameObject ltLbl
	{
		get
		{
			if (null != this.m_ltLbl)
			{
				return this.m_ltLbl;
			}

			this.m_ltLbl = this.xSubObject("LtLbl");
			return this.m_ltLbl;
		}
	}

	private GameObject m_ltBg;

	public GameObject ltBg
	{
		get
		{
			if (null != this.m_ltBg)
			{
				return this.m_ltBg;
			}

			this.m_ltBg = this.xSubObject("LtBg");
			return this.m_ltBg;
		}
	}

	public GameObject rtLbl
	{
		get
		{
			if (null != this.m_rtLbl)
			{
				return this.m_rtLbl;
			}

			this.m_rtLbl = this.xSubObject("RtLbl");
			return this.m_rtLbl;
		}
	}
	private GameObject m_rtBg;

	public GameObject rtBg
	{
		get
		{
			if (null != this.m_rtBg)
			{
				return this.m_rtBg;
			}

			this.m_rtBg = this.xSubObject("RtBg");
			return this.m_rtBg;
		}
	}

	public GameObject rbLbl
	{
		get
		{
			if (null != this.m_rbLbl)
			{
				return this.m_rbLbl;
			}

			this.m_rbLbl = this.xSubObject("RbLbl");
			return this.m_rbLbl;
		}
	}

	private GameObject m_rbBg;

	public GameObject rbBg
	{
		get
		{
			if (null != this.m_rbBg)
			{
				return this.m_rbBg;
			}

			this.m_rbBg = this.xSubObject("RbBg");
			return this.m_rbBg;
		}
	}

	/// <summary>
	/// Top, middle and bottom labels each have an optional background, cached like the corner ones.
	/// </summary>
	private GameObject m_topLblBg;

	public GameObject topLblBg
	{
		get
		{
			if (null != this.m_topLblBg)
			{
				return this.m_topLblBg;
			}

			this.m_topLblBg = this.xSubObject("TopLblBg");
			return this.m_topLblBg;
		}
	}

	public GameObject topLbl
	{
		get
		{
			if (null != this.m_topLbl)
			{
				return this.m_topLbl;
			}

			this.m_topLbl = this.xSubObject("TopLbl");
			return this.m_topLbl;
		}
	}
	private GameObject m_midLblBg;

	public GameObject midLblBg
	{
		get
		{
			if (null != this.m_midLblBg)
			{
				return this.m_midLblBg;
			}

			this.m_midLblBg = this.xSubObject("MidLblBg");
			return this.m_midLblBg;
		}
	}

	public GameObject midLbl
	{
		get
		{
			if (null != this.m_midLbl)
			{
				return this.m_midLbl;
			}

			this.m_midLbl = this.xSubObject("MidLbl");
			return this.m_midLbl;
		}
	}

	private GameObject m_bottomLblBg;

	public GameObject bottomLblBg
	{
		get
		{
			if (null != this.m_bottomLblBg)
			{
				return this.m_bottomLblBg;
			}

			this.m_bottomLblBg = this.xSubObject("BottomLblBg");
			return this.m_bottomLblBg;
		}
	}

	public GameObject bottomLbl
	{
		get
		{
			if (null != this.m_bottomLbl)
			{
				return this.m_bottomLbl;
			}

			this.m_bottomLbl = this.xSubObject("BottomLbl");
			return this.m_bottomLbl;
		}
	}

	/// <summary>
	/// Used by Clear to hide the stars; SetStarLevel looks the child up by the same name.
	/// </summary>
	public GameObject starLevel
	{
		get
		{
			if (null != this.m_starLevel)
			{
				return this.m_starLevel;
			}

			this.m_starLevel = this.xSubObject("StarLevel");
			return this.m_starLevel;
		}
	}

	/// <summary>
	/// Overlay image above the icon, shared by SetLock and SetTick, so showing one replaces the
	/// other's sprite.
	/// </summary>
	public GameObject frontImg
	{
		get
		{
			if (null != this.m_frontImg)
			{
				return this.m_frontImg;
			}

			this.m_frontImg = this.xSubObject("FrontImg");
			return this.m_frontImg;
		}
	}

	/// <summary>
	/// Searched on every call rather than cached; a missing "point" child is ignored.
	/// </summary>
	public void SetGuidePoint(bool b)
	{
		var point = gameObject.FindSubObject("point");
		if (point != null)
		{
			point.SetActive(b);
		}
	}

	/// <summary>
	/// The callback receives the userdata captured here, and s_current is set first, so the handler
	/// can tell which box was clicked.
	/// </summary>
	public void SetListener(JsonTree userdata, UIEventCallback cb)
	{
		button.SetListener(() =>
		{
			s_current = this;
			cb(userdata);
		});
	}

	public void TriggerListener()
	{
		// Runs the button's onClick delegates directly, including a callback set by SetListener,
		// with no press or click on screen.
		EventDelegate.Execute(button.onClick);
	}

	public void ClearListener()
	{
		this.button.ClearListener();
		// Both the click callback and any tip press listener are removed; Clear calls this so a
		// reused box keeps no stale handlers.
		NGUIEx.ClearPressListener(base.gameObject);
	}

	/// <summary>
	/// Sets the sprite on this object and the button's normal sprite together, so the button
	/// doesn't switch back to an older sprite on hover or release.
	/// </summary>
	public void SetBg(string spriteName)
	{
		NGUIEx.SetSpriteName(gameObject.GetComponent<UISprite>(), spriteName);
		NGUIEx.SetButtonSpriteName(gameObject.GetComponent<UIButton>(), spriteName);
	}

	public void SetBorder(string spriteName)
	{
		border.SetActive(true);
		NGUIEx.SetSpriteName(border.GetComponent<UISprite>(), spriteName);
	}

	public void SetFrontImg(string spriteName)
	{
		if (!this.frontImg)
		{
			return;
		}
		this.frontImg.SetActive(true);
		this.frontImg.GetComponent<UISprite>().SetSpriteName(spriteName);
	}

	/// <summary>
	/// A null or empty name is ignored, so the icon keeps its state; Clear has already hidden it in
	/// the Set* paths, so a missing icon field leaves it hidden.
	/// </summary>
	public void SetIcon(string spriteName)
	{
		if (string.IsNullOrEmpty(spriteName))
		{
			return;
		}
		icon.SetActive(true);
		var xtm = icon.GetComponent<XTextureWithMask>();
		// The atlas is looked up from the sprite name through XStyleMgr before the sprite is drawn
		// as a masked texture.
		xtm.SetTextureBySpriteName(XStyleMgr.instance.GetAtlas(spriteName), spriteName);
	}

	public void ShowIcon(bool show)
	{
		if (null != icon)
		{
			icon.SetActive(show);
		}
	}

	/// <summary>
	/// Records the type for SetGray and picks the mask texture; an unknown type changes neither
	/// mask nor anything else but is still stored.
	/// </summary>
	public void SetMaskTexture(string type)
	{
		icon.SetActive(true);
		m_viewboxType = type;
		var xtm = icon.GetComponent<XTextureWithMask>();
		switch (type)
		{
			case "item":
				xtm.SetMaskTexture("texture/item_frame_mask");
				break;
			case "fragment":
			case "hero_memory":
				xtm.SetMaskTexture("texture/fragment_mask");
				break;
			case "hero":
				xtm.SetMaskTexture("texture/hero_mask");
				break;
			case "hero_circle":
				xtm.SetMaskTexture("texture/hero_circle_mask");
				break;
			case "finding":
				// don't need mask, it's a "front" style item.
				break;
			case "sequip":
				xtm.SetMaskTexture("texture/sequip_mask");
				break;
		}
	}

	/// <summary>
	/// Always turns the icon on; the border swaps to a gray sprite only for b true, a border active
	/// in the hierarchy and a recorded type, while false leaves the border sprite as it is until a
	/// Set* call sets it again.
	/// </summary>
	public void SetGray(bool b)
	{
		icon.SetActive(true);
		icon.GetComponent<XTextureWithMask>().SetGray(b);
		if (null != border && border.activeInHierarchy)
		{
			if (b)
			{
				var bs = border.GetComponentInChildren<UISprite>();
				// The type comes from the last SetMaskTexture call, so graying before any mask was
				// set matches no case and keeps the coloured border.
				switch (m_viewboxType)
				{
					case "item":
						NGUIEx.SetSpriteName(bs, s_itemQualityBorderGray);
						break;
					case "fragment":
					case "hero_memory":
						NGUIEx.SetSpriteName(bs, s_fragmentQualityBorderGray);
						break;
					case "hero":
						NGUIEx.SetSpriteName(bs, s_heroQualityBorderGray);
						break;
					case "hero_circle":
						NGUIEx.SetSpriteName(bs, s_heroCircleBorderGray);
						break;
					case "finding":
						NGUIEx.SetSpriteName(bs, s_skillQualityBorderGray);
						break;
					case "sequip":
						NGUIEx.SetSpriteName(bs, s_sEquipQualityBorderGray);
						break;
				}
			}
		}
	}

	/// <summary>
	/// Returns null when the prefab has no such label, so callers must check before styling the
	/// returned label.
	/// </summary>
	public UILabel SetLbText(string text)
	{
		if (!this.lbLbl)
		{
			return null;
		}

		if (null != this.lbBg)
		{
			this.lbBg.SetActive(true);
		}

		this.lbLbl.SetActive(true);
		var lb = this.lbLbl.GetComponent<UILabel>();
		lb.text = text;
		return lb;
	}

	public UILabel SetLtText(string text)
	{
		if (!this.ltLbl)
		{
			return null;
		}

		if (null != this.ltBg)
		{
			this.ltBg.SetActive(true);
		}

		this.ltLbl.SetActive(true);
		var lb = this.ltLbl.GetComponent<UILabel>();
		lb.text = text;
		return lb;
	}

	public UILabel SetRbText(string text)
	{
		if (!this.rbLbl)
		{
			return null;
		}

		if (null != this.rbBg)
		{
			this.rbBg.SetActive(true);
		}

		this.rbLbl.SetActive(true);
		var lb = this.rbLbl.GetComponent<UILabel>();
		lb.text = text;
		return lb;
	}

	public UILabel SetRtText(string text)
	{
		if (!this.rtLbl)
		{
			return null;
		}

		if (null != this.rtBg)
		{
			this.rtBg.SetActive(true);
		}

		this.rtLbl.SetActive(true);
		var lb = this.rtLbl.GetComponent<UILabel>();
		lb.text = text;
		return lb;
	}

	/// <summary>
	/// The top, middle and bottom variants work like the corner ones: show the optional background,
	/// show the label, set its text.
	/// </summary>
	public UILabel SetTopText(string text)
	{
		if (!this.topLbl)
		{
			return null;
		}

		if (null != this.topLblBg)
		{
			this.m_topLblBg.SetActive(true);
		}

		this.topLbl.SetActive(true);
		var lb = this.topLbl.GetComponent<UILabel>();
		lb.text = text;
		return lb;
	}

	public UILabel SetMidText(string text)
	{
		if (!this.midLbl)
		{
			return null;
		}

		if (null != this.midLblBg)
		{
			this.midLblBg.SetActive(true);
		}

		this.midLbl.SetActive(true);
		var lb = this.midLbl.GetComponent<UILabel>();
		lb.text = text;
		return lb;
	}

	public UILabel SetBottomText(string text)
	{
		if (!this.bottomLbl)
		{
			return null;
		}

		if (null != this.bottomLblBg)
		{
			this.bottomLblBg.SetActive(true);
		}

		this.bottomLbl.SetActive(true);
		var lb = this.bottomLbl.GetComponent<UILabel>();
		lb.text = text;
		return lb;
	}

	/// <summary>
	/// The overload with a background sprite name returns nothing, and it looks the background up
	/// by name instead of using the cached getter; the prefab must hold it.
	/// </summary>
	public void SetLbText(string text, string bgName)
	{
		if (!this.lbLbl)
		{
			return;
		}

		this.lbLbl.SetActive(true);
		this.xSubObject("LbBg").SetActive(true);
		this.lbLbl.GetComponent<UILabel>().text = text;
		this.xWidget<UISprite>("LbBg").SetSpriteName(bgName);
	}

	public void SetLtText(string text, string bgName)
	{
		if (!this.ltLbl)
		{
			return;
		}

		this.ltLbl.SetActive(true);
		this.xSubObject("LtBg").SetActive(true);
		this.ltLbl.GetComponent<UILabel>().text = text;
		this.xWidget<UISprite>("LtBg").SetSpriteName(bgName);
	}

	public void SetRbText(string text, string bgName)
	{
		if (!this.rbLbl)
		{
			return;
		}

		this.rbLbl.SetActive(true);
		this.xSubObject("RbBg").SetActive(true);
		this.rbLbl.GetComponent<UILabel>().text = text;
		this.xWidget<UISprite>("RbBg").SetSpriteName(bgName);
	}

	public void SetRtText(string text, string bgName)
	{
		if (!this.rtLbl)
		{
			return;
		}

		this.rtLbl.SetActive(true);
		this.xSubObject("RtBg").SetActive(true);
		this.rtLbl.GetComponent<UILabel>().text = text;
		this.xWidget<UISprite>("RtBg").SetSpriteName(bgName);
	}
	/// <summary>
	/// The corner images all work alike: a missing child ends the call, otherwise it is shown and
	/// its sprite set.
	/// </summary>
	public void SetLtImg(string name)
	{
		var go = this.xSubObject("LtImg");
		if (!go)
		{
			return;
		}

		go.SetActive(true);
		var sprite = go.GetComponent<UISprite>();
		sprite.SetSpriteName(name);
	}

	public void SetRtImg(string name)
	{
		var go = this.xSubObject("RtImg");
		if (!go)
		{
			return;
		}

		go.SetActive(true);
		var sprite = go.GetComponent<UISprite>();
		sprite.SetSpriteName(name);
	}


	public void SetLbImg(string name)
	{
		GameObject go = this.xSubObject("LbImg");
		if (!go)
		{
			return;
		}

		go.SetActive(true);
		var sprite = this.xWidget<UISprite>("LbImg");
		sprite.SetSpriteName(name);
	}

	public void SetRbImg(string name)
	{
		GameObject go = this.xSubObject("RbImg");
		if (!go)
		{
			return;
		}

		go.SetActive(true);
		var sprite = this.xWidget<UISprite>("RbImg");
		sprite.SetSpriteName(name);
	}

	/// <summary>
	/// Reads UIButton from this object with no cache or null check; Clear calls it with true, so a
	/// reused box is always clickable again.
	/// </summary>
	public void SetEnable(bool b)
	{
		GetComponent<UIButton>().isEnabled = b;
	}

	public void SetStarLevel( int n )
	{
		this.SetStarLevel( n, null );
	}

	/// <summary>
	/// A null or empty sprite name keeps the star sprite XStarLevel already has and changes only
	/// the count.
	/// </summary>
	public void SetStarLevel( int n, string starSpriteName )
	{
		GameObject go = this.xSubObject( "StarLevel" );
		if ( !go )
		{
			return;
		}

		go.SetActive(true);
		XStarLevel sl = go.GetComponentInChildren<XStarLevel>();
		if (!string.IsNullOrEmpty(starSpriteName))
		{
			sl.SetStarSpriteName( starSpriteName );
		}
		sl.SetStarLevel( n );
	}

	/// <summary>
	/// Puts the box back to a blank state; every Set* entry point except the small toggles calls it
	/// first, so that parts from an earlier use don't remain.
	/// </summary>
	public void Clear()
	{
		SetBg("item_bg");
		// SetGray(false) turns the icon on, and the icon is hidden a few lines later; the gray
		// state is dropped either way.
		SetGray(false);

		this.border.SetActive(false);
		this.icon.SetActive(false);

		if (null != this.frontImg)
		{
			this.frontImg.SetActive(false);
		}

		// With SKIP_TEXT unset, for example clear_flag NONE (0x0), 0x0 AND 0x10 is zero and every
		// child of "Text" is hidden.
		if ((m_clearFlag & CLEAR_FLAG.SKIP_TEXT) == 0)
		{
			var text = this.xSubObject("Text");
			if (null != text)
			{
				var objs = text.GetSubObjects();
				foreach(var o in objs)
				{
					o.SetActive(false);
				}
			}
		}

		if ( null != this.starLevel )
		{
			this.starLevel.SetActive( false );
		}

		// All children of "Img" are hidden every time; no flag keeps them.
		var img = this.xSubObject("Img");
		if (null != img)
		{
			var objs = img.GetSubObjects();
			foreach (var o in objs)
			{
				o.SetActive(false);
			}
		}

		this.SetEnable(true);
		EndCD();
		EndGlow();

		// Selection and listeners are reset last, so a Set* method that attaches a press listener
		// after Clear is not removed again.
		SetSelected(false);
		ClearListener();
	}

	public void SetItem(string itemID)
	{
		// Shows a count of 1, which appears only when showCount is true.
		SetItem(itemID, 1);
	}

	public void SetItem(string itemID, int count)
	{
		// Wraps the config row as prototype next to a count, so one JsonTree carries both for
		// SetItem.
		JsonTree item = new JsonTree();
		item.SetInt("count", count);
		item.prototype = ConfigManager.GetConfig("item", itemID);
		SetItem(item);
	}

	public void SetItem(JsonTree item)
	{
		// A box deactivated by the caller is switched back on before it is filled.
		if (!this.gameObject.activeSelf)
		{
			gameObject.SetActive(true);
		}
		Clear();

		this.SetIcon(item.GetString("icon"));

		var type = item.GetEnum<ITEM_TYPE>("type");
		if (type == ITEM_TYPE.HERO_MEMORY)
		{
			this.SetLtImg("hero_stone");
		}

		if (type == ITEM_TYPE.FRAGMENT)
		{
			this.SetLtImg("Icon_Fragment");
		}

		int quality = item.GetInt("quality");
		// Quality 0 means no border; any nonzero quality outside the table's keys throws when the
		// border is looked up.
		if (type == ITEM_TYPE.FRAGMENT || type == ITEM_TYPE.HERO_MEMORY)
		{
			if (quality != 0)
			{
				this.SetBorder(s_fragmentQualityBorders[quality]);
			}
			// 这里是知道 MaskTexture 和具体的 border 有关系，目前写死
			this.SetMaskTexture("fragment");
			// 背景色不一样
			this.SetBg("fragment_bg");
		}
		else if (type == ITEM_TYPE.FINDING)
		{
			if (quality != 0)
			{
				this.SetBorder(s_findingQualityBorders[quality]);
			}
			this.SetMaskTexture("finding");
			this.SetBg("item_bg");
		}
		else
		{
			if (quality != 0)
			{
				this.SetBorder(s_itemQualityBorders[quality]);
			}
			this.SetMaskTexture("item");
			this.SetBg("item_bg");
		}

		// 物品数量
		if (this.m_showCount)
		{
			// Counts of zero or less show nothing, so an empty stack leaves the bottom-right
			// corner blank.
			var c = item.GetInt("count");
			if (c > 0)
			{
				SetRbText(c.ToString());
			}
		}

		if (this.m_showCanUseHero)
		{
			// The guide point is shown only when the main actor's soul equipment controller
			// returns at least one hero for this item id.
			var list = GlobalManager.main_actor.GetSoulEquipController().GetItemCanOnEquipHeroList(item.GetString("id"));
			SetGuidePoint(list!=null && list.Count>0);
		}

		if(this.m_showTip)
		{
			// Hero memories open an output screen on press and do nothing on release; other items
			// show a tip while pressed and close it on release.
			if (type == ITEM_TYPE.HERO_MEMORY)
			{
				NGUIEx.SetPressListener(base.gameObject, (GameObject go, bool pressed) =>
				{
					if (pressed)
					{
						UIItemOutput.ShowItemOutputUI(item);
					}
				});

			}
			else
			{
				NGUIEx.SetPressListener(base.gameObject, (GameObject go, bool pressed) =>
				{
					if (pressed)
					{
						UITip.ShowItemTip(item, m_showCanUseHero);
					}
					else
					{
						UITip.Close();
					}
				});
			}
		}
	}

	public void SetLock(bool b)
	{
		if (b)
		{
			SetFrontImg("Icon_Lock2");
		}
		else
		{
			// Hides by name and doesn't go through the cached frontImg; SetTick(false) hides the
			// same object.
			this.xSubObject("FrontImg").SetActive(false);
		}
	}

	public void SetRTPlus(bool b)
	{
		if (b)
		{
			SetRtImg("Button_Plus_3");
		}
		else
		{
			// SetRTPlus and SetRTPlusGray share the RtImg child, so false from either one hides
			// the plus sign whichever sprite it showed.
			this.xSubObject("RtImg").SetActive(false);
		}
	}

	public void SetRTPlusGray(bool b)
	{
		if (b)
		{
			SetRtImg("Button_Plus_3_Gray");
		}
		else
		{
			this.xSubObject("RtImg").SetActive(false);
		}
	}

	public void SetTick(bool b)
	{
		if (b)
		{
			SetFrontImg("icon_tick");
		}
		else
		{
			this.xSubObject("FrontImg").SetActive(false);
		}
	}

	public void SetSkill(JsonTree skill)
	{
		Clear();
		this.SetIcon(skill.GetString("icon"));
		this.SetBg("skill_vb_bg");
		// Skills use the "finding" type, which sets no mask, and SetGray turns their border to the
		// skill gray sprite.
		this.SetMaskTexture("finding");

		var q = SkillController.GetSkillQualityConfig(skill);
		this.SetBorder(s_skillQualityBorders[q.GetInt("quality")]);

		if (m_showTip)
		{
			NGUIEx.SetPressListener(base.gameObject, (GameObject go, bool pressed) =>
			{
				if (pressed)
				{
					UITip.ShowSkillTip(skill);
				}
				else
				{
					UITip.Close();
				}
			});
		}
	}

	/// <summary>
	/// 英雄或者怪物的 ViewBox
	/// </summary>
	/// <param name="hero">伙伴|怪物</param>
	public void SetHero(JsonTree hero)
	{
		Clear();
		this.SetIcon(hero.GetString("icon"));
		this.SetBg("hero_quality_white_1");
		int quality = hero.GetInt("quality");
		if (quality != 0)
		{
			// A nonzero quality is not a key by itself: the border key comes from
			// MemoryController.GetQualitySN; with quality 0 the quality_level_show field is used
			// instead, defaulting to 1.
			this.SetBorder(s_heroQualityBorders[MemoryController.GetQualitySN(hero)]);
		}
		else
		{
			int quality_show = hero.GetInt("quality_level_show", 1);
			this.SetBorder(s_heroQualityBorders[quality_show]);
		}


		int level = hero.GetInt("level");
		// A level of 0 or showLevel false leaves the level label hidden; the same level is passed
		// to the hero tip.
		if (level != 0 && this.showLevel)
		{
			SetRbText(level.ToString());
		}

		SetMaskTexture("hero");

		if (m_showTip)
		{
			NGUIEx.SetPressListener(base.gameObject, (GameObject go, bool pressed) =>
			{
				if (pressed)
				{
					UITip.ShowHeroTip(hero, level);
				}
				else
				{
					UITip.Close();
				}
			});
		}
	}

	/// <summary>
	/// Placeholder for a hero not yet known: fixed icon and the lowest quality border, with no tip
	/// or level.
	/// </summary>
	public void SetUnknownHero()
	{
		Clear();
		SetIcon("Tip_Icon_New_Hero");
		SetBg("hero_quality_white_1");
		this.SetBorder(s_heroQualityBorders[1]);
	}

	public void SetHeroCircle(JsonTree hero)
	{
		Clear();
		string icon = hero.GetString("icon");
		this.SetIcon(icon);
		this.SetBg("hero_circle_vb_bg");

		int quality = hero.GetInt("quality");
		// With quality 0 no border is shown here, unlike SetHero, which falls back to
		// quality_level_show.
		if (quality != 0)
		{
			this.SetBorder(s_heroQualityCircleBorders[MemoryController.GetQualitySN(hero)]);
		}

		int level = hero.GetInt("level");
		// The level is shown whenever it is nonzero; showLevel is not checked in this method.
		if (level != 0)
		{
			SetRbText(level.ToString());
		}

		SetMaskTexture("hero_circle");

		if (m_showTip)
		{
			NGUIEx.SetPressListener(base.gameObject, (GameObject go, bool pressed) =>
			{
				if (pressed)
				{
					UITip.ShowHeroTip(hero, level);
				}
				else
				{
					UITip.Close();
				}
			});
		}
	}

	public void SetActor(JsonTree actor)
	{
		Clear();
		// The actor's nobility value is used as a key into the "nobility" config, and the icon
		// comes from that config entry.
		string nobility = actor.GetString("arena.nobility");
		JsonTree nobilityInfo = ConfigManager.GetConfig("nobility", nobility);
		SetIcon( nobilityInfo.GetString("icon") );
		SetRbText("Lv " + actor.GetString("level"));
	}

	public void SetMainActor(GameObject actor)
	{
		Clear();
		// The actor's properties are read as a JsonTree through its prop controller, then handled
		// like SetActor(JsonTree) but with no level label.
		JsonTree actor_jsontree = actor.GetPropController().__GetJsonTree();
		string nobility = actor_jsontree.GetString("arena.nobility");
		JsonTree nobilityInfo = ConfigManager.GetConfig("nobility", nobility);
		SetIcon(nobilityInfo.GetString("icon"));
	}

	public void SetActor(GameObject actor)
	{
		Clear();
		JsonTree actor_jsontree = actor.GetPropController().__GetJsonTree();
		string nobility = actor_jsontree.GetString("arena.nobility");
		JsonTree nobilityInfo = ConfigManager.GetConfig("nobility", nobility);
		SetIcon(nobilityInfo.GetString("icon"));
		SetRbText("Lv " + actor_jsontree.GetString("level"));
	}
	/// <summary>
	/// 启动倒计时。
	/// </summary>
	/// <param name="seconds"></param>
	/// <param name="mode"></param>
	public void StartCD(int seconds, XCountdown.MODE mode)
	{
		// The "cd" child must exist, as it is used with no null check; when the countdown ends,
		// its callback calls EndCD, which hides it.
		this.xSubObject("cd").SetActive(true);
		this.xWidget<XCountdown>("cd").StartCountdown(seconds, mode, () =>
			{
				EndCD();
			});
	}

	public void EndCD()
	{
		var go = xSubObject("cd");
		// Stops the countdown only when "cd" exists and is active, so Clear may call it on boxes
		// that have no countdown.
		if (go && go.activeInHierarchy)
		{
			go.GetComponentInChildren<XCountdown>().StopCountDown();
			go.SetActive(false);
		}
	}

	public void SetMonster(JsonTree monster, int level)
	{
		// No mask or background is set here, so the monster keeps the item_bg from Clear and the
		// mask type from the previous use of the box.
		Clear();
		SetIcon(monster.GetString("icon"));

		int quality = monster.GetInt("quality");
		if (quality != 0)
		{
			this.SetBorder(s_heroQualityBorders[MemoryController.GetQualitySN(monster)]);
		}else
		{
			this.SetBorder(s_heroQualityBorders[1]);
		}

		// A level of 0 is replaced by the monster's own level, defaulting to 1; the tip closure
		// reads this updated value.
		if (level == 0)
		{
			level = monster.GetInt("level", 1);
		}
		// NOTE - 如果怪物是 boss 类型的，请显示 boss 在边框
		if (monster.GetString("monster_type") == "boss")
		{
			SetBottomText("BOSS");
		}

		if (m_showTip)
		{
			NGUIEx.SetPressListener(base.gameObject, (GameObject go, bool pressed) =>
			{
				if (pressed)
				{
					UITip.ShowHeroTip(monster, level);
				}
				else
				{
					UITip.Close();
				}
			});
		}
	}

	public void SetSoulEquip(JsonTree sEquip, bool showEnchantLevel = false, int customStarLevel = -1)
	{
		Clear();
		this.SetIcon(sEquip.GetString("icon"));
		SetMaskTexture("sequip");
		if (showEnchantLevel)
		{
			SetSoulEquipEnchantLevel(sEquip.GetInt("enchant_level"));
		}
		this.SetBg("sequip_bg");

		int starLevel = sEquip.GetInt("star_level");

		// -1 means "use the config's star level"; any other value replaces it, for the border and
		// for the tip.
		if (customStarLevel != -1)
		{
			starLevel = customStarLevel;
		}

		// Star levels 0 to 5 have borders; values outside that range throw here.
		this.SetBorder(s_soulEquipQualityBorders[starLevel]);

		if (m_showTip)
		{
			NGUIEx.SetPressListener(base.gameObject, (GameObject go, bool pressed) =>
			{
				if (pressed)
				{
					UITip.ShowSoulEquipTip(sEquip, starLevel);
				}
				else
				{
					UITip.Close();
				}
			});
		}
	}

	public void SetSoulEquipStarLevel(int starLevel)
	{
		this.SetBorder(s_soulEquipQualityBorders[starLevel]);
	}

	public void SetSoulEquipEnchantLevel(int enchantLevel)
	{
		// Five enchant levels per tier, counted from 1: enchantLevel 7 gives (7 - 1) / 5 = 1 and
		// count 7 - 5 = 2, two stars in the tier-1 sprite; 5 gives tier 0 with 5 stars; 0 gives
		// (-1) / 5 = 0 by truncation and count 0.
		int starLevel = Mathf.Max(0, (enchantLevel - 1) / 5);
		int count = enchantLevel - 5 * starLevel;
		// Tier keys run 0 to 4, so levels up to 25 work; 26 gives tier 5 and the lookup throws.
		this.SetStarLevel(count, s_soulEquipEnchatStar[starLevel]);
	}

	public void SetReward(JsonTree cfg)
	{
		this.Clear();
		this.SetBg("item_bg");
		this.SetMaskTexture("item");

		// 钻石
		int diamond = cfg.GetInt( "diamond" );
		// 物品
		List<string> item_list = cfg.GetStringList( "item_list" );
		// The first matching field wins: an item list, then diamond, stamina, energy, honor,
		// e_medal, money, exp; a reward with diamond 50 and money 1000 shows only the diamond
		// icon.
		if ( item_list.Count != 0 )
		{
			// SetItem clears the box again and sets its own background, mask and item tip,
			// replacing the setup done above.
			this.SetItem(item_list[0]);
			return;
		}
		
		if ( diamond != 0 )
		{
			this.SetIcon("i-301");
			// Currency-style rewards all use item border key 7 and get no press tip.
			this.SetBorder(s_itemQualityBorders[7]);
			return;
		}

		int vit = cfg.GetInt( "stamina" );
		if ( vit != 0 )
		{
			this.SetIcon("i-311");
			this.SetBorder(s_itemQualityBorders[7]);
			return;
		}

		int energy = cfg.GetInt("energy");
		if (energy != 0)
		{
			this.SetIcon("icon_energy");
			this.SetBorder(s_itemQualityBorders[7]);
			return;
		}

		int honor = cfg.GetInt( "honor" );
		if ( honor != 0 )
		{
			this.SetIcon("arena_honor");
			this.SetBorder(s_itemQualityBorders[7]);
			return;
		}

		int e_medal = cfg.GetInt( "e_medal" );
		if ( e_medal != 0 )
		{
			this.SetIcon("icon_adventure_medal");
			this.SetBorder(s_itemQualityBorders[7]);
			return;
		}

		int money = cfg.GetInt( "money" );
		if ( money != 0 )
		{
			this.SetIcon("icon_jinbi1");
			this.SetBorder(s_itemQualityBorders[7]);
			return;
		}

		int exp = cfg.GetInt( "exp" );
		if ( exp != 0 )
		{
			this.SetIcon("EXP");
			this.SetBorder(s_itemQualityBorders[7]);
			return;
		}
	}

	public void StartGlow(string glow_effect)
	{
		// The sprite is rebuilt only when the effect name changes; the old glow widget is
		// destroyed first, and the new one is placed one depth above the box's widgets so it draws
		// on top.
		if (m_glowName != glow_effect)
		{
			if (m_glow)
			{
				UnityEngine.Object.Destroy(m_glow);
			}
			m_glowName = glow_effect;
			m_glow = XStyleMgr.instance.AddWidget<UISprite>(gameObject, glow_effect);
			m_glow.depth = NGUITools.CalculateNextDepth(gameObject);
		}
		// Reusing the same name only shows the existing widget again, after EndGlow hid it.
		m_glow.gameObject.SetActive(true);
	}

	public void EndGlow()
	{
		if (m_glow)
		{
			m_glow.gameObject.SetActive(false);
		}
	}

	public void SetSelected(bool b)
	{
		if (b)
		{
			// Prefabs with no "selected" child make both branches do nothing.
			if (this.selected != null)
			{
				this.selected.SetActive(true);
			}
		}
		else
		{
			if (this.selected != null)
			{
				this.selected.SetActive(false);
			}
		}
	}

	public static string GetHeroQualityBorder(int index)
	{
		// Values above the table size are clamped, so 20 returns the key 15 sprite; 0 and
		// negatives are not clamped and throw.
		if (index > s_heroQualityBorders.Count)
		{
			index = s_heroQualityBorders.Count;
		}
		return s_heroQualityBorders[index];
	}

	/// <summary>
	/// These getters do no range checks; a quality that is not a key throws KeyNotFoundException.
	/// </summary>
	public static string GetItemQualityBorder(int quality)
	{
		return s_itemQualityBorders[quality];
	}

	public static string GetFragmentQualityBorder(int quality)
	{
		return s_fragmentQualityBorders[quality];
	}

	public static string GetSoulEquipQualityBorder(int star_level)
	{
		return s_soulEquipQualityBorders[star_level];
	}

	public static string GetSkillQualityBoder(int quality)
	{
		return s_skillQualityBorders[quality];
	}
}
