/*
 * Shows one tip popup for an item, hero, skill, soul equip or plain text, anchored to the UI
 * widget that is currently pressed. Each static Show* method packs the pressed object, the data
 * object and a "type" string into a JsonTree and opens "TipUI". OnShow stores that tree in
 * m_context, and UpdateUI reads it back. The type selects both which child frame the "tip" switch
 * group displays and which branch fills that frame. OnStart registers all five frames with the
 * switch group, and this must happen before any type can be selected.
 */
using UnityEngine;
using System;

public class UITip : XUI {

    /// <summary>
    /// Holds the parameters of the current show request. It is replaced on every OnShow, so only
    /// the latest tip is drawn.
    /// </summary>
    private JsonTree m_context = null;
    protected override void OnStart()
    {
        base.OnStart ();
        AddSwitchUI("tip", "item");
        AddSwitchUI("tip", "hero");
        AddSwitchUI("tip", "skill");
        AddSwitchUI("tip", "soulEquip");
        AddSwitchUI("tip", "lbl");
    }

    protected override void OnShow(XEvent ev)
    {
        try {
            base.OnShow (ev);

            m_context = ev.ps;
            UpdateUI();
        } catch (Exception e) {
            GlobalManager.LogException(e);
        }
    }

    void UpdateUI()
    {
        // If the anchor widget has been destroyed or was never set, the tip is closed instead of
        // drawn.
        GameObject pos_object = m_context.GetObject("pos_object") as GameObject;
        if (pos_object == null)
        {
            Close();
            return;
        }

        string type = m_context.GetString("type");
        // The type string must match one of the names registered in OnStart. It is also the name
        // of the child frame looked up on the next line.
        SwitchUI("tip", type);
        GameObject _ui = topFrame.FindSubObject(type);

        Vector3 pos = pos_object.transform.position;
        UIWidget uiWidget = pos_object.GetComponent<UIWidget>();
        // The frame is placed at the anchor widget's third world corner (index 2).
        // EnsureUIInDesktop then keeps it on screen.
        Vector3[] worldCorners = uiWidget.worldCorners;
        Vector3 BR = worldCorners[2];

        pos = BR;
        _ui.transform.position = pos;

        UIMgr.EnsureUIInDesktop(_ui);

        switch(type)
        {
        case "item":
            {
                var item_ctrl = GlobalManager.main_actor.GetItemController();
                var soul_ctrl = GlobalManager.main_actor.GetSoulEquipController();
                var hero_ctrl = GlobalManager.main_actor.GetHeroController();
                var info = m_context.GetObject("object") as JsonTree;
                string id = info.GetString("id");
                // When this is false, the list of heroes that can equip the item is left out.
                bool showCanOnEquipHeroList = m_context.GetBool("showCanOnEquipHeroList");

                _ui.GetWidget<XViewBox>("vb").SetItem(info);

                _ui.GetWidget<UILabel>("name").SetTextKey(info.GetString("name"));

                _ui.GetWidget<UILabel>("ItemCount").text = string.Format(Localization.Get("s_has_item_count"),
                    item_ctrl.GetItemCount(id));

                var itemType = info.GetEnum<ITEM_TYPE>("type");
                // Finding items hide the level area and show a type tag. Every other type shows
                // the required level, which defaults to "0" when limit_level is absent.
                if (itemType == ITEM_TYPE.FINDING)
                {
                    xSubObject("level_area").SetActive(false);
                    xLabel("type_tag").text = Localization.Get("s_finding");
                }
                else
                {
                    xSubObject("level_area").SetActive(true);
                    xLabel("type_tag").text = string.Empty;
                    _ui.GetWidget<UILabel>("level").text = info.GetString("limit_level", "0");   
                }

                var desc_layout = this.xWidget<XLayout>("desc");
                // The layout is cleared and refilled on every show because the same tip frame is
                // reused for every item.
                desc_layout.auto_adjust_size = true;
                desc_layout.SetCSSTag("tip/item/desc_wrap");
                desc_layout.Clear();

                if (itemType == ITEM_TYPE.EQUIP)
                {
                    // Equipment gets one line per n_cp entry, in the form "<localized key>
                    // +<formatted value>". An item without n_cp gets no description lines.
                    var n_cp = info.GetSubJsonTree("n_cp");
                    if (n_cp != null)
                    {
                        foreach (var kv in n_cp)
                        {
                            string desc = Localization.Get(kv.Key) + " +" + LocalizationMgr.FormatPropValue(kv.Key, n_cp.GetFloat(kv.Key));
                            desc_layout.AddVertical().SetCSSTag("tip/item/ncp").AddText(desc);
                        }
                    }
                }
                else if (itemType == ITEM_TYPE.FINDING)
                {
                    desc_layout.AddVertical().SetCSSTag("tip/item/desc").AddText(
                        Localization.Get(info.GetString("finding_desc"))
                    );
                }
                else
                {
                    desc_layout.AddVertical().SetCSSTag("tip/item/desc").AddText(
                        Localization.Get(info.GetString("desc"))
                    );
                }

                if (showCanOnEquipHeroList)
                {
                    var heroIDList = soul_ctrl.GetItemCanOnEquipHeroList(id);
                    // A null or empty list adds neither the title nor the hero list.
                    if (heroIDList != null && heroIDList.Count > 0)
                    {
                        desc_layout.AddVertical().SetCSSTag("tip/item/hero_list_title")
                            .AddTextKey("s_tip_can_on_equip_hero");

                        UIWidget heroListWgt;
                        desc_layout.AddVertical().SetCSSTag("tip/item/hero_list")
                            .AddWidget("tip_item_hero_list", out heroListWgt);

                        var heroList = heroListWgt.GetComponentInChildren<XList>();
                        // Resize creates one slot per hero id, so index i of the XList matches
                        // index i of heroIDList.
                        heroList.Resize(heroIDList.Count);
                        
                        for (int i = 0; i < heroIDList.Count; i++)
                        {
                            var hero = hero_ctrl.GetHeroByID(heroIDList[i]);
                            heroList[i].GetComponent<XViewBox>().SetHero(hero);
                            var heroLevel = hero.GetInt("level");
                            var itemLevel = info.GetInt("level");
                            // The plus marker is shown normally when the hero's level reaches the
                            // item's level and grayed otherwise. For example, hero level 30 with
                            // item level 30 gets the normal marker, and level 29 gets the gray
                            // one.
                            if (heroLevel >= itemLevel)
                            {
                                heroList[i].GetComponent<XViewBox>().SetRTPlus(true);
                            }
                            else
                            {
                                heroList[i].GetComponent<XViewBox>().SetRTPlusGray(true);
                            }
                        }
                    }
                }

                // Layout runs only after all rows are added, so the auto-sized layout measures the
                // final content.
                desc_layout.Layout();
                break;
            }
        case "hero":
            {
                var hero = m_context.GetObject("object") as JsonTree;

                _ui.GetWidget<XViewBox>("vb").SetHero(hero);

                var cp_area = _ui.FindSubObjectRecursive("cp_area");
                var level = m_context.GetInt("level");
                // Combat power is computed and shown only for objects whose type is "hero". For
                // anything else the cp area is hidden.
                if(hero.GetString("type") == "hero")
                {
                    int cp = HeroController.GetCombatPower(hero);
                    cp_area.SetActive(true);
                    cp_area.GetWidget<UILabel>("cp").text = cp.ToString();
                }
                else
                {
                    cp_area.SetActive(false);
                }

                var _name = _ui.GetWidget<UILabel>("name");
                _name.SetTextKey(hero.GetString("name"));
                _name.color = XColorTable.QualityToColor(hero.GetInt("quality"));

                // The level passed to ShowHeroTip is given to GetInt as its second argument and
                // stands in when the hero tree has no level.
                _ui.GetWidget<UILabel>("level").text = "Lv " + hero.GetInt("level", level);
                _ui.GetWidget<UILabel>("position_desc").SetTextKey(hero.GetString("position_desc"));
                _ui.GetWidget<UISprite>("icon_talent").SetSpriteName(HeroController.GetTalentSpriteName(hero));

                _ui.GetWidget<UILabel>("desc").SetTextKey(hero.GetString("desc"));
                break;
            }
        case "skill":
            {
                var skill = m_context.GetObject("object") as JsonTree;
        
                _ui.GetWidget<XViewBox>("vb").SetSkill(skill);
				var _name = _ui.GetWidget<UILabel>("name");
				_name.SetTextKey(skill.GetString("name"));
				var config = SkillController.GetSkillQualityConfig(skill);
				// The name color comes from the quality in the skill's quality config, not from a
				// field on the skill itself.
				_name.color = XColorTable.QualityToColor(config.GetInt("quality"));
				int skillLevel = skill.GetInt("level");
				int cur_level = 0;
				// The displayed level counts from the config's start level: level 5 with
				// start_level 3 shows "Lv 3". A skill that is not usable shows "Lv 0".
				if (skill.GetBool ("usable"))
					cur_level = skillLevel - config.GetInt ("start_level") + 1;
				_ui.GetWidget<UILabel>("level").text = "Lv " + cur_level;
                _ui.GetWidget<UILabel>("desc").SetTextKey(skill.GetString("desc"));


                var levelup_desc_lbl = _ui.GetWidget<UILabel>("levelup_desc");
                // The level-up text is localized first, then handed to TagParser.ParseSkillDesc
                // together with the skill tree.
                levelup_desc_lbl.text = TagParser.instance.ParseSkillDesc(
                    skill,
                    Localization.Get(skill.GetString("levelup_desc"))
                );
                levelup_desc_lbl.color = XColorTable.NameToColor("green");
                break;
            }
        case "soulEquip":
            {
                var soulEquip = m_context.GetObject("object") as JsonTree;

                // The star level defaults to the equip's own value. A starLevel other than -1 from
                // ShowSoulEquipTip overrides it, so -1 means no override.
                var curQualityLevel = SoulEquipController.GetSoulEquipStarLevel(soulEquip);
                var itemQuality = m_context.GetInt("starLevel");
                if (itemQuality != -1)
                {
                    curQualityLevel = itemQuality;
                }

                _ui.GetWidget<XViewBox>("vb").SetSoulEquip(soulEquip, false, curQualityLevel);

                var name = string.Format(Localization.Get("s_tips_soul_equip_name"),
                                            Localization.Get(soulEquip.GetString("name")));
                _ui.GetWidget<UILabel>("name").text = name;

                // The quality config is looked up using the star level as a string key. Its
                // localized name is reused for the special-property title below.
                var qualityConfig = ConfigManager.GetConfig("soul_equip_quality", curQualityLevel.ToString());
                var qualityName = Localization.Get(qualityConfig.GetString("name"));
                _ui.GetWidget<UILabel>("quality").text = string.Format(Localization.Get("s_cur_soul_equip_quality"),
                                                                        qualityName);
                
                var heroID = soulEquip.GetString("hero_id");
                // The owner name is taken from the "object" config entry whose key is the equip's
                // hero_id.
                var ownerConfig = ConfigManager.GetConfig("object", heroID);
                _ui.GetWidget<UILabel>("ownerName").SetTextKey(ownerConfig.GetString("name"));

                var desc_layout = _ui.GetWidget<XLayout>("desc");
                desc_layout.Clear();

                desc_layout.AddHorizontal().SetCSSTag("tip_soul_equip_desc").AddTextKey(soulEquip.GetString("desc"));

                // activate_skill is a flat list read in groups of three: star level, skill id,
                // skill quality. For example, with entries "2","a","3","4","b","5" and a current
                // star level of 4, only the second group adds a title and a line for skill b,
                // drawn in quality 5's color.
                var skillList = soulEquip.GetStringList("activate_skill");
                if (skillList != null)
                {
                    for (int i = 0; i < skillList.Count; i += 3)
                    {
                        var skillConfig = ConfigManager.GetConfig("skill", skillList[i + 1]);
                        var starLevel = Convert.ToInt32(skillList[i]);
                        if (starLevel == curQualityLevel)
                        {
                            var title = string.Format(Localization.Get("s_soul_equip_special_prop"), qualityName);
                            desc_layout.AddVertical().SetCSSTag("tip_soul_equip_skill_title")
                                .AddText(title);

                            var skill_quality = Convert.ToInt32(skillList[i + 2]);
                            var skill_color = XColorTable.QualityToColor(skill_quality);
                            // The quality name is wrapped in the color's BBCode and closed with
                            // "[-]", so only that part of the line is tinted.
                            var skill_quality_str =
                                            XColorTable.ColorToBBCode(skill_color)
                                            + XColorTable.QualityToName(skill_quality)
                                            + "[-]";

                            // The leading spaces indent the skill line under its title.
                            var desc = "        " + string.Format(Localization.Get("s_soul_equip_activate_skill_quality"),
                                                        Localization.Get(skillConfig.GetString("name")), skill_quality_str);
                            desc_layout.AddVertical().SetCSSTag("tip_soul_equip_skill_desc")
                                .AddText(desc);
                        }
                    }
                }
                desc_layout.Layout();

                break;
            }
        case "lbl":
            {
                // For "lbl", the object is the raw text, and it is shown as-is without
                // localization.
                var text = m_context.GetString("object");
                _ui.GetWidget<UILabel>("text").text = text;
                break;
            }
        }
    }

    public static void ShowSoulEquipTip(JsonTree soulEquip, int starLevel = -1)
    {
        // The tip anchors to the widget under the current touch. When nothing is pressed, the call
        // returns without opening anything, and the other Show* methods behave the same way.
        GameObject pos_object = UICamera.currentTouch.pressed;
        if (pos_object == null)
        {
            return;
        }
        // starLevel is passed through even when it is -1, which UpdateUI reads as "keep the
        // equip's own star level".
        var tree = JsonTree.Create("pos_object", pos_object, "object", soulEquip, "type", "soulEquip", "starLevel", starLevel);
        UIMgr.instance.ShowUI("TipUI", tree);
    }

    public static void ShowSkillTip(JsonTree skill)
    {
        GameObject pos_object = UICamera.currentTouch.pressed;
        if (pos_object == null)
        {
            return;
        }
        var tree = JsonTree.Create("pos_object", pos_object, "object", skill, "type", "skill");
        UIMgr.instance.ShowUI("TipUI", tree);
    }
    public static void ShowHeroTip(JsonTree hero, int level)
    {
        GameObject pos_object = UICamera.currentTouch.pressed;
        if (pos_object == null)
        {
            return;
        }
        // level travels in the tree so that the hero branch can use it when the hero has no level
        // of its own.
        var tree = JsonTree.Create("pos_object", pos_object, "object", hero, "type", "hero", "level", level);
         UIMgr.instance.ShowUI("TipUI", tree);
    }

    public static void ShowItemTip(JsonTree item, bool showCanOnEquipHeroList)
    {
        GameObject pos_object = UICamera.currentTouch.pressed;
        if (pos_object == null)
        {
            return;
        }
        // showCanOnEquipHeroList controls whether the item branch appends the list of heroes that
        // can equip the item.
        var tree = JsonTree.Create("pos_object", pos_object, "object", item, "type", "item", "showCanOnEquipHeroList", showCanOnEquipHeroList);
        UIMgr.instance.ShowUI("TipUI", tree);
    }

    public static void ShowTextTip(string text)
    {
        GameObject pos_object = UICamera.currentTouch.pressed;
        if (pos_object == null)
        {
            return;
        }
        var tree = JsonTree.Create("pos_object", pos_object, "object", text, "type", "lbl");
        UIMgr.instance.ShowUI("TipUI", tree);

    }

    public static void Close()
    {
        // This is static, so any caller, including UpdateUI when its anchor is gone, can close the
        // tip by its UI name.
        UIMgr.instance.CloseUI("TipUI");
    }
}
