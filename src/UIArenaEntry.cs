/*
 * Hub screen with three feature panels: arena, twm and the one under "wangming". Each show
 * re-reads the main actor's controllers and rebuilds all three panels. MutualActivate picks the
 * "joined" or "not_joined" detail child and returns it, so only the active branch gets filled.
 */
using UnityEngine;

public class UIArenaEntry : XUI
{
	ArenaController m_arenaCtrl;
	TwmController m_twmCtrl;
	MainActorController m_actorCtrl;
	FeatureController m_featureCtrl;

	UIArenaEntry()
	{
		isNeedGoBack = true;
		uiType = UI_TYPE.FULL_SCREEN;
		modal = MODAL_TYPE.MODAL_WITH_BLUR;
	}
	
	protected override void
	OnStart ()
	{
		base.OnStart ();
	}
	
	protected override void
	OnShow(XEvent e)
	{
		base.OnShow (e);
		
		UIMgr.instance.ShowUI ("SystemBar");

		m_arenaCtrl = GlobalManager.main_actor.GetArenaController();
		m_twmCtrl = GlobalManager.main_actor.GetTwmController();
		m_actorCtrl = GlobalManager.main_actor.GetMainActorController ();
		m_featureCtrl = GlobalManager.main_actor.GetFeatureController ();
		UpdateUI ();
	}
	
	void
	UpdateUI()
	{
		UpdateArena ();
		UpdateTwm ();
		UpdateWml ();
	}

	void
	UpdateArena()
	{
		GameObject root = xSubObject ("arena");

		UIButton join = root.GetWidget<UIButton> ("join");

		// When the arena is closed, the button is disabled and gets no listener in this branch.
		if (!m_arenaCtrl.IsOpen())
		{
			root.FindSubObject("detail_area").MutualActivate("not_joined");

			join.isEnabled = false;
		}
		else
		{
			join.isEnabled = true;

			GameObject joined = root.FindSubObject("detail_area").MutualActivate("joined");
			joined.GetWidget<UILabel>("stars/val").text = m_arenaCtrl.stars_weekly.ToString();
			joined.GetWidget<UILabel>("rank/val").text = m_arenaCtrl.rank_desc;

			join.SetListener(delegate() {
				UIMgr.instance.ShowUI("ArenaUI");
			});		
		}
	}

	void
	UpdateTwm()
	{
		GameObject root = xSubObject ("twm");

		UILabel condition = root.GetWidget<UILabel> ("condition");

		// The condition text names the nobility that the twm feature config requires.
		condition.text = string.Format (Localization.Get ("s_twm_cond_simple"), ArenaController.GetNobilityName (ConfigManager.GetConfig ("feature", "twm").GetInt ("need_nobility"))).ToString ();

		UIButton join = root.GetWidget<UIButton> ("join");

		// A tw of 0 counts as not yet assessed, so the button leads to the assessment screen
		// instead of matching.
		if (m_twmCtrl.tw == 0)
		{
			root.FindSubObject ("detail_area").MutualActivate ("not_joined");

			NGUIEx.SetTextKey (join, "s_assess_tw");

			join.SetListener (delegate() {
				UIAssessTw.Show ();
			});
		}
		else
		{
			GameObject joined = root.FindSubObject ("detail_area").MutualActivate ("joined");
			joined.GetWidget<UILabel> ("tw/val").text = LocalizationMgr.FormatNumber (m_twmCtrl.tw);
			joined.GetWidget<UILabel> ("rank/val").text = m_twmCtrl.rank.ToString ();

			NGUIEx.SetTextKey (join, "s_start_match");
			join.SetListener (delegate() {
				UITwm.Show ();
			});	
		}

		// Whether the button is enabled depends only on IsOpen and is set after the branch above,
		// so the assess and match buttons can both be disabled.
		if (m_twmCtrl.IsOpen ())
		{
			join.isEnabled = true;
		}
		else
		{
			join.isEnabled = false;
		}
	}
	
	void
	UpdateWml()
	{
		GameObject root = xSubObject("wangming");
		
		UILabel condition = root.GetWidget<UILabel>("condition");
		
		JsonTree wml_conf = ConfigManager.GetConfig("feature", "wml");
		// Only the first entry of limit_level goes into the condition text.
		condition.text = string.Format(Localization.Get("s_wml_cond_simple"), wml_conf.GetIntList("limit_level")[0], ArenaController.GetNobilityName(wml_conf.GetInt("need_nobility"))).ToString();
		
		UIButton join = root.GetWidget<UIButton>("join");
		
		// This button is never disabled here. The open check runs at click time and shows the
		// feature's unlock text when the feature is closed.
		join.SetListener(delegate() {
			if (m_featureCtrl.IsFeatureOpen("wml"))
			{
				GlobalManager.main_actor.GetWmlController ().OpenWmlUI ();
			}
			else
			{
				string s = m_featureCtrl.GetFeatureOpenStr ("wml");
				UIMgr.instance.ShowMessage (s);
			}
		});
	}
}
