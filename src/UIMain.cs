/*
 * Runs the full-screen main hub: OnStart sets navigation buttons to open other windows, some
 * through a coroutine that logs how long the async show took. OnShow registers property listeners
 * for vip_level, mail_count and level, and guide listeners. It also forwards screen input to the
 * main camera, switches the camera to its City state and refreshes portrait, mailbox, VIP badge,
 * nation power and guide markers. The listeners call these same refresh methods later, and each
 * one rereads current state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class UIMain : XUI
{
	private UIMain()
	{
		isNeedGoBack = true;
		uiType = XUI.UI_TYPE.FULL_SCREEN;
	}

	PropController m_propCtrl;

	protected override void OnStart()
	{
		base.OnStart();

		try{
			xButton("portrait_area").SetListener( () => {
				UIMgr.instance.ShowUI( "ActorDetailUI" );
			});
			xButton("Friend").SetListener( () => {
				var featureCtrl = GlobalManager.main_actor.GetFeatureController();
				// While the friend feature is closed, a message with its opening condition is
				// shown instead of the friend window.
				if(!featureCtrl.IsFeatureOpen("friend")){
					// 功能未开放
					UIMgr.instance.ShowMessage(featureCtrl.GetFeatureOpenStr("friend"));
					return;
				}
				UIMgr.instance.ShowUI("FriendMainUI");
			});
			xButton("Lottery").SetListener( () => {
				UIMgr.instance.ShowUI("LotteryUI");
			});
			xButton("hand_book").SetListener( () => {
				UIMgr.instance.ShowUI("HandbookUI");
			});

			var btn = xButton("Daily");
			btn.SetListener( () => {
				// Started on the global manager, so the coroutine runs on that object rather than
				// on this window's.
				GlobalManager.instance.StartCoroutine(TestShow("DailyTaskUI"));
			});
			var btnC = xButton("Target");
			btnC.SetListener( () => {
				UIMgr.instance.ShowUI("AchievementUI");
			});
			xButton("Hero").SetListener( () => {
				GlobalManager.instance.StartCoroutine(TestShow("HeroListUI"));
			});
			xButton("Item").SetListener( () => {
				GlobalManager.instance.StartCoroutine(TestShow("PacketUI"));
			});
			xButton("nation").SetListener( () => {
				UIMgr.instance.ShowUI("NationDetailUI");
			});
			xButton("SignIn").SetListener( () => {
				GlobalManager.instance.StartCoroutine(TestShow("SignInUI"));
			});
			xButton("Activity").SetListener( () => {
				UIActivity.Show();
			});
		}catch(Exception e){
			GlobalManager.LogException(e);
		}
	}

	IEnumerator TestShow(string uiName)
	{
		float now = Time.time;
		// Waits until ShowUIAsync completes; Time.time is in seconds, so a 0.25 s load logs 250
		// ms.
		yield return GlobalManager.instance.StartCoroutine(UIMgr.instance.ShowUIAsync(uiName));
		var usedTime = Time.time - now;
		Debug.Log("show " + uiName + "used time " + usedTime*1000 + " ms");
	}


	void SetGuidePointListener()
	{
		var guideCtrl = GlobalManager.main_actor.GetComponent<GuideController>();
		// Each guide event key reruns CheckGuidePoint, with this window passed as the owner.
		guideCtrl.SetEventListener("actor", this, (XEvent e)=>{CheckGuidePoint();});
		guideCtrl.SetEventListener("signin", this, (XEvent e)=>{CheckGuidePoint();});
		guideCtrl.SetEventListener("mail", this, (XEvent e)=>{CheckGuidePoint();});
	}

	protected override void OnShow( XEvent ev )
	{
		try{
			base.OnShow( ev );
			
			m_propCtrl = GlobalManager.main_actor.GetPropController();
			// Registered on every show; vip_level and mail_count changes refresh only their own
			// areas, while a level change reruns the whole UpdateUI.
			m_propCtrl.SetPropertyChangeEventListener("vip_level", this, (XEvent e)=>{UpdateVip();});
			m_propCtrl.SetPropertyChangeEventListener("mail_count", this, (XEvent e)=>{UpdateMailBox();});
			m_propCtrl.SetPropertyChangeEventListener("level", this, (XEvent e)=>{UpdateUI();});

			SetGuidePointListener();

			// Screen events that reach the top frame are forwarded to the main camera's object.
			topFrame.GetComponent<UIForwardEvents>().target = GlobalManager.mainCamera.gameObject;

			UIChatPortable.Show();
			xWidget<XResourceBar>("ResourceBar").UpdateUI();

			GlobalManager.mainCamera.GetComponent<CameraController>().GotoState("City", new JsonTree());

			UpdateUI();
			GlobalManager.main_actor.GetGuideController().OnMainUIShow();
		}catch(Exception e){
			GlobalManager.LogException(e);
		}
	}

	protected override void OnClose ( XEvent ev )
	{
		try{
			base.OnClose(ev);
		}catch(Exception e){
			GlobalManager.LogException(e);
		}
	}

	void InitSceneHeros()
	{
		var mainlineCtrl = GlobalManager.main_actor.GetComponent<MainlineController>();
		var team_heros = mainlineCtrl.GetTeamHeros();
		var nameArea = base.gameObject.FindSubObjectRecursive("name_area");
		// Children are named "1", "2" and so on; child i + 1 shows team hero i. With 3 heroes and
		// 5 children, 1 to 3 are shown and 4 to 5 hidden, and a missing name is skipped.
		for(var i = 0 ; i < nameArea.transform.childCount ; i ++){
			var obj = nameArea.FindSubObject("" + (i + 1));
			if(obj == null)
				continue;
			if(i < team_heros.Count){
				var hero = team_heros[i];
				obj.gameObject.SetActive(true);
				var nameLabel = obj.GetWidget<XHeroNameLabel>("name");
				nameLabel.hero = hero;
				var model = obj.GetWidget<XModelPreviewer>("model");
				// The row index is also used as the model previewer's rttNo.
				model.rttNo = i;
				model.PreviewModel(hero.GetString("res_path"), hero.GetFloat("scale", 1));
			}else{
				obj.gameObject.SetActive(false);
			}
		}
	}

	void UpdateUI()
	{
		try{
			var goPortrait = base.gameObject.FindSubObjectRecursive("portrait_area");
			var mainActorCtrl = GlobalManager.main_actor.GetMainActorController();
			var nationCotroller = GlobalManager.main_actor.GetNationCotroller();

			// 主角信息
			goPortrait.GetWidget<UILabel>("name").text = m_propCtrl.GetString("name");
			goPortrait.GetWidget<UILabel>("level").text = "Lv " + m_propCtrl.GetString("level");
			goPortrait.GetWidget<UISprite>("Icon").SetSpriteName(mainActorCtrl.nobiltiy.GetString("icon"));
			var combatPowerLbl = goPortrait.GetWidget<UILabel>("combatPower");
			combatPowerLbl.text = mainActorCtrl.GetTeamCombatPower().ToString();
			// Registered again each time UpdateUI runs; it recomputes team combat power into this
			// label when the hero property changes.
			m_propCtrl.SetPropertyChangeEventListener("hero", this, (XEvent e)=>{
				combatPowerLbl.text = mainActorCtrl.GetTeamCombatPower().ToString();
			});

			UpdateMailBox();

			// vip显示
			UpdateVip();

			// 国家升级缓冲配置
			var nation_grow = ConfigManager.GetConfig("nation_grow");
			var level = nationCotroller.nationLevel.ToString();
			var cfg = nation_grow.GetSubJsonTree(level);

			var nation = xWidget<UISprite>("nation");
			// 国家信息
			nation.GetWidget<UILabel>("nation_power").text = LocalizationMgr.FormatNumber(nationCotroller.nationPower);

			CheckGuidePoint();
		}catch(Exception e){
			GlobalManager.LogException(e);
		}
	}

	void UpdateMailBox()
	{
		// The mailbox shows only while mail_count is above zero, and clicking it fetches the list
		// from the server before opening the box.
		if(m_propCtrl.GetInt("mail_count") > 0){
			xSubObject("mail_box").SetActive(true);
			xButton("mail_box").SetListener(()=> {
				UIMailBox.ShowMailBox(true);
			});
		}else{
			xSubObject("mail_box").SetActive(false);
		}
	}

	void UpdateVip()
	{
		var vip_level = GlobalManager.main_actor.GetMainActorController().vip_level;
		var goVip = base.gameObject.FindSubObjectRecursive("VipArea");
		// A VIP level of zero or below hides the whole VIP area.
		if(vip_level > 0){
			goVip.SetActive(true);
			goVip.GetComponentInChildren<UILabel>().text = vip_level.ToString();
		}else{
			goVip.SetActive(false);
		}
	}

	void CheckGuidePoint()
	{
		var guideCtrl = GlobalManager.main_actor.GetComponent<GuideController>();
		// Each button's guide marker follows whether its guide key needs handling; mail_box uses
		// the "mail" key.
		xButton("Basic").SetGuidePoint(guideCtrl.IsNeedHandle("actor"));
		xButton("Hero").SetGuidePoint(guideCtrl.IsNeedHandle("actor.hero"));
		xButton("Item").SetGuidePoint(guideCtrl.IsNeedHandle("actor.item"));
		xButton("Target").SetGuidePoint(guideCtrl.IsNeedHandle("actor.achievement"));
		xButton("Daily").SetGuidePoint(guideCtrl.IsNeedHandle("actor.daily"));
		xButton("Friend").SetGuidePoint(guideCtrl.IsNeedHandle("actor.friend"));
		xButton("hand_book").SetGuidePoint(guideCtrl.IsNeedHandle("actor.handbook"));
		xButton("Lottery").SetGuidePoint(guideCtrl.IsNeedHandle("actor.lottery"));
		xButton("SignIn").SetGuidePoint(guideCtrl.IsNeedHandle("signin"));
		xSubObject("mail_box").SetGuidePoint(guideCtrl.IsNeedHandle("mail"));
	}
}
