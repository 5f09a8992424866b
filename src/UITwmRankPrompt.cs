/*
 * Small prompt showing best rank, current rank, rank gain and diamonds. Show packs the four ints
 * into a JsonTree under fixed keys, and OnShow reads the same keys back into labels, so both sides
 * must keep those key names matching.
 */
using UnityEngine;

public class UITwmRankPrompt : XUI {
	UITwmRankPrompt()
	{
	}

	protected override void
	OnShow(XEvent e)
	{
		base.OnShow (e);

		int best_rank = e.ps.GetInt ("max_rank");
		int cur_rank = e.ps.GetInt ("cur_rank");
		int diamonds = e.ps.GetInt ("diamonds");

		this.xWidget<UILabel> ("Highest").text = best_rank.ToString ();
		this.xWidget<UILabel> ("Current").text = cur_rank.ToString ();
		this.xWidget<UILabel> ("UpValue").text = e.ps.GetInt ("up_count").ToString ();
		this.xWidget<UILabel> ("Diamonds").text = diamonds.ToString ();
	}

	static public void Show(int best_rank, int cur_rank, int up_count, int diamonds)
	{
		UIMgr.instance.ShowUI ("TwmRankPromptUI", JsonTree.Create (new object[]{"max_rank", best_rank, "cur_rank", cur_rank, "up_count", up_count, "diamonds", diamonds}));
	}
}
