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

    /// <summary>
    /// Expects e.ps to hold "id", a key in the "feature" config.
    /// </summary>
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

        // Ends up holding the last open feature, in config iteration order, whose first
        // limit_level is above the player level. It is not necessarily the lowest such level.
        string nextActiveID = string.Empty;
        foreach (KeyValuePair<string, object> e in featureConfig)
        {
            JsonTree value = e.Value as JsonTree;
            Boolean isClose = value.GetBool("is_close");

            // Assumes every feature has a non-empty limit_level list, closed ones included,
            // because the list is read before the is_close check.
            List<int> limitLevelList = value.GetIntList("limit_level");
            if (isClose)
            {
                continue;
            }
            if (limitLevelList[0] > levelNow)
            {
                nextActiveID = value.GetString("id");
            }
        }

        // When no feature is still locked, the next-feature prompt is left out.
        if (!string.IsNullOrEmpty(nextActiveID))
        {
            JsonTree nextFeature = featureConfig.GetSubJsonTree(nextActiveID);
            string nameStr = Localization.Get(nextFeature.GetString("name"));
            int level = nextFeature.GetIntList("limit_level")[0];

            line = info.AddHorizontal().SetCSSTag("new_function_next_activate");
            UILabel promptLabel;
            line.AddText(string.Format(Localization.Get("s_next_activate_function"), nameStr, level), out promptLabel);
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
