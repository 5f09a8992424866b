/*
 * Modal popup for a soul equip that has just gained a star level. It shows the old and new look
 * with quality borders and names, a table of property values before and after, and, if the new
 * level has one, the activated skill. OnShow takes the equip's current "star_level" as the new
 * level and builds the old state from level minus one. The star level also serves as the quality
 * index for borders and "soul_equip_quality" config. All rows are added into "Content", which is
 * laid out once at the end, and errors inside the try are logged.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class UISoulEquipStarLevelUp : XUI 
{
	UISoulEquipStarLevelUp()
	{
		modal = MODAL_TYPE.MODAL_WITH_DARK;
		m_clickThrough = true;
	}

	protected override void OnStart()
	{
		base.OnStart();
	}

	protected override void OnShow(XEvent e)
	{
		base.OnShow(e);

		PropController propCtrl = GlobalManager.main_actor.GetPropController();
		SoulEquipController sEquipCtrl = GlobalManager.main_actor.GetSoulEquipController();

		JsonTree hero = e.ps.GetSubJsonTree("hero");
		JsonTree soulEquip = e.ps.GetSubJsonTree("soulEquip");
		int oldCombatPower = e.ps.GetInt("oldCombatPower");

		// This is the equip's current (new) level. For star_level 3, cfg is level 3's config and
		// cfgL is level 2's.
		int lastStarLevel = soulEquip.GetInt("star_level");
		JsonTree cfg = sEquipCtrl.GetStarLevelCfg(soulEquip.GetString("id"), lastStarLevel);
		JsonTree cfgL = sEquipCtrl.GetStarLevelCfg(soulEquip.GetString("id"), lastStarLevel - 1);

		// Whether the config has "activate_skill" decides if a skill row is added below the
		// properties.
		JsonTree activateSkill = cfg.GetSubJsonTree("activate_skill");
		bool hasActivateSkill = activateSkill != null;

		try
		{
			XLayout xlayout = xWidget<XLayout>("Content");
			xlayout.Clear();

			xlayout.auto_adjust_size = true;
			xlayout.SetCSSTag("soul_equip_star_level_up");

			UIWidget xWidget;
			XLayout xLine = xlayout.AddHorizontal();

			xLine.AddHorizontal().SetCSSTag("soul_equip_star_level_up/min_line_width").AddWidget("soulEquipLevelUpPanel", out xWidget);
			XViewBox xViewBoxLast = NGUIEx.GetWidget<XViewBox>(xWidget, "last_soul_equip");

			xViewBoxLast.SetSoulEquip(soulEquip, false, -1);

			// The left box uses quality one below the current level. Star 3 gives a quality 2
			// border and name on the left and quality 3 on the right.
			int qualityL = lastStarLevel - 1;
			xViewBoxLast.SetBorder(XViewBox.GetSoulEquipQualityBorder(qualityL));

			JsonTree qualityLCfg = ConfigManager.GetConfig("soul_equip_quality", qualityL.ToString());

			UILabel xLabelQualityLast = NGUIEx.GetWidget<UILabel>(xWidget, "last_soul_equip_quality");
			NGUIEx.SetTextKey(xLabelQualityLast, qualityLCfg.GetString("name"));

			XViewBox xViewBoxCur = NGUIEx.GetWidget<XViewBox>(xWidget, "cur_soul_equip");

			xViewBoxCur.SetSoulEquip(soulEquip, false, -1);
			xViewBoxCur.SetBorder(XViewBox.GetSoulEquipQualityBorder(lastStarLevel));

			UILabel xLabelQualityCur = NGUIEx.GetWidget<UILabel>(xWidget, "cur_soul_equip_quality");

			JsonTree qualityCurCfg = ConfigManager.GetConfig("soul_equip_quality", lastStarLevel.ToString());

			xLabelQualityCur = NGUIEx.GetWidget<UILabel>(xWidget, "cur_soul_equip_quality");

			NGUIEx.SetTextKey(xLabelQualityCur, qualityCurCfg.GetString("name"));

			// prop:
			xlayout.AddHorizontal().SetCSSTag("soul_equip_star_level_up/min_line_width").AddWidget("soulEquipLevelUpProp", out xWidget);

			XList xList = NGUIEx.GetWidget<XList>(xWidget, "Properties");

			// With no config for the level below, every property starts from 0. Otherwise the old
			// value is read from the previous "n_cp" under the same key. Rows always follow the
			// new level's "n_cp", so a key present only in the previous level is not shown.
			if (cfgL == null)
			{
				JsonTree starLevelUpPropList = cfg.GetSubJsonTree("n_cp");
				xList.Resize(starLevelUpPropList.Count);

				int idx = 0;

				foreach (KeyValuePair<string, object> node in starLevelUpPropList)
				{
					SetText(xList[idx], node.Key, 0, Convert.ToSingle(node.Value), idx);

					idx++;
				}
			}
			else
			{
				JsonTree starLevelLastPropList = cfgL.GetSubJsonTree("n_cp");
				JsonTree starLevelUpPropList = cfg.GetSubJsonTree("n_cp");

				xList.Resize(starLevelUpPropList.Count);

				int idx = 0;

				foreach (KeyValuePair<string, object> node in starLevelUpPropList)
				{
					SetText(xList[idx], node.Key, starLevelLastPropList.GetFloat(node.Key), Convert.ToSingle(node.Value), idx);
					idx++;
				}
			}

			// xWidget now refers to the property panel, so this scroll view is reset to the start
			// after the rows are filled.
			xWidget.GetComponentInChildren<UIScrollView>().ResetPosition();

			if (hasActivateSkill)
			{
				ShowSkillInfo(xlayout, activateSkill.GetString("skill_id"), activateSkill.GetInt("quality"));
			}

			// Runs after every row, including the optional skill row, is added, so the auto-sized
			// layout includes them all.
			xlayout.Layout();
		}
		catch (Exception ex)
		{
			GlobalManager.LogException(ex);
		}
	}

	/// <summary>
	/// Fills one property row with the localized name, the old value in green, and the new value in
	/// yellow if it rose or green otherwise. The background shows on even rows (0, 2, 4…), which
	/// gives alternating stripes.
	/// </summary>
	void SetText(UIWidget panel, string propName, float valueFrom, float valueTo, int idx)
	{
		NGUIEx.SetTextKey(NGUIEx.GetWidget<UILabel>(panel, "title"), propName);

		UILabel xLabel = NGUIEx.GetWidget<UILabel>(panel, "last_val");
		xLabel.color = XColorTable.NameToColor("green");

		xLabel.text = LocalizationMgr.FormatPropValue(propName, valueFrom);

		UILabel xLabel2 = NGUIEx.GetWidget<UILabel>(panel, "cur_val");

		if (valueFrom < valueTo)
		{
			xLabel2.color = XColorTable.NameToColor("yellow");
		}
		else
		{
			xLabel2.color = XColorTable.NameToColor("green");
		}

		xLabel2.text = LocalizationMgr.FormatPropValue(propName, valueTo);

		GameObject bg = panel.gameObject.FindSubObject("bg");
		bg.SetActive(idx % 2 == 0);
	}

	/// <summary>
	/// Adds a row with the skill's icon and a sentence naming the skill and its new quality. The
	/// quality text key is "s_quality_" plus the number, so quality 2 looks up "s_quality_2".
	/// </summary>
	void ShowSkillInfo(XLayout xlayout, string skillID, int quality)
	{
		JsonTree cfg = ConfigManager.GetConfig("skill", skillID);
	
		XLayout l = xlayout.AddHorizontal();

		UIWidget xWidget;

		l.AddHorizontal().SetCSSTag("soul_equip_star_level_up/min_line_width").AddWidget("activateSkillQualityPanel", out xWidget);
		xWidget.GetComponentInChildren<XViewBox>().SetSkill(cfg);

		JsonTree skillQualityCfg = SkillController.GetSkillQualityConfig(cfg);

		string qualityColor = XColorTable.ColorToBBCode(XColorTable.QualityToColor(quality));

		string skillName = Localization.Get(cfg.GetString("name"));

		xWidget.gameObject.FindSubObject("Desc").GetComponent<UILabel>().text = string.Format(Localization.Get("s_activate_skill_new_quality"), skillName, Localization.Get("s_quality_" + quality));
	}
}
