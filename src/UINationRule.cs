/*
 * Lists the entries of the nation_power_exchange config as numbered rows. Each key names a
 * resource, and its value is shown as an integer rate "X rate" next to an icon chosen by key. The
 * list is resized to the config's entry count and then filled in iteration order.
 */
using System;
using System.Collections.Generic;

public class UINationRule : XUI
{
	private UINationRule()
	{
		modal = MODAL_TYPE.MODAL_WITH_DARK;
	}

	protected override void OnStart()
	{
		base.OnStart();
	}

	protected override void OnShow(XEvent e)
	{
		base.OnShow(e);

		UpdateUI();
	}

	private void UpdateUI()
	{
		JsonTree cfg = ConfigManager.GetConfig("nation_power_exchange");

		XList xlist = NGUIEx.GetWidget<XList>(gameObject, "exchange_rule_list");
		// The count and the loop both come from the same tree, so idx stays within the resized
		// list.
		int count = cfg.Count;
		xlist.Resize(count);

		int idx = 0;
		foreach (KeyValuePair<string, object> pair in cfg)
		{
			string prop = pair.Key;
			// A value that cannot convert to an integer throws here and ends the loop.
			int rate = Convert.ToInt32(pair.Value);
			// Keys with no matching branch keep an empty sprite name.
			string iconSpriteName = string.Empty;
			if (prop == "stamina")
			{
				iconSpriteName = "Icon_stamina";
			}
			else if (prop == "energy")
			{
				iconSpriteName = "icon_energy";
			}
			else if (prop == "money")
			{
				iconSpriteName = "Icon_coin";
			}
			else if (prop == "b_score")
			{
				iconSpriteName = "blood_battle_score";
			}
			else if(prop == "honor")
			{
				iconSpriteName = "arena_honor";
			}
            else if (prop == "diamond")
            {
                iconSpriteName = "Icon_diamond";
            }
             
			UIWidget item = xlist[idx];
			item.GetWidget<UILabel>("idx").text = (idx + 1).ToString() + ".";
			item.GetWidget<UISprite>("icon").SetSpriteName(iconSpriteName);
			item.GetWidget<UILabel>("cost_value").text = "X " + rate;

			++idx;
		}
	}
}
