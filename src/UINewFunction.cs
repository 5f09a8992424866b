/*
 * Shows a newly unlocked feature and names the next one still to come. ShowNewFunctionTip opens
 * NewFunctionUI with the feature id, and OnShow hands it to UpdateUI. UpdateUI adds a panel with
 * that feature's name and icon from the feature config. It then scans the same config for the
 * nearest open feature still locked by player level and, if one exists, adds a line with its name
 * and unlock level.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class UINewFunction : XUI
{

    UINewFunction()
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
        
        string id = e.ps.GetString("id");

        UpdateUI(id);
    }

    private void UpdateUI(string id)
    {
        JsonTree featureConfig = ConfigManager.GetConfig("feature");
        JsonTree activateFeature = featureConfig.GetSubJsonTree(id);
        int levelNow = GlobalManager.main_actor.GetPropController().GetInt("level");
        var info = xWidget<XLayout>("Content");
        info.Clear();
        info.auto_adjust_size = true;

        XLayout line;
        UIWidget myGroup;

        line = info.AddHorizontal();
        line.AddWidget("FunctionInfoPanel", out myGroup);
        myGroup.GetWidget<UILabel>("Name").SetTextKey(activateFeature.GetString("name"));
        myGroup.GetWidget<UISprite>("Icon").SetSpriteName(activateFeature.GetString("icon"));

        // Ends up holding the open feature with the lowest first limit_level above the player
        // level (the first in config order on a tie).
        string nextActiveID = string.Empty;
        // Starting at int.MaxValue lets any open feature above the player's level replace it; if
        // none qualifies, nextActiveID stays empty and no hint row is added.
        int nextLevel = int.MaxValue;
        foreach (KeyValuePair<string, object> e in featureConfig)
        {
            JsonTree value = e.Value as JsonTree;
            Boolean isClose = value.GetBool("is_close");

            // Only the first element of limit_level is compared; features marked is_close are
            // skipped.
            List<int> limitLevelList = value.GetIntList("limit_level");
            if (isClose)
            {
                continue;
            }
            if (limitLevelList[0] > levelNow && limitLevelList[0] < nextLevel)
            {
                // Stores the entry's own id field, which is later used as the config key in the
                // lookup below, so that field and the entry key must agree.
                nextActiveID = value.GetString("id");
                nextLevel = limitLevelList[0];
            }
        }

        if (!string.IsNullOrEmpty(nextActiveID))
        {
            JsonTree nextFeature = featureConfig.GetSubJsonTree(nextActiveID);
            string nameStr = Localization.Get(nextFeature.GetString("name"));
            int level = nextFeature.GetIntList("limit_level")[0];

            line = info.AddHorizontal().SetCSSTag("new_function_next_activate");
            UILabel promptLabel;
            line.AddText(string.Format(Localization.Get("s_next_activate_function"), nameStr, level), out promptLabel);
            // Size and colour are set on the label after it is added, so they replace whatever the
            // tagged line gives it.
            promptLabel.fontSize = 28;
            promptLabel.color = Color.white;
        }
        info.Layout();
    }

    public static void ShowNewFunctionTip(string id)
    {
        UIMgr.instance.ShowUI("NewFunctionUI", JsonTree.Create( "id",id));
    }
}
