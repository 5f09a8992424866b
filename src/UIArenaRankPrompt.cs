/*
 * Shows an arena rank popup. The static Show packs the highest and current rank fractions and a
 * diamond count into a JsonTree under fixed keys, and OnShow reads them back under the same keys
 * to fill four labels.
 */
using UnityEngine;
using System;

public class UIArenaRankPrompt : XUI
{
	private UIArenaRankPrompt()
	{
	}
	
	protected override void OnShow(XEvent e)
	{
		base.OnShow(e);

        float highestRP = e.ps.GetFloat("highest_rank_percent");
        float currentRP = e.ps.GetFloat("current_rank_percent");
        int diamonds = e.ps.GetInt("diamonds");

        // Rounding to two places comes before the "p" format, which multiplies by 100, so only
        // whole percentage points remain: 0.1234 becomes 0.12 and shows as 12 percent.
        xLabel("Highest").text = Math.Round(highestRP, 2).ToString("p");
        xLabel("Current").text = Math.Round(currentRP, 2).ToString("p");
        xLabel("UpValue").text = Math.Round(currentRP - highestRP, 2).ToString("p");        
        xLabel("Diamonds").text = diamonds.ToString();
    }
    
    public static void Show(float highestRankPercent, float currentRankPercent, int diamonds)
    {
        UIMgr.instance.ShowUI("ArenaRankPromptUI",
            JsonTree.Create(
                "highest_rank_percent", highestRankPercent,
                "current_rank_percent", currentRankPercent,
                "diamonds", diamonds
            ));
    }
}
