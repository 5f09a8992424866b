/*
 * Builds NGUI panels in code as a tree of rows and columns. Callers chain Add* calls to create
 * labels, sprites, buttons, styled widgets and nested layouts, each stored in m_children in call
 * order, then call Layout once on the root. Layout measures from the bottom up, finishing each
 * nested layout before its parent adds up sizes, then hands the children to UIGridEx.RowLayout and
 * resets depths. Style values come from a JsonTree reached through the css property, which falls
 * back from this layout's own tag to the nearest parent layout and then to the "default" entry;
 * nullable fields set in code override it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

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
	/// Starts the widget at its minimum size; its real size is set only later, when __Layout
	/// measures its children.
	/// </summary>
	public void Init(XLayout.Direction dir)
	{
		this.m_dir = dir;
		this.width = this.minWidth;
		this.height = this.minHeight;
	}

	public XLayout SetAlign(UIWidget.Pivot align)
	{
		// Overrides the css "align" value for this layout only. Nested layouts can inherit the
		// parent's css align but never its m_align.
		this.m_align = new UIWidget.Pivot?(align);
		return this;
	}

	public XLayout AddVertical()
	{
		return this.AddLayout(XLayout.Direction.Vertical);
	}

	public XLayout AddHorizontal()
	{
		return this.AddLayout(XLayout.Direction.Horizontal);
	}

	/// <summary>
	/// The new layout is created as a child GameObject and also stored in m_children, so __Layout
	/// recurses into it and positions it like any other widget. Its css falls back to this layout,
	/// because parentLayout searches upward from the child's parent transform.
	/// </summary>
	public XLayout AddLayout(XLayout.Direction dir)
	{
		XLayout xlayout = NGUITools.AddWidget<XLayout>(base.gameObject);
		xlayout.Init(dir);
		this.m_children.Add(xlayout);
		return xlayout;
	}

	/// <summary>
	/// The style comes from this layout's css "lbl_style". If the style manager creates no label,
	/// widget is null and nothing is recorded, but the layout is still returned so a chain can go
	/// on.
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
	/// The colour applies to every following text until EndColor. EndColor returns void, so it ends
	/// a chain.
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
		UILabel label;
		return this.AddText(text, out label);
	}

	/// <summary>
	/// Here text is a localization key, resolved through Localization.Get before any colour is
	/// added.
	/// </summary>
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
		UILabel label;
		return this.AddTextKey(text, out label);
	}

	/// <summary>
	/// Wraps text in a colour tag and the "[-]" closing tag while a colour is active. A BeginColor
	/// colour wins. Otherwise the css "text_color" is read and stored in m_textColor, so it stays
	/// in force for later texts until EndColor clears it, after which the css is read again. With
	/// neither colour set, the text comes back unchanged.
	/// </summary>
	private string __AddBBCode(string text)
	{
		string cssColor = this.css.GetString("text_color");
		if (!this.m_textColor.HasValue && !string.IsNullOrEmpty(cssColor))
		{
			this.m_textColor = new Color?(XColorTable.NameToColor(cssColor));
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
		UISprite sprite;
		return this.AddAtlasSprite(name, out sprite);
	}

	/// <summary>
	/// The atlas is looked up from the sprite name through the style manager. The sprite is
	/// recorded only if it was created.
	/// </summary>
	public XLayout AddAtlasSprite(string name, out UISprite sprite)
	{
		sprite = NGUITools.AddSprite(base.gameObject, XStyleMgr.instance.GetAtlas(name), name);
		if (sprite)
		{
			this.__AddWidget(sprite);
		}
		return this;
	}

	/// <summary>
	/// name is passed to XStyleMgr.AddWidget in the same position where the other Add methods pass
	/// a style.
	/// </summary>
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
		UISprite sprite;
		return this.AddSprite(name, out sprite);
	}

	/// <summary>
	/// widget_style is a css key, not a style: its string value in the css tree is what XStyleMgr
	/// receives.
	/// </summary>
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
	/// list is the XViewboxList component found on the widget created from that css key.
	/// </summary>
	public XLayout AddViewboxList(string widget_style, out XViewboxList list)
	{
		UIWidget widget;
		this.AddWidget(widget_style, out widget);
		list = widget.GetComponent<XViewboxList>();
		return this;
	}

	/// <summary>
	/// The button text goes through SetTextKey. The UIWidget on the button's object is what gets
	/// recorded and laid out.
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

	/// <summary>
	/// The callback is attached only when a button was created.
	/// </summary>
	public XLayout AddButton(string text, EventDelegate.Callback cb)
	{
		UIButton button;
		this.AddButton(text, out button);
		if (button)
		{
			button.SetListener(cb);
		}
		return this;
	}

	private void __AddWidget(UIWidget widget)
	{
		this.m_children.Add(widget);
	}

	/// <summary>
	/// Call this after all children are added. Measuring and placing run first, then
	/// UIMgr.AdjustDepthRecursive walks this object's hierarchy starting from depth 0.
	/// </summary>
	public void Layout()
	{
		this.__Layout();
		UIMgr.AdjustDepthRecursive(base.gameObject, true, 0);
	}

	/// <summary>
	/// Nested layouts are laid out first so their sizes are final before this layout reads them.
	/// With auto_adjust_size on, each child is clipped to max_size and added to the total: a
	/// horizontal layout sums widths and keeps the tallest height, and a vertical one keeps the
	/// widest width and sums heights. For example, children of 100x20 and 50x40 in a horizontal row
	/// give 150x40, which is then clamped to min_size and max_size and becomes this widget's size.
	/// </summary>
	private void __Layout()
	{
		Vector2 size = Vector2.zero;
		foreach (UIWidget child in this.m_children)
		{
			XLayout childLayout = child as XLayout;
			if (childLayout)
			{
				childLayout.__Layout();
			}
			UILabel label = child as UILabel;
			if (label != null)
			{
				// Labels take this layout's alignment as their pivot. A positive css font_size
				// replaces their own font size; 0 leaves it alone.
				label.pivot = this.align;
				if (this.font_size > 0)
				{
					label.fontSize = this.font_size;
				}
			}
			if (this.auto_adjust_size)
			{
				// Clipping uses this layout's max_size. With no css maximum the bound is
				// int.MaxValue, so nothing is clipped.
				child.width = (int)Mathf.Min((float)child.width, this.max_size.x);
				child.height = (int)Math.Min((float)child.height, this.max_size.y);
				if (label != null)
				{
					// ShrinkContent makes a label scale its text down to fit a box that may have
					// just been clipped.
					label.overflowMethod = UILabel.Overflow.ShrinkContent;
				}
				if (this.m_dir == XLayout.Direction.Horizontal)
				{
					size.x += (float)child.width;
					size.y = Mathf.Max(size.y, (float)child.height);
				}
				else
				{
					size.x = Mathf.Max(size.x, (float)child.width);
					size.y += (float)child.height;
				}
			}
			// Raises each child to at least this layout's min_size. This runs after the child's
			// size was added to the total, so the raise is not counted in this layout's measured
			// size.
			if (this.adjust_widget)
			{
				child.width = (int)Mathf.Max((float)child.width, this.min_size.x);
				child.height = (int)Math.Max((float)child.height, this.min_size.y);
			}
		}
		if (this.auto_adjust_size)
		{
			// The minimum is applied before the maximum, so when the two conflict the maximum
			// wins.
			size = Vector2.Max(this.min_size, size);
			size = Vector2.Min(this.max_size, size);
			this.width = (int)size.x;
			this.height = (int)size.y;
		}
		// The background sprite takes the layout's size whether or not auto sizing ran.
		if (this.m_bk_sprite)
		{
			this.m_bk_sprite.width = this.width;
			this.m_bk_sprite.height = this.height;
		}
		// true arranges children as a horizontal row, false as a vertical stack. Padding, margin
		// and align come from the css or the overrides.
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
	/// Destroys every recorded child object, nested layouts included. Unity carries out
	/// Object.Destroy at the end of the frame, but the list is emptied at once so a new set of
	/// children can be added straight away.
	/// </summary>
	public void Clear()
	{
		foreach (UIWidget child in this.m_children)
		{
			UnityEngine.Object.Destroy(child.gameObject);
		}
		this.m_children.Clear();
	}

	/// <summary>
	/// Loads the css tree for tag and sets its prototype to the parent layout's css, or to
	/// "default" when there is no parent layout. parentLayout is resolved at this moment, so the
	/// layout should already sit under its parent. If no css exists for tag, m_css is null and the
	/// css getter falls back.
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

	/// <summary>
	/// The search starts at the parent transform, so it skips this object's own XLayout.
	/// </summary>
	public XLayout parentLayout
	{
		get
		{
			return NGUITools.FindInParents<XLayout>(base.transform.parent);
		}
	}

	/// <summary>
	/// Lookup order: this layout's tagged css, then the nearest parent layout's css (resolved the
	/// same way), then the "default" css.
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

	/// <summary>
	/// m_minSize, set by AddEmptyRow and AddSeperateBar, overrides css min_width and min_height.
	/// Both default to 0.
	/// </summary>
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

	public Vector2 max_size
	{
		get
		{
			// A missing max_width or max_height defaults to int.MaxValue, which leaves that side
			// unbounded in practice.
			return new Vector2((float)this.css.GetInt("max_width", int.MaxValue), (float)this.css.GetInt("max_height", int.MaxValue));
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

	/// <summary>
	/// A null override means the css decides. auto_adjust_size defaults to true when the css has no
	/// entry.
	/// </summary>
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

	/// <summary>
	/// Defaults to false when neither the override nor the css sets it.
	/// </summary>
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

	public UIWidget.Pivot align
	{
		get
		{
			if (this.m_align != null)
			{
				return this.m_align.Value;
			}
			// Parsed without regard to case, so the default "left" yields Pivot.Left. A css value
			// that names no Pivot makes Enum.Parse throw.
			string alignName = this.css.GetString("align", "left");
			return (UIWidget.Pivot)Enum.Parse(typeof(UIWidget.Pivot), alignName, true);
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

	/// <summary>
	/// Adds a UISprite to this object on the first call and reuses it after that. Sliced mode is
	/// chosen when the atlas sprite has a border; otherwise Simple. __Layout stretches it to the
	/// layout's size.
	/// </summary>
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
	/// An empty horizontal child whose only size comes from m_minSize. With auto sizing on it
	/// measures 0 by height, which adds that gap between rows.
	/// </summary>
	public void AddEmptyRow(int height)
	{
		XLayout row = this.AddHorizontal();
		row.m_minSize = new Vector2?(new Vector2(0f, (float)height));
	}

	/// <summary>
	/// The row's height comes from m_minSize, while the bar sprite's width is fixed to the width
	/// given.
	/// </summary>
	public void AddSeperateBar(string name, int width, int height)
	{
		XLayout row = this.AddHorizontal();
		row.m_minSize = new Vector2?(new Vector2(0f, (float)height));
		UISprite bar;
		row.AddSprite(name, out bar);
		bar.width = width;
	}

	/// <summary>
	/// Two separate rows: a localized label, then " + count", e.g. " + 3".
	/// </summary>
	public void AddMaxSkillPoints(int count)
	{
		this.AddHorizontal().AddTextKey("s_max_skill_points");
		this.AddHorizontal().AddText(" + " + count);
	}

	public void AddItemList(List<string> item_list)
	{
		this.AddItemList(JsonTree.ToID_CountArray(item_list), 0);
	}

	/// <summary>
	/// columns is passed unchanged to SetItemList; 0 is the default.
	/// </summary>
	public void AddItemList(List<ID_Count> item_list, int columns = 0)
	{
		XViewboxList viewboxList;
		this.AddViewboxList("viewbox_list_style", out viewboxList);
		viewboxList.SetItemList(item_list, true, columns);
	}

	public bool AddItemNeedList(List<string> item_list)
	{
		return this.AddItemNeedList(JsonTree.ToID_CountArray(item_list));
	}

	/// <summary>
	/// Adds one row with an XItemNeed widget for each entry whose count is positive; zero and
	/// negative counts are skipped. Returns false if the main actor holds fewer of any shown item
	/// than required, but still adds all the widgets. An empty list still adds an empty row and
	/// returns true.
	/// </summary>
	public bool AddItemNeedList(List<ID_Count> ids)
	{
		XLayout row = this.AddHorizontal();
		ItemController itemController = GlobalManager.main_actor.GetItemController();
		bool result = true;
		for (int i = 0; i < ids.Count; i++)
		{
			int count = ids[i].count;
			if (count > 0)
			{
				UIWidget widget;
				row.AddWidget("item_need_style", out widget);
				XItemNeed itemNeed = widget.GetComponentInChildren<XItemNeed>();
				itemNeed.item_id = ids[i].id;
				itemNeed.need_count = count;
				if (itemController.GetItemCount(ids[i].id) < count)
				{
					result = false;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Each currency row uses the "money_count" widget: the label shows " X " plus the count, e.g.
	/// " X 50", and the icon sprite is set by name.
	/// </summary>
	public void AddDiamond(int count)
	{
		UIWidget countWidget;
		this.AddHorizontal().AddWidget("money_count", out countWidget);
		countWidget.GetComponentInChildren<UILabel>().text = " X " + count;
		countWidget.GetComponentInChildren<UISprite>().SetSpriteName("Icon_diamond");
	}

	public void AddTW(int count)
	{
		UIWidget countWidget;
		this.AddHorizontal().AddWidget("money_count", out countWidget);
		countWidget.GetComponentInChildren<UILabel>().text = " X " + count;
		countWidget.GetComponentInChildren<UISprite>().SetSpriteName("tw");
	}

	/// <summary>
	/// The count label turns red when the actor's "diamond" value is below count, white otherwise,
	/// and the same test is returned.
	/// </summary>
	public bool AddDiamondNeed(int count)
	{
		UIWidget needWidget;
		this.AddHorizontal().AddWidget("money_need_style", out needWidget);
		UILabel countLabel = needWidget.GetComponentInChildren<UILabel>();
		countLabel.text = count.ToString();
		needWidget.GetComponentInChildren<UISprite>().SetSpriteName("Icon_diamond");
		countLabel.text = count.ToString();
		bool canAfford = GlobalManager.main_actor.GetPropController().GetInt("diamond") >= count;
		countLabel.color = ((!canAfford) ? Color.red : Color.white);
		return canAfford;
	}

	public void AddMoney(int count)
	{
		UIWidget countWidget;
		this.AddHorizontal().AddWidget("money_count", out countWidget);
		countWidget.GetComponentInChildren<UILabel>().text = " X " + count;
		countWidget.GetComponentInChildren<UISprite>().SetSpriteName("Icon_coin");
	}

	/// <summary>
	/// The label is handled by the XMoneyNeed component on the widget. The return value compares
	/// the actor's "money" value with count.
	/// </summary>
	public bool AddMoneyNeed(int count)
	{
		UIWidget needWidget;
		this.AddHorizontal().AddWidget("money_need_style", out needWidget);
		XMoneyNeed moneyNeed = needWidget.gameObject.CheckAddComponent<XMoneyNeed>();
		moneyNeed.SetMoneyCount(count);
		needWidget.GetComponentInChildren<UISprite>().SetSpriteName("Icon_coin");
		return GlobalManager.main_actor.GetPropController().GetInt("money") >= count;
	}

	public void AddHonor(int count)
	{
		UIWidget countWidget;
		this.AddHorizontal().AddWidget("money_count", out countWidget);
		countWidget.GetComponentInChildren<UILabel>().text = " X " + count;
		countWidget.GetComponentInChildren<UISprite>().SetSpriteName("arena_honor");
	}

	public void AddEMedal(int count)
	{
		UIWidget countWidget;
		this.AddHorizontal().AddWidget("money_count", out countWidget);
		countWidget.GetComponentInChildren<UILabel>().text = " X " + count;
		countWidget.GetComponentInChildren<UISprite>().SetSpriteName("icon_adventure_medal");
	}

	public void AddEnergy(int count)
	{
		UIWidget countWidget;
		this.AddHorizontal().AddWidget("money_count", out countWidget);
		countWidget.GetComponentInChildren<UILabel>().text = " X " + count;
		countWidget.GetComponentInChildren<UISprite>().SetSpriteName("icon_energy");
	}

	public void AddExp(int count)
	{
		UIWidget countWidget;
		this.AddHorizontal().AddWidget("money_count", out countWidget);
		countWidget.GetComponentInChildren<UILabel>().text = " X " + count;
		countWidget.GetComponentInChildren<UISprite>().SetSpriteName("EXP");
	}

	public void AddStamina(int count)
	{
		UIWidget countWidget;
		this.AddHorizontal().AddWidget("money_count", out countWidget);
		countWidget.GetComponentInChildren<UILabel>().text = " X " + count;
		countWidget.GetComponentInChildren<UISprite>().SetSpriteName("Icon_stamina");
	}

	/// <summary>
	/// Adds one row for each non-zero reward in a fixed order: money, diamond, exp, honor, energy,
	/// stamina, e_medal, then the item list if it is not empty. Negative values also produce a row.
	/// </summary>
	public void AddRewards(JsonTree cfg)
	{
		int money = cfg.GetInt("money");
		if (money != 0)
		{
			this.AddMoney(money);
		}
		int diamond = cfg.GetInt("diamond");
		if (diamond != 0)
		{
			this.AddDiamond(diamond);
		}
		int exp = cfg.GetInt("exp");
		if (exp != 0)
		{
			this.AddExp(exp);
		}
		int honor = cfg.GetInt("honor");
		if (honor != 0)
		{
			this.AddHonor(honor);
		}
		int energy = cfg.GetInt("energy");
		if (energy != 0)
		{
			this.AddEnergy(energy);
		}
		int stamina = cfg.GetInt("stamina");
		if (stamina != 0)
		{
			this.AddStamina(stamina);
		}
		int eMedal = cfg.GetInt("e_medal");
		if (eMedal != 0)
		{
			this.AddEMedal(eMedal);
		}
		List<string> itemList = cfg.GetStringList("item_list");
		if (itemList.Count != 0)
		{
			this.AddItemList(itemList);
		}
	}

	private UISprite m_bk_sprite;

	/// <summary>
	/// Public field that defaults to Vertical; Init and the dir property both write it.
	/// </summary>
	public XLayout.Direction m_dir = XLayout.Direction.Vertical;

	/// <summary>
	/// Holds widgets and nested layouts in insertion order, which is the order RowLayout places
	/// them.
	/// </summary>
	private List<UIWidget> m_children = new List<UIWidget>();

	private JsonTree m_css;

	private string m_cssTag;

	public UIWidget.Pivot? m_align;

	public bool? m_autoAdjustSize;

	public bool? m_adjustWidget;

	private Vector2? m_minSize;

	/// <summary>
	/// Colour for the next texts; null means fall back to the css "text_color".
	/// </summary>
	private Color? m_textColor;
}
