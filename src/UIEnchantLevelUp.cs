/*
 * Shows the result of enchanting a soul equipment: the item before (at its previous enchant level)
 * and after, the combat power before and after, and one row per enchant-added property comparing
 * the old and new bonus. Values come from the event parameters and from SoulEquipController, and
 * the rows are laid out with CSS tags under "soul_equip_star_level_up".
 */
using UnityEngine;
using System;

public class UIEnchantLevelUp : XUI
{
	private UIEnchantLevelUp()
	{
		modal = XUI.MODAL_TYPE.MODAL_WITH_DARK;
		m_clickThrough = true;
	}

	protected override void OnStart()
	{
		base.OnStart();
	}

	protected override void OnShow(XEvent e)
	{
		base.OnShow (e);

		var propCtrl = GlobalManager.main_actor.GetPropController();
		var soulEquipCtrl = GlobalManager.main_actor.GetSoulEquipController();

		JsonTree hero = e.ps.GetSubJsonTree ("hero");
		JsonTree soulEquip = e.ps.GetSubJsonTree ("soulEquip");
		string lastCombatPower = e.ps.GetString ("lastCombatPower");
		string curCombatPower = e.ps.GetString ("curCombatPower");
		int lastEnchantLevel = e.ps.GetInt ("lastEnchantLevel");
		int lastEnchantEnergy = e.ps.GetInt ("lastEnchantEnergy");

		try
		{
			var lastSoulEquip = NGUIEx.GetWidget<XViewBox>(gameObject, "last_soul_equip");
			lastSoulEquip.SetSoulEquip(soulEquip, false);
			lastSoulEquip.SetSoulEquipEnchantLevel(lastEnchantLevel);

			var curSoulEquip = NGUIEx.GetWidget<XViewBox>(gameObject, "cur_soul_equip");
			curSoulEquip.SetSoulEquip(soulEquip, true);

			GameObject combatPowerChanged = gameObject.FindSubObjectRecursive ("CombatPower");
			NGUIEx.GetWidget<UILabel> (combatPowerChanged, "lastValue").text = lastCombatPower;
			NGUIEx.GetWidget<UILabel> (combatPowerChanged, "curValue").text = curCombatPower;

			var contentLayout = xWidget<XLayout>("Content");
			contentLayout.Clear();
			contentLayout.auto_adjust_size = true;
			contentLayout.SetCSSTag("soul_equip_star_level_up");

			JsonTree lastNcp = soulEquipCtrl.GetEnchantAddNcp(soulEquip, lastEnchantLevel);
			// -1 is passed for the current values while the old ones use lastEnchantLevel. Rows
			// follow the keys of the current set, so a property added at this level still gets a
			// row.
			JsonTree curNcp = soulEquipCtrl.GetEnchantAddNcp(soulEquip, -1);
			foreach (var kvp in curNcp)
			{
				var propName = kvp.Key;
				var valueFrom = lastNcp.GetFloat(propName);
				var valueTo = Convert.ToSingle(kvp.Value);
				SetText(contentLayout, propName, valueFrom, valueTo);
			}

			// Layout runs once, after all rows have been added.
			contentLayout.Layout();
		}
		catch (Exception ex)
		{
			GlobalManager.LogException(ex);
		}
	}

	/// <summary>
	/// Builds one row: the property name in green, the old value in white, an arrow sprite, then
	/// the new value in yellow. Both values are prefixed "+ " and formatted per property by
	/// LocalizationMgr.
	/// </summary>
	private void SetText(XLayout xlayout, string propName, float valueFrom, float valueTo)
	{
		UILabel label;
		XLayout propLine = xlayout.AddHorizontal().SetCSSTag("soul_equip_star_level_up/min_line_width");
		propLine.AddHorizontal().SetCSSTag("soul_equip_star_level_up/prop_name").AddTextKey(propName, out label);
		label.color = XColorTable.NameToColor("green");

		propLine.AddHorizontal().SetCSSTag("soul_equip_star_level_up/prop_value").AddText("+ " + LocalizationMgr.FormatPropValue(propName, valueFrom), out label);
		label.color = XColorTable.NameToColor("white");

		UISprite sprite;
		propLine.AddHorizontal().SetCSSTag("soul_equip_star_level_up/arrow_right").AddSprite("arrow_right", out sprite);

		propLine.AddHorizontal().SetCSSTag("soul_equip_star_level_up/prop_value").AddText("+ " + LocalizationMgr.FormatPropValue(propName, valueTo), out label);
		label.color = XColorTable.NameToColor("yellow");
	}
}
