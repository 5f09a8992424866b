using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Builder-style panel that stacks child widgets along one axis and sizes them from CSS-like
/// configuration; Layout() must be called after adding children, since the Add methods only record
/// them.
/// </summary>
public class XLayout : UIWidget
{
	public enum Direction
	{
		Horizontal,
		Vertical,
	}

	public XLayout.Direction dir
	{
		get
		{
			return this.m_dir;
		}
		set
		{
			this.m_dir = value;
		}
	}

	/// <summary>
	/// Resets the size to the widget minimum so an earlier size does not carry into the next Layout
	/// pass.
	/// </summary>
	public void Init(XLayout.Direction dir)
	{
		this.m_dir = dir;
		this.width = this.minWidth;
		this.height = this.minHeight;
	}

	public XLayout SetAlign(UIWidget.Pivot align)
	{
		this.m_align = new UIWidget.Pivot?(align);
		return this;
	}

	public XLayout AddVertical()
	{
		XLayout result = this.AddLayout(XLayout.Direction.Vertical);
		return result;
	}

	public XLayout AddHorizontal()
	{
		XLayout result = this.AddLayout(XLayout.Direction.Horizontal);
		return result;
	}

	/// <summary>
	/// Nested layouts share this game object as parent and are laid out recursively as ordinary
	/// children.
	/// </summary>
	public XLayout AddLayout(XLayout.Direction dir)
	{
		XLayout xlayout = NGUITools.AddWidget<XLayout>(base.gameObject);
		xlayout.Init(dir);
		this.m_children.Add(xlayout);
		return xlayout;
	}

	/// <summary>
	/// When the style yields no label, widget is null and nothing is recorded, so callers must
	/// check the out value.
	/// </summary>
	public XLayout AddText(string text, out UILabel widget)
	{
		widget = XStyleMgr.instance.AddWidget<UILabel>(base.gameObject, this.lbl_style);
		if (widget == null)
		{
			return this;
		}
		widget.text = this.__AddBBCode(text);
		this.__AddWidget(widget);
		return this;
	}

	/// <summary>
	/// The colour stays set for every following text until EndColor clears it.
	/// </summary>
	public XLayout BeginColor(string clr)
	{
		this.m_textColor = new Color?(XColorTable.NameToColor(clr));
		return this;
	}

	public void EndColor()
	{
		this.m_textColor = null;
	}

	public XLayout AddText(string text)
	{
		UILabel result;
		return this.AddText(text, out result);
	}

	public XLayout AddTextKey(string text, out UILabel widget)
	{
		widget = XStyleMgr.instance.AddWidget<UILabel>(base.gameObject, this.lbl_style);
		if (widget == null)
		{
			return this;
		}
		widget.text = this.__AddBBCode(Localization.Get(text));
		this.__AddWidget(widget);
		return this;
	}

	public XLayout AddTextKey(string text)
	{
		UILabel result;
		return this.AddTextKey(text, out result);
	}

	/// <summary>
	/// A colour from "text_color" is stored in m_textColor, so it sticks to later texts even if the
	/// CSS changes; the text is wrapped in a colour BBCode and closed with "[-]".
	/// </summary>
	private string __AddBBCode(string text)
	{
		string text2 = this.css.GetString("text_color");
		if (!this.m_textColor.HasValue && !string.IsNullOrEmpty(text2))
		{
			this.m_textColor = new Color?(XColorTable.NameToColor(text2));
		}
		if (this.m_textColor.HasValue)
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append(XColorTable.ColorToBBCode(this.m_textColor.Value));
			stringBuilder.Append(text);
			stringBuilder.Append("[-]");
			return stringBuilder.ToString();
		}
		return text;
	}

	public XLayout AddAtlasSprite(string name)
	{
		UISprite uisprite;
		return this.AddAtlasSprite(name, out uisprite);
	}

	public XLayout AddAtlasSprite(string name, out UISprite sprite)
	{
		sprite = NGUITools.AddSprite(base.gameObject, XStyleMgr.instance.GetAtlas(name), name);
		if (sprite)
		{
			this.__AddWidget(sprite);
		}
		return this;
	}

	public XLayout AddSprite(string name, out UISprite sprite)
	{
		sprite = XStyleMgr.instance.AddWidget<UISprite>(base.gameObject, name);
		if (sprite)
		{
			this.__AddWidget(sprite);
		}
		return this;
	}

	public XLayout AddSprite(string name)
	{
		UISprite uisprite;
		return this.AddSprite(name, out uisprite);
	}

	public XLayout AddWidget(string widget_style, out UIWidget widget)
	{
		widget = XStyleMgr.instance.AddWidget<UIWidget>(base.gameObject, this.css.GetString(widget_style));
		if (widget == null)
		{
			return this;
		}
		this.__AddWidget(widget);
		return this;
	}

	/// <summary>
	/// Assumes the styled widget exists and carries XViewboxList; a null widget throws here.
	/// </summary>
	public XLayout AddViewboxList(string widget_style, out XViewboxList list)
	{
		UIWidget widget;
		this.AddWidget(widget_style, out widget);
		list = widget.GetComponent<XViewboxList>();
		return this;
	}

	/// <summary>
	/// The text is a localization key, not literal text.
	/// </summary>
	public XLayout AddButton(string text, out UIButton btn)
	{
		btn = XStyleMgr.instance.AddWidget<UIButton>(base.gameObject, this.btn_style);
		if (btn == null)
		{
			return this;
		}
		btn.SetTextKey(text);
		this.__AddWidget(btn.GetComponent<UIWidget>());
		return this;
	}

	public XLayout AddButton(string text, EventDelegate.Callback cb)
	{
		UIButton uibutton;
		this.AddButton(text, out uibutton);
		if (uibutton)
		{
			uibutton.SetListener(cb);
		}
		return this;
	}

	private void __AddWidget(UIWidget widget)
	{
		this.m_children.Add(widget);
	}

	public void Layout()
	{
		this.__Layout();
		UIMgr.AdjustDepthRecursive(base.gameObject, true, 0);
	}

	/// <summary>
	/// Children are laid out first so nested layouts report their final size before this one sums
	/// them.
	/// </summary>
	private void __Layout()
	{
		Vector2 zero = Vector2.zero;
		foreach (UIWidget uiwidget in this.m_children)
		{
			XLayout xlayout = uiwidget as XLayout;
			if (xlayout)
			{
				xlayout.__Layout();
			}
			UILabel uilabel = uiwidget as UILabel;
			if (uilabel != null)
			{
				uilabel.pivot = this.align;
				if (this.font_size > 0)
				{
					uilabel.fontSize = this.font_size;
				}
			}
			// Horizontal sums widths and takes the tallest height; vertical does the reverse.
			// Example: children 100x20 and 50x40 in a row give 150x40 before clamping.
			if (this.auto_adjust_size)
			{
				uiwidget.width = (int)Mathf.Min((float)uiwidget.width, this.max_size.x);
				uiwidget.height = (int)Math.Min((float)uiwidget.height, this.max_size.y);
				if (uilabel != null)
				{
					uilabel.overflowMethod = UILabel.Overflow.ShrinkContent;
				}
				if (this.m_dir == XLayout.Direction.Horizontal)
				{
					zero.x += (float)uiwidget.width;
					zero.y = Mathf.Max(zero.y, (float)uiwidget.height);
				}
				else
				{
					zero.x = Mathf.Max(zero.x, (float)uiwidget.width);
					zero.y += (float)uiwidget.height;
				}
			}
			// Widening to min_size runs after the sum, so that growth is not counted in this
			// layout's own size.
			if (this.adjust_widget)
			{
				uiwidget.width = (int)Mathf.Max((float)uiwidget.width, this.min_size.x);
				uiwidget.height = (int)Math.Max((float)uiwidget.height, this.min_size.y);
			}
		}
		// The summed size is clamped between min_size and max_size; without auto_adjust_size the
		// layout keeps its current size.
		if (this.auto_adjust_size)
		{
			zero = Vector2.Max(this.min_size, zero);
			zero = Vector2.Min(this.max_size, zero);
			this.width = (int)zero.x;
			this.height = (int)zero.y;
		}
		// The background is stretched only after the final size is known, before children are
		// positioned.
		if (this.m_bk_sprite)
		{
			this.m_bk_sprite.width = this.width;
			this.m_bk_sprite.height = this.height;
		}
		if (this.m_dir == XLayout.Direction.Horizontal)
		{
			UIGridEx.RowLayout(this, this.m_children, true, this.padding, this.margin, this.align, false);
		}
		else
		{
			UIGridEx.RowLayout(this, this.m_children, false, this.padding, this.margin, this.align, false);
		}
	}

	/// <summary>
	/// Destroys every recorded child, nested layouts included.
	/// </summary>
	public void Clear()
	{
		foreach (UIWidget uiwidget in this.m_children)
		{
			UnityEngine.Object.Destroy(uiwidget.gameObject);
		}
		this.m_children.Clear();
	}

	/// <summary>
	/// Chains the tagged CSS to the parent layout's CSS, or to "default", so missing keys fall
	/// back; this depends on the parent existing when the tag is set.
	/// </summary>
	public XLayout SetCSSTag(string tag)
	{
		this.m_cssTag = tag;
		this.m_css = XStyleMgr.instance.GetCSS(this.m_cssTag);
		if (this.m_css != null)
		{
			if (this.parentLayout)
			{
				this.m_css.prototype = this.parentLayout.css;
			}
			else
			{
				this.m_css.prototype = XStyleMgr.instance.GetCSS("default");
			}
		}
		return this;
	}

	public XLayout parentLayout
	{
		get
		{
			return NGUITools.FindInParents<XLayout>(base.transform.parent);
		}
	}

	/// <summary>
	/// Lookup order: own CSS, then the nearest parent layout, then "default".
	/// </summary>
	public JsonTree css
	{
		get
		{
			if (this.m_css != null)
			{
				return this.m_css;
			}
			if (this.parentLayout)
			{
				return this.parentLayout.css;
			}
			return XStyleMgr.instance.GetCSS("default");
		}
	}

	public Vector2 min_size
	{
		get
		{
			if (this.m_minSize.HasValue)
			{
				return this.m_minSize.Value;
			}
			return new Vector2((float)this.css.GetInt("min_width", 0), (float)this.css.GetInt("min_height", 0));
		}
	}

	/// <summary>
	/// Missing limits default to int.MaxValue, so there is no cap.
	/// </summary>
	public Vector2 max_size
	{
		get
		{
			return new Vector2((float)this.css.GetInt("max_width", 2147483647), (float)this.css.GetInt("max_height", 2147483647));
		}
	}

	public string lbl_style
	{
		get
		{
			return this.css.GetString("lbl_style");
		}
	}

	public int font_size
	{
		get
		{
			return this.css.GetInt("font_size");
		}
	}

	public string btn_style
	{
		get
		{
			return this.css.GetString("btn_style");
		}
	}

	public bool auto_adjust_size
	{
		get
		{
			if (this.m_autoAdjustSize != null)
			{
				return this.m_autoAdjustSize.Value;
			}
			return this.css.GetBool("auto_adjust_size", true);
		}
		set
		{
			this.m_autoAdjustSize = new bool?(value);
		}
	}

	public bool adjust_widget
	{
		get
		{
			if (this.m_adjustWidget != null)
			{
				return this.m_adjustWidget.Value;
			}
			return this.css.GetBool("adjust_widget", false);
		}
		set
		{
			this.m_adjustWidget = new bool?(value);
		}
	}

	/// <summary>
	/// The CSS value is parsed case-insensitively as a Pivot name; an unknown name throws from
	/// Enum.Parse.
	/// </summary>
	public UIWidget.Pivot align
	{
		get
		{
			if (this.m_align != null)
			{
				return this.m_align.Value;
			}
			string @string = this.css.GetString("align", "left");
			UIWidget.Pivot result = (UIWidget.Pivot)Enum.Parse(typeof(UIWidget.Pivot), @string, true);
			return result;
		}
		set
		{
			this.m_align = new UIWidget.Pivot?(value);
		}
	}

	public int margin
	{
		get
		{
			return this.css.GetInt("margin");
		}
	}

	public int padding
	{
		get
		{
			return this.css.GetInt("padding");
		}
	}

	public void SetBkSprite(string name)
	{
		if (this.m_bk_sprite == null)
		{
			this.m_bk_sprite = base.gameObject.AddComponent<UISprite>();
		}
		UISpriteData sprite = XStyleMgr.instance.GetSprite(name);
		this.m_bk_sprite.type = ((sprite != null && sprite.hasBorder) ? UIBasicSprite.Type.Sliced : UIBasicSprite.Type.Simple);
		this.m_bk_sprite.atlas = XStyleMgr.instance.GetAtlas(name);
		this.m_bk_sprite.SetSpriteName(name);
	}

	/// <summary>
	/// A horizontal row whose minimum height gives vertical spacing; its width is 0.
	/// </summary>
	public void AddEmptyRow(int height)
	{
		XLayout xlayout = this.AddHorizontal();
		xlayout.m_minSize = new Vector2?(new Vector2(0f, (float)height));
	}

	public void AddSeperateBar(string name, int width, int height)
	{
		XLayout xlayout = this.AddHorizontal();
		xlayout.m_minSize = new Vector2?(new Vector2(0f, (float)height));
		UISprite uisprite;
		xlayout.AddSprite(name, out uisprite);
		uisprite.width = width;
	}

	public void AddMaxSkillPoints(int count)
	{
		this.AddHorizontal().AddTextKey("s_max_skill_points");
		this.AddHorizontal().AddText(" + " + count);
	}

	public void AddItemList(List<string> item_list)
	{
		this.AddItemList(JsonTree.ToID_CountArray(item_list), 0);
	}

	public void AddItemList(List<ID_Count> item_list, int columns = 0)
	{
		XViewboxList xviewboxList;
		this.AddViewboxList("viewbox_list_style", out xviewboxList);
		xviewboxList.SetItemList(item_list, true, columns);
	}

	public bool AddItemNeedList(List<string> item_list)
	{
		return this.AddItemNeedList(JsonTree.ToID_CountArray(item_list));
	}

	/// <summary>
	/// Returns false if the player holds fewer than needed of any item; entries with count 0 or
	/// less are skipped and do not affect the result.
	/// </summary>
	public bool AddItemNeedList(List<ID_Count> ids)
	{
		XLayout xlayout = this.AddHorizontal();
		ItemController itemController = GlobalManager.main_actor.GetItemController();
		bool result = true;
		for (int i = 0; i < ids.Count; i++)
		{
			int count = ids[i].count;
			if (count > 0)
			{
				UIWidget widget;
				xlayout.AddWidget("item_need_style", out widget);
				XItemNeed componentInChildren = widget.GetComponentInChildren<XItemNeed>();
				componentInChildren.item_id = ids[i].id;
				componentInChildren.need_count = count;
				if (itemController.GetItemCount(ids[i].id) < count)
				{
					result = false;
				}
			}
		}
		return result;
	}

	public void AddDiamond(int count)
	{
		UIWidget uiwidget;
		this.AddHorizontal().AddWidget("money_count", out uiwidget);
		uiwidget.GetComponentInChildren<UILabel>().text = " X " + count;
		uiwidget.GetComponentInChildren<UISprite>().SetSpriteName("Icon_diamond");
	}

	public void AddTW(int count)
	{
		UIWidget uiwidget;
		this.AddHorizontal().AddWidget("money_count", out uiwidget);
		uiwidget.GetComponentInChildren<UILabel>().text = " X " + count;
		uiwidget.GetComponentInChildren<UISprite>().SetSpriteName("tw");
	}

	/// <summary>
	/// The count turns red when the player's "diamond" value is below the cost; the return value
	/// reports whether it is affordable.
	/// </summary>
	public bool AddDiamondNeed(int count)
	{
		UIWidget uiwidget;
		this.AddHorizontal().AddWidget("money_need_style", out uiwidget);
		UILabel componentInChildren = uiwidget.GetComponentInChildren<UILabel>();
		componentInChildren.text = count.ToString();
		uiwidget.GetComponentInChildren<UISprite>().SetSpriteName("Icon_diamond");
		componentInChildren.text = count.ToString();
		bool flag = GlobalManager.main_actor.GetPropController().GetInt("diamond") >= count;
		componentInChildren.color = ((!flag) ? Color.red : Color.white);
		return flag;
	}

	public void AddMoney(int count)
	{
		UIWidget uiwidget;
		this.AddHorizontal().AddWidget("money_count", out uiwidget);
		uiwidget.GetComponentInChildren<UILabel>().text = " X " + count;
		uiwidget.GetComponentInChildren<UISprite>().SetSpriteName("Icon_coin");
	}

	public bool AddMoneyNeed(int count)
	{
		UIWidget uiwidget;
		this.AddHorizontal().AddWidget("money_need_style", out uiwidget);
		XMoneyNeed xmoneyNeed = uiwidget.gameObject.CheckAddComponent<XMoneyNeed>();
		xmoneyNeed.SetMoneyCount(count);
		uiwidget.GetComponentInChildren<UISprite>().SetSpriteName("Icon_coin");
		return GlobalManager.main_actor.GetPropController().GetInt("money") >= count;
	}

	public void AddHonor(int count)
	{
		UIWidget uiwidget;
		this.AddHorizontal().AddWidget("money_count", out uiwidget);
		uiwidget.GetComponentInChildren<UILabel>().text = " X " + count;
		uiwidget.GetComponentInChildren<UISprite>().SetSpriteName("arena_honor");
	}

	public void AddEMedal(int count)
	{
		UIWidget uiwidget;
		this.AddHorizontal().AddWidget("money_count", out uiwidget);
		uiwidget.GetComponentInChildren<UILabel>().text = " X " + count;
		uiwidget.GetComponentInChildren<UISprite>().SetSpriteName("icon_adventure_medal");
	}

	public void AddEnergy(int count)
	{
		UIWidget uiwidget;
		this.AddHorizontal().AddWidget("money_count", out uiwidget);
		uiwidget.GetComponentInChildren<UILabel>().text = " X " + count;
		uiwidget.GetComponentInChildren<UISprite>().SetSpriteName("icon_energy");
	}

	public void AddExp(int count)
	{
		UIWidget uiwidget;
		this.AddHorizontal().AddWidget("money_count", out uiwidget);
		uiwidget.GetComponentInChildren<UILabel>().text = " X " + count;
		uiwidget.GetComponentInChildren<UISprite>().SetSpriteName("EXP");
	}

	public void AddStamina(int count)
	{
		UIWidget uiwidget;
		this.AddHorizontal().AddWidget("money_count", out uiwidget);
		uiwidget.GetComponentInChildren<UILabel>().text = " X " + count;
		uiwidget.GetComponentInChildren<UISprite>().SetSpriteName("Icon_stamina");
	}

	/// <summary>
	/// Only nonzero amounts add a row, in a fixed order, with item_list last.
	/// </summary>
	public void AddRewards(JsonTree cfg)
	{
		XLayout xlayout = this;
		int @int = cfg.GetInt("money");
		if (@int != 0)
		{
			xlayout.AddMoney(@int);
		}
		int int2 = cfg.GetInt("diamond");
		if (int2 != 0)
		{
			xlayout.AddDiamond(int2);
		}
		int int3 = cfg.GetInt("exp");
		if (int3 != 0)
		{
			xlayout.AddExp(int3);
		}
		int int4 = cfg.GetInt("honor");
		if (int4 != 0)
		{
			xlayout.AddHonor(int4);
		}
		int int5 = cfg.GetInt("energy");
		if (int5 != 0)
		{
			xlayout.AddEnergy(int5);
		}
		int int6 = cfg.GetInt("stamina");
		if (int6 != 0)
		{
			xlayout.AddStamina(int6);
		}
		int int7 = cfg.GetInt("e_medal");
		if (int7 != 0)
		{
			xlayout.AddEMedal(int7);
		}
		List<string> stringList = cfg.GetStringList("item_list");
		if (stringList.Count != 0)
		{
			xlayout.AddItemList(stringList);
		}
	}

	private UISprite m_bk_sprite;

	public XLayout.Direction m_dir = XLayout.Direction.Vertical;

	private List<UIWidget> m_children = new List<UIWidget>();

	private JsonTree m_css;

	private string m_cssTag;

	public UIWidget.Pivot? m_align;

	public bool? m_autoAdjustSize;

	public bool? m_adjustWidget;

	private Vector2? m_minSize;

	private Color? m_textColor;
}
