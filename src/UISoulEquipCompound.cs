/*
 * Shows the compound (star-level) screen for one soul equip, using the hero and soul equip JSON
 * trees read from the show event. OnShow caches those trees and the controllers, then
 * UpdateSEquipCompoundUI rebuilds the whole panel: header, property and speciality list, and then
 * either the max-star buttons or the list of equipment needed for the next star. Each
 * needed-equipment slot opens EquipUI with the same hero, equip, soulEquip and slot_id parameters.
 * Activating a star level goes through SoulEquipController; its reply plays a fly-in animation,
 * rebuilds the panel and opens the level-up screen. Every delayed callback checks IsActive before
 * touching widgets, because the panel may have closed meanwhile.
 */
using UnityEngine;
using System.Collections;
using System.Timers;
using System;
using System.IO;
using System.Xml.Serialization;
using System.Text;
using System.Collections.Generic;

public class UISoulEquipCompound : XUI
{
    /// <summary>
    /// Hero tree from the show event, passed unchanged to the controller checks and to every sub UI
    /// this panel opens.
    /// </summary>
    JsonTree                                         m_hero = null;
    /// <summary>
    /// Soul equip being shown; its "id" is the key for the star-level and soul_equip config lookups
    /// throughout the panel.
    /// </summary>
    JsonTree                                         m_curSoulEquip = null;

    SoulEquipController                              m_soulEquipCtrl = null;
    ItemController                                   m_itemCtrl = null;

    public int                                       slotID;
    /// <summary>
    /// Delays in seconds used by PlayOnEquipAnima: the glow ends at grow plus scale delay, so 0.7s
    /// with these defaults.
    /// </summary>
    public float                                     vbOnEquipGrowDelay = 0.3f;
    /// <summary>
    /// The scale-back tween lasts this long and the glow starts when it ends, so 0.4s with the
    /// default.
    /// </summary>
    public float                                     vbOnEquipScaleDelay = 0.4f;

    private UISoulEquipCompound()
    {
        // Same mutex group value that UISoulEquipEnchant sets, so the compound and enchant panels
        // share one group.
        mutexGroup = "SoulEquip";
    }

    protected override void OnStart()
    {
        base.OnStart();
    }

    /// <summary>
    /// Controllers are fetched again on every show. Any exception is logged and not rethrown, so a
    /// missing key leaves the panel partly built.
    /// </summary>
    protected override void OnShow(XEvent xe)
    {
        base.OnShow(xe);

        try
        {
            m_soulEquipCtrl = GlobalManager.main_actor.GetComponent<SoulEquipController>();
            m_itemCtrl = GlobalManager.main_actor.GetItemController();

            m_hero = xe.ps.GetSubJsonTree("hero");
            m_curSoulEquip = xe.ps.GetSubJsonTree("soulEquip");
            UpdateUI();
        }
        catch (Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    private void UpdateUI()
    {
       UpdateSEquipCompoundUI();
    }

    /// <summary>
    /// Full rebuild, called on show, after the star-activation animation and after the on-equip
    /// animation.
    /// </summary>
    private void UpdateSEquipCompoundUI()
    {
        GameObject xSEquipPanel = GameObjectEx.FindSubObjectRecursive(gameObject, "SEquipCompoundPanel");
        
        XViewBox headVb = NGUIEx.GetWidget<XViewBox>(xSEquipPanel, "SEquipHead");
		headVb.showTip = false;
        headVb.SetSoulEquip(m_curSoulEquip, false);

        NGUIEx.SetTextKey(NGUIEx.GetWidget<UILabel>(xSEquipPanel, "SEquipName"), m_curSoulEquip.GetString("name"));

        UILabel xStarLevelLabel = NGUIEx.GetWidget<UILabel>(xSEquipPanel, "CurStarLevel");
        // The star level is turned into a string and used as the key into soul_equip_quality;
        // level 2 reads the "2" entry.
        int starLevel = SoulEquipController.GetSoulEquipStarLevel(m_curSoulEquip);
        JsonTree cfg = ConfigManager.GetConfig("soul_equip_quality", starLevel.ToString());
        xStarLevelLabel.text = string.Format(Localization.Get("s_cur_soul_equip_quality"), Localization.Get(cfg.GetString("name")));

        UpdateSEquipProp(m_curSoulEquip);
		UpdateEquipCompoundUI(m_curSoulEquip);
    }

    /// <summary>
    /// Clears the layout and rebuilds it in a fixed order: property rows, the speciality title,
    /// activated-skill rows, star-level special properties, then the max-star special state. Layout
    /// and ResetPosition run last so the scroll view fits the new rows.
    /// </summary>
    private void UpdateSEquipProp(JsonTree sEquip)
    {
        GameObject xSEquipPanel = GameObjectEx.FindSubObjectRecursive(gameObject, "SEquipCompoundPanel");
        XLayout xPropLayout = NGUIEx.GetWidget<XLayout>(xSEquipPanel, "PropLayout");
        xPropLayout.Clear();
        xPropLayout.auto_adjust_size = true; // pm: 暂时先使用自动调整大小算法
        xPropLayout.SetCSSTag("soul_equip");

        //------------加载属性列表-------------
        XLayout xRow;

        int starLevel = sEquip.GetInt("star_level");
        List<string> starLevelIDs = sEquip.GetStringList("star_level_ids");
        JsonTree addSEquipNcp = m_soulEquipCtrl.GetSoulEquipNcp(sEquip); // 魂器基础属性(从数据库)
		// Holds the numeric properties of the current star level. At star level 0 it stays empty,
		// so every value shows as 0.
		JsonTree tempNcp = new JsonTree();
		if (starLevel > 0)
        {
			JsonTree config = m_soulEquipCtrl.GetStarLevelCfg(m_curSoulEquip.GetString("id"), starLevel);
			tempNcp.AddNumberic(config.GetSubJsonTree("n_cp"));
        }
        JsonTree addEquipNcp = m_soulEquipCtrl.GetEquipAddNcp(sEquip);              // 魂器装备加成属性

        JsonTree enchantItemNcp = m_soulEquipCtrl.GetEnchantAddNcp(sEquip, -1);            // 魂器强化加的属性

        xPropLayout.AddEmptyRow(10);
        // Row names come from the base property set, but the number shown comes from the
        // star-level properties. The equipment and enchant bonuses get extra columns only when
        // they are above zero.
        if (addSEquipNcp.Count > 0)
        {
            foreach (KeyValuePair<string, object> pair in addSEquipNcp)
            {
                string prop = pair.Key;
                xRow = xPropLayout.AddHorizontal();

                UILabel xLabel;
                xRow.AddHorizontal().SetCSSTag("soul_equip/prop_name").AddTextKey(prop, out xLabel);
                xLabel.color = XColorTable.BBCodeToColor("79D1FA");

                float propValue = 0f;
				if (tempNcp != null)
				{
					propValue = tempNcp.GetFloat(prop);
				}

                xRow.AddHorizontal().SetCSSTag("soul_equip/prop_value").AddText(LocalizationMgr.FormatPropValue(prop, propValue), out xLabel);
                xLabel.color = XColorTable.NameToColor("white");
                xLabel.pivot = UIWidget.Pivot.Left;

                float addEquipValue = addEquipNcp.GetFloat(prop);
                if (addEquipValue > 0)
                {
                    // Equipment bonus is shown green and enchant bonus yellow, so the two sources
                    // stay apart in the same row.
                    xRow.AddHorizontal().SetCSSTag("soul_equip/prop_add_value").AddText("+ " + LocalizationMgr.FormatPropValue(prop, addEquipValue), out xLabel);
                    xLabel.color = XColorTable.NameToColor("green");
                    xLabel.pivot = UIWidget.Pivot.Left;
                }

                float enchantNcpValue = enchantItemNcp.GetFloat(prop);
                if (enchantNcpValue > 0)
                {
                    xRow.AddHorizontal().SetCSSTag("soul_equip/prop_add_value").AddText("+ " + LocalizationMgr.FormatPropValue(prop, enchantNcpValue), out xLabel);
                    xLabel.color = XColorTable.NameToColor("yellow");
                    xLabel.pivot = UIWidget.Pivot.Left;
                }
            }
        }
        else
        {
            // With no base properties, one tips row takes the place of the property list.
            xRow = xPropLayout.AddHorizontal();
            xRow.AddHorizontal().SetCSSTag("soul_equip/desc").AddTextKey("s_soul_equip_compound_tips");
        }

        xRow = xPropLayout.AddHorizontal();
        UIWidget xSpecialityTitle;
        xRow.AddHorizontal().SetCSSTag("soul_equip/title").AddWidget("lbl_lace", out xSpecialityTitle);
        UILabel specialityLabel = xSpecialityTitle.GetComponentInChildren<UILabel>();
        specialityLabel.text = "s_speciality";
        specialityLabel.fontSize = 28;
        specialityLabel.color = XColorTable.NameToColor("yellow");

        // activate_skill is a flat list of triples: [i] is the required star level, [i+1] the
        // skill config id and [i+2] the quality used for the border. A six-entry list gives two
        // rows, at i=0 and i=3, so the length has to be a multiple of three.
        List<string> activateSkills = sEquip.GetStringList("activate_skill");
        if (activateSkills != null)
        {
            for (int i = 0; i < activateSkills.Count; i += 3)
            {
                JsonTree skillInfo = ConfigManager.GetConfig("skill", activateSkills[i + 1]);
                xRow = xPropLayout.AddHorizontal();
                __AddSpecialityText(xRow, Convert.ToInt32(activateSkills[i]), starLevel, string.Format(Localization.Get("s_activate_skill"),
                    Localization.Get(skillInfo.GetString("name"))), "soul_equip/activate_desc");

                UIWidget xSkillVb;
                xRow.AddHorizontal().SetCSSTag("soul_equip/skill_vb").AddWidget("soul_equipui_viewbox_small", out xSkillVb);

                xSkillVb.GetComponent<XViewBox>().SetSkill(skillInfo);
                xSkillVb.GetComponent<XViewBox>().SetBorder(XViewBox.GetSkillQualityBoder(Convert.ToInt32(activateSkills[i + 2])));
            }
        }

        // Entry i unlocks at star level i+1, and only entries with a special_prop get a row. At
        // star level 2, entries 0 and 1 show the activated text with their value, and entry 2
        // shows the unlock text.
        for (int i = 0; i < starLevelIDs.Count; ++i)
        {
            string starLevelID = starLevelIDs[i];
            JsonTree starLevelInfo = ConfigManager.GetConfig("soul_equip_star_level", starLevelID);
            string specialProp = starLevelInfo.GetString("special_prop");
            if (!string.IsNullOrEmpty(specialProp))
            {
                xRow = xPropLayout.AddHorizontal();
                if (starLevel >= i + 1)
                {
                    __AddSpecialityText(xRow, i + 1, starLevel, string.Format(Localization.Get("s_had_activated_special_property"),
                        Localization.Get(specialProp), starLevelInfo.GetFloat("n_cp." + specialProp)), "soul_equip/special_prop");
                }
                else
                {
                    __AddSpecialityText(xRow, i + 1, starLevel, Localization.Get("s_activate_special_property"), "soul_equip/special_prop");
                }
            }
        }
        // The last row always describes the special state reached at max star level. Its text
        // switches to the activated form only when the star level equals the max exactly.
        int maxStarLevel = SoulEquipController.GetSoulEquipMaxStarLevel(m_curSoulEquip);
        xRow = xPropLayout.AddHorizontal();
        string specialStateID = SoulEquipController.GetSoulEquipSpecialStateID(m_curSoulEquip);
        JsonTree specialState = ConfigManager.GetConfig("effect", specialStateID);
        string propKey = specialState.GetString("numeric_type");
        string propName = Localization.Get(propKey);
        string mutate_value = LocalizationMgr.FormatPropValue(propKey, specialState.GetFloat("base_value_added"));

        if (starLevel == maxStarLevel)
		{
            __AddSpecialityText(xRow, maxStarLevel, starLevel, string.Format(Localization.Get("s_had_activated_special_state"), propName, mutate_value), "soul_equip/special_prop");
		}
        else
		{
            __AddSpecialityText(xRow, maxStarLevel, starLevel, string.Format(Localization.Get("s_activate_special_state"), propName, mutate_value), "soul_equip/special_prop");
		}

		xPropLayout.Layout();
		NGUIEx.GetWidget<UIScrollView>(xSEquipPanel, "PropInfo").ResetPosition();
    }

    /// <summary>
    /// Adds a small view box built from the soul equip's config entry, not the instance, with a
    /// border picked by the required star level, followed by the description. The text is green
    /// when unlocked and gray otherwise: required 3 at current 2 gives gray.
    /// </summary>
    private void __AddSpecialityText(XLayout row, int starLevel, int curStarLevel, string desc, string cssTag = "soul_equip/activate_desc")
    {
        JsonTree soulEquipCfg = ConfigManager.GetConfig("soul_equip", m_curSoulEquip.GetString("id"));

        UIWidget xSpecialityVb;
        row.AddHorizontal().SetCSSTag("soul_equip/soul_equip_vb").AddWidget("soul_equipui_viewbox_small", out xSpecialityVb);
        xSpecialityVb.GetComponent<XViewBox>().SetSoulEquip(soulEquipCfg, false);
        xSpecialityVb.GetComponent<XViewBox>().SetBorder(XViewBox.GetSoulEquipQualityBorder(starLevel));

        UILabel xDesc;
        row.AddHorizontal().SetCSSTag(cssTag).AddText(desc, out xDesc);
        if (starLevel <= curStarLevel)
        {
            xDesc.color = XColorTable.NameToColor("green");
        }
        else
        {
            xDesc.color = XColorTable.NameToColor("gray");
        }
    }

    /// <summary>
    /// At max star the function buttons replace the needed-equipment list and the activate button
    /// is hidden. Below max, the list is shown and filled for the next star.
    /// </summary>
    private void UpdateEquipCompoundUI(JsonTree sEquip)
    {
        GameObject xSEquipPanel = GameObjectEx.FindSubObjectRecursive(gameObject, "SEquipCompoundPanel");

        // 魂器满星级
        if (SoulEquipController.IsSoulEquipMaxStarLevel(sEquip))
        {
            GameObject xSEquipFuncBtns = GameObjectEx.FindSubObject(xSEquipPanel, "SEquipFuncBtns");
            xSEquipFuncBtns.SetActive(true);
            GameObjectEx.FindSubObject(xSEquipPanel, "NeedEquip").SetActive(false);

            GameObject activateStartLevelBtn = GameObjectEx.FindSubObject(xSEquipPanel, "ActivateStarLevel");
            activateStartLevelBtn.SetActive(false);

            UIButton goEnchantBtn = NGUIEx.GetWidget<UIButton>(xSEquipFuncBtns, "GoEnchant");
            NGUIEx.SetListener(goEnchantBtn, () =>
            {
                UISoulEquipMain.ShowSEquipSubUI("SoulEquipEnchantUI", m_hero, m_curSoulEquip);
            });

            UIButton goRuneBtn = NGUIEx.GetWidget<UIButton>(xSEquipFuncBtns, "GoRune");
            // At max star only enchanting is offered; the rune button stays disabled.
            goRuneBtn.isEnabled = false;
        }
        else
        {
            GameObjectEx.FindSubObject(xSEquipPanel, "SEquipFuncBtns").SetActive(false);
            GameObjectEx.FindSubObject(xSEquipPanel, "NeedEquip").SetActive(true);

            UpdateNeedEquipPanel(sEquip);
        }
    }

    /// <summary>
    /// Fills one slot per need_item entry of the next star level's config. The slot index i is also
    /// the key into the soul equip's "equips" subtree and the slot_id passed to EquipUI.
    /// </summary>
    private void UpdateNeedEquipPanel(JsonTree sEquip)
    {
        GameObject xSEquipPanel = GameObjectEx.FindSubObjectRecursive(gameObject, "SEquipCompoundPanel");

        //------------加载所需的装备列表-------------
        int starLevel = SoulEquipController.GetSoulEquipStarLevel(sEquip) + 1;
        JsonTree starLevelConfig = m_soulEquipCtrl.GetStarLevelCfg(sEquip.GetString("id"), starLevel);
        List<string> needItems = starLevelConfig.GetStringList("need_item");
        JsonTree sEquipEquips = sEquip.GetSubJsonTree("equips");

        XList xList = NGUIEx.GetWidget<XList>(xSEquipPanel, "NeedEquip");
        // Resized first so that xList[i] exists for every needed item.
        xList.Resize(needItems.Count);

        for (int i = 0; i < needItems.Count; i++)
        {
            string needItemID = needItems[i];
            JsonTree needItemCfg = ConfigManager.GetConfig("item", needItemID);

            XViewBox vb = xList[i].GetComponent<XViewBox>();
            vb.showTip = false;

            // Each slot takes one of three states: equipped (shows the equipped instance), owned
            // but not equipped (gray, with a marker from IsCanOnEquip), or not owned (gray, with
            // compound or missing text).
            if (m_soulEquipCtrl.IsOnEquip(sEquip, i.ToString()))
            {
                JsonTree equip = sEquipEquips.GetSubJsonTree(i.ToString());
                // Links the equipped instance to its item config before the view box displays it.
                equip.prototype = needItemCfg;
                vb.SetItem(equip);
                xList[i].GetComponent<XViewBox>().SetListener(JsonTree.Create(new object[] { "hero", m_hero, "equip", equip, "soulEquip", m_curSoulEquip, "slot_id", i }), ShowEquipUI);
            }
            else
            {
                if (m_itemCtrl.GetItemCount(needItemCfg.GetString("id")) > 0)
                {
                    vb.SetItem(needItemCfg);
                    vb.SetGray(true);
                    xList[i].GetComponent<XViewBox>().SetListener(JsonTree.Create(new object[] { "hero", m_hero, "equip", needItemCfg, "soulEquip", m_curSoulEquip, "slot_id", i }), ShowEquipUI);

                    if (m_soulEquipCtrl.IsCanOnEquip(needItemCfg, m_hero))
                    {
                        vb.SetRTPlus(true);
                        UILabel rdl = vb.SetBottomText(Localization.Get("s_can_equip_on"));
                        rdl.color = XColorTable.NameToColor("yellow");
                    }
                    else
                    {
                        vb.SetRTPlusGray(true);
                        UILabel rdl = vb.SetBottomText(Localization.Get("s_not_equip_on"));
                        rdl.color = XColorTable.NameToColor("white");
                    }
                }
                else
                {
                    vb.SetItem(needItemCfg);
                    vb.SetGray(true);
                    if (m_itemCtrl.IsCanCompound(needItemID))
                    {
                        UILabel rdl = vb.SetBottomText(Localization.Get("s_can_compound_equip"));
                        if (m_soulEquipCtrl.IsCanOnEquip(needItemCfg, m_hero))
                        {
                            vb.SetRTPlus(true);
                            rdl.color = XColorTable.NameToColor("yellow");
                        }
                        else
                        {
                            vb.SetRTPlusGray(true);
                            rdl.color = XColorTable.NameToColor("white");
                        }
                    }
                    else
                    {
                        UILabel rdl = vb.SetBottomText(Localization.Get("s_have_not_equip"));
                        rdl.color = XColorTable.NameToColor("white");
                    }
                    // Slots for items the player does not own still open EquipUI, so the item can
                    // be compounded from there.
                    xList[i].GetComponent<XViewBox>().SetListener(JsonTree.Create(new object[] { "hero", m_hero, "equip", needItemCfg, "soulEquip", m_curSoulEquip, "slot_id", i }), ShowEquipUI);
                }
            }
        }

        GameObject xActivateStarLevelBtn = GameObjectEx.FindSubObject(xSEquipPanel, "ActivateStarLevel");
        // The activate button only appears when the controller reports that every requirement for
        // the next star is met.
        if (m_soulEquipCtrl.IsCanActivateStarLevel(m_hero, m_curSoulEquip.GetString("id")))
        {
            xActivateStarLevelBtn.SetActive(true);
            NGUIEx.SetListener(xActivateStarLevelBtn.GetComponent<UIButton>(), delegate()
            {
                // Hidden before the request is sent, so further clicks cannot send it again while
                // the reply is pending.
                xActivateStarLevelBtn.SetActive(false);
                // The soul equip and combat power are captured before the request so the level-up
                // screen can compare old and new values.
                JsonTree soulEquip = m_curSoulEquip;
                int oldCombatPower = HeroController.GetCombatPower(m_hero);
                m_soulEquipCtrl.ActivateStarLevel(m_hero, soulEquip.GetString("id"), delegate(JsonTree o)
                {
                    // The reply can arrive after the panel has closed; in that case no animation
                    // is played.
                    if (!IsActive())
                    {
                        return;
                    }

                    PlayActivateStarLevelAnima(soulEquip, oldCombatPower);
                });
            });
        }
        else
        {
            xActivateStarLevelBtn.SetActive(false);
        }
    }

    /// <summary>
    /// The head box glows while clones of the needed-equipment boxes fly to it. When they arrive,
    /// and only if the panel is still active, the glow stops, the panel is rebuilt for the new star
    /// level and the level-up screen opens with the earlier combat power.
    /// </summary>
    private void PlayActivateStarLevelAnima(JsonTree soulEquip, int oldCombatPower)
    {
        GameObject sefuiObj = GameObjectEx.FindSubObjectRecursive(gameObject, "SEquipCompoundPanel");
        XViewBox headVb = NGUIEx.GetWidget<XViewBox>(sefuiObj, "SEquipHead");
        headVb.StartGlow("vb_glow");
        IEnumerable<GameObject> vbs = GameObjectEx.GetSubObjects(GameObjectEx.FindSubObject(sefuiObj, "NeedEquip"));
        UIFlyGameObjectList.FlyToClone(vbs, headVb.transform.position, 1f, 0.05f, 0.9f, delegate()
        {
            if (!IsActive())
            {
                return;
            }

            headVb.EndGlow();
            UpdateSEquipCompoundUI();
			UIMgr.instance.ShowUI("SoulEquipStarLevelUpUI", JsonTree.Create(new object[] { "oldCombatPower", oldCombatPower, "hero", m_hero, "soulEquip", soulEquip }));
        });
    }

	private void ShowEquipUI(JsonTree ps)
	{
		// Passes the slot parameters through unchanged.
		UIMgr.instance.ShowUI("EquipUI", ps);
	}

	/// <summary>
	/// Reads slot_id and item from the event data, animates that slot, then rebuilds the panel and
	/// floats the item's property gains. The local slotID hides the public field of the same name.
	/// </summary>
	private void NotifyOnEquip(JsonTree userdata)
	{
		int slotID = userdata.GetInt("slot_id");
		JsonTree item = userdata.GetSubJsonTree("item");
		this.PlayOnEquipAnima(slotID, item, delegate(XEvent o)
		{
			if (!IsActive())
			{
				return;
			}

			UpdateSEquipCompoundUI();
            FlowAddProp(item);
		});
	}

    /// <summary>
    /// One floating tip per n_cp entry, as the localized name plus the raw value. A missing n_cp
    /// shows no tips.
    /// </summary>
    private void FlowAddProp(JsonTree item)
    {
        JsonTree n_cp = item.GetSubJsonTree("n_cp");
        if (n_cp != null)
        {
            Vector3 flowPos = GameObjectEx.FindSubObjectRecursive(this.gameObject, "FlowTipPos").transform.position;
            foreach (KeyValuePair<string, object> pair in n_cp)
            {
                UIFlowTip.FlowTip(flowPos, Localization.Get(pair.Key) + " +" + pair.Value.ToString(), "flow_tip", "sound/ui_soul_equip_prop_add");
            }
        }
    }

	/// <summary>
	/// Puts the item into the slot's box, sets its scale to 2.5 times the original and tweens it
	/// back over vbOnEquipScaleDelay. The glow starts at that delay and ends, calling cb, at grow
	/// plus scale delay. If the panel is inactive or an exception is caught, cb is never called and
	/// no refresh follows.
	/// </summary>
	private void PlayOnEquipAnima(int slotID, JsonTree item, CsCallbackFunc cb)
    {
        try
        {
            if (!IsActive())
            {
                return;
            }

            GameObject xSEquipPanel = GameObjectEx.FindSubObjectRecursive(gameObject, "SEquipCompoundPanel");
            // The TimeSequence component is reused and cleared before the two timed actions are
            // queued.
            TimeSequence ts = gameObject.CheckAddComponent<TimeSequence>();
            ts.Clear();

            // 球球飞到位
			XList equips = NGUIEx.GetWidget<XList>(xSEquipPanel, "NeedEquip");
			XViewBox viewbox = equips[slotID].GetComponentInChildren<XViewBox>();
			viewbox.SetItem(item);

			// 放大
            Vector3 originScale = viewbox.transform.localScale;
			Vector3 targetScale = originScale * 2.5f;
			viewbox.transform.localScale = targetScale;
            TweenScale.Begin(viewbox.gameObject, vbOnEquipScaleDelay, originScale);

			// 开始闪光
            ts.AddDelayedAction(vbOnEquipScaleDelay, null,
                (userdata, __no) =>
                {
                    viewbox.StartGlow("vb_glow");
                });

			// 闪光结束
            ts.AddDelayedAction(vbOnEquipGrowDelay + vbOnEquipScaleDelay, null,
                (userdata, __no) =>
                {
                    viewbox.EndGlow();
					cb(null);
                });

			ts.Begin();
        }
        catch (Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    /// <summary>
    /// Sends the activation for the current soul equip and, on reply, tells SoulEquipMainUI to
    /// refresh.
    /// </summary>
    private void ActivateStarLevel(JsonTree fragment)
    {
        m_soulEquipCtrl.ActivateStarLevel(m_hero, m_curSoulEquip.GetString("id"), delegate(JsonTree o)
        {
            UIMgr.instance.OnEvent("SoulEquipMainUI", "NotifyUpdateUI");
        });
    }

    /// <summary>
    /// Refreshes only the buttons and the needed-equipment list, not the property rows.
    /// </summary>
    private void NotifyItemCompound()
    {
        UpdateEquipCompoundUI(m_curSoulEquip);
    }
}
