/*
 * Shows a newly obtained hero, or the hero stone it turned into, in a dark modal. OnShow caches
 * the payload, the previewer, the close button and two anchor positions, then UpdateUI loads the
 * hero model. In instant mode the model is placed at the end anchor and the details are filled at
 * once. Otherwise the model starts enlarged at the begin anchor, waits three seconds on a
 * TimeSequence, then tweens back to normal scale and the end anchor. Only after that does
 * UpdateContent fill the details and show the close button. Closing asks the box reward UI to
 * resume its animation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIGetHero : XUI
{
	/// <summary>
	/// Read from the payload's "instant" flag on every show; it chooses immediate placement or the
	/// delayed slide-in.
	/// </summary>
	bool m_isInstant = false;
	GameObject m_xPreviewer;
	GameObject m_closeBtn;
	Vector3 m_endPos;
	Vector3 m_beginPos;
	/// <summary>
	/// Payload passed to Show. It needs "id"; for a hero-stone result it also needs "type" and
	/// "decompose_item".
	/// </summary>
	JsonTree m_ps;
	UIGetHero()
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
		m_ps = e.ps;
		m_xPreviewer = gameObject.FindSubObjectRecursive("Previewer");
		m_closeBtn = gameObject.FindSubObjectRecursive("Close");
		m_beginPos = gameObject.FindSubObjectRecursive("PreviewBeginPos").transform.localPosition;
		m_endPos = gameObject.FindSubObjectRecursive("PreviewEndPos").transform.localPosition;
		m_isInstant = m_ps.GetBool("instant");
		UIMgr.instance.PlaySound("sound/ui_get_hero");
		UpdateUI();
	}

	void UpdateUI()
	{
		// The details and the close button stay hidden until UpdateContent runs, so the screen
		// cannot be dismissed before the reveal ends.
		gameObject.FindSubObjectRecursive("Content").SetActive(false);
		m_closeBtn.SetActive(false);
		string id = m_ps.GetString("id");
		JsonTree cfg = ConfigManager.GetConfig("object", id);

		if (m_isInstant)
		{
			m_xPreviewer.transform.localPosition = m_endPos;
			XModelPreviewer previewer = m_xPreviewer.GetComponent<XModelPreviewer>();
			previewer.prefixAnimName = "Win";
			previewer.rttNo = 1;
			previewer.PreviewModel(cfg.GetString("res_path"), cfg.GetFloat("scale"));
			UpdateContent();
		}
		else
		{
			m_xPreviewer.transform.localPosition = m_beginPos;
			// Starts at 1.5 times normal size; MovePreview later tweens the scale back to
			// Vector3.one in 0.2 s.
			m_xPreviewer.SetScale(Vector3.one * 1.5f);
			XModelPreviewer previewer = m_xPreviewer.GetComponent<XModelPreviewer>();
			previewer.prefixAnimName = "Win";
			previewer.rttNo = 1;
			previewer.PreviewModel(cfg.GetString("res_path"), cfg.GetFloat("scale"));
			TimeSequence timeSeq = gameObject.CheckAddComponent<TimeSequence>();
			// The TimeSequence component stays on this GameObject between shows, so Clear drops
			// any delayed action left from an earlier show before the new one is added.
			timeSeq.Clear();
			timeSeq.AddDelayedAction(3, null, (object _no, int usedata) =>
			{
				MovePreview();
			});
			timeSeq.Begin();
		}
	}

	void MovePreview()
	{
		UITweenSequence tweenSeq = m_xPreviewer.CheckAddComponent<UITweenSequence>();
		tweenSeq.Clear();
		// Scale and position tweeners of 0.2 s each are added; UpdateContent is set as the finish
		// callback, so the details appear only after the movement.
		tweenSeq.AddTweener(JsonTree.Create("type", "scale", "duration", 0.2f, "scale", Vector3.one));
		tweenSeq.AddTweener(JsonTree.Create("type", "position", "duration", 0.2f, "position", m_endPos));
		tweenSeq.SetOnFinished(UpdateContent);
		tweenSeq.Begin();
	}

	void UpdateContent()
	{
		GameObject content = gameObject.FindSubObjectRecursive("Content");
		content.SetActive(true);
		// update attributes
		JsonTree ps = m_ps;
		string type = ps.GetString("type");
		string id = m_ps.GetString("id");
		JsonTree cfg = ConfigManager.GetConfig("object", id);

		HeroController hc = GlobalManager.main_actor.GetHeroController();
		// Looks up the owned hero record by the same config id, so the view box shows the player's
		// copy of the hero rather than the static config.
		JsonTree hero = hc.GetHeroByID(id);
		xWidget<XViewBox>("HeroVb").SetHero(hero);

		UILabel heroNameLabel = xLabel("HeroName").GetComponent<UILabel>();
		string heroName = Localization.Get(cfg.GetString("name"));
		string heroName2 = Localization.Get(cfg.GetString("name2"));
		// The name is shown with the second name in brackets, for example "A" and "B" give "A(B)",
		// and it is tinted by the config quality.
		heroNameLabel.text = heroName + "(" + heroName2 + ")";
		int quality = cfg.GetInt("quality");
		heroNameLabel.color = XColorTable.QualityToColor(quality);
		xLabel("HeroQuality").text = HeroController.QualityToName(quality);

		GameObject heroStone = content.FindSubObjectRecursive("HeroStoneTip");
		GameObject position = content.FindSubObjectRecursive("Position");
		// Any type other than "hero_stone" shows the position panel with the role text and the
		// three talent bars.
		if (type == "hero_stone")
		{
			heroStone.SetActive(true);
			position.SetActive(false);
			// decompose_item is read as [itemId, count]. For example ["5001","30"] shows item 5001
			// with count 30; the count string is used in the tip text and, through
			// Convert.ToInt32, in the view box.
			List<string> itemInfo = ps.GetStringList("decompose_item");
			string itemId = itemInfo[0];
			string useCount = itemInfo[1];

			xLabel("Tips").text = string.Format(Localization.Get("s_hero_to_hero_stone"), Localization.Get(cfg.GetString("name")), useCount);
			XViewBox vb = heroStone.GetWidget<XViewBox>("vb");
			vb.showCount = true;
			vb.SetItem(itemId, Convert.ToInt32(useCount));
		}
		else
		{
			heroStone.SetActive(false);
			position.SetActive(true);

			xLabel("position_desc").SetTextKey(cfg.GetString("position_desc"));
			xWidget<XSmoothSlideBar>("Magical").SetTargetValue(cfg.GetFloat("magical_talent"));
			xWidget<XSmoothSlideBar>("Physical").SetTargetValue(cfg.GetFloat("physical_talent"));
			xWidget<XSmoothSlideBar>("Life").SetTargetValue(cfg.GetFloat("life_talent"));
		}

		m_closeBtn.SetActive(true);
	}

	protected override void OnClose(XEvent e)
	{
		base.OnClose(e);
		// Sent after the base close so the reward box UI can continue its own sequence.
		UIMgr.instance.OnEvent("BoxRewardUI", "NotifyResumeAnimation");
	}

	public static void Show(JsonTree ps)
	{
		UIMgr.instance.ShowUI("GetHeroUI", ps);
	}

	// gift中可能包含英雄、英雄碎片，或者两者都有,优先选择英雄碎片，然后才是英雄
	public static void ShowGetHeroRewards(JsonTree rewards)
	{
		JsonTree heroStoneTree = rewards.GetSubJsonTree("hero_stone");
		if (heroStoneTree != null)
		{
			Show(heroStoneTree);
			return;
		}

		// Reached only when there is no hero_stone sub-tree; if neither sub-tree exists, nothing
		// is shown.
		JsonTree heroTree = rewards.GetSubJsonTree("hero");
		if (heroTree != null)
		{
			Show(heroTree);
			return;
		}
	}

	/// <summary>
	/// Editor test that opens the UI for id "100" in non-instant mode; it needs UIMgr and the main
	/// actor to be running.
	/// </summary>
	[ContextMenu("Show")]
	void Test()
	{
		UIMgr.instance.ShowUI("GetHeroUI", JsonTree.Create("id", "100", "instant", false));
	}
}
