/*
 * Drives login through the platform adapter and the entry into the world. Start destroys any
 * existing main actor. It loads the Empty scene when switching language or coming from zhucheng,
 * and otherwise runs the scene-ready step directly. It also listens for third-party login success
 * events. OnSceneLoadOver plays music and shows the login UI, which calls EnterGame. Login
 * results, whether from EnterGame or from the event, go to OnThirdPartyLoginReturn. That method
 * sends enterWorld and starts global data, then stores the session and node ids. It sends a new
 * account to the guide or the historical background, and an existing one into the world.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System;

public class UserPlatformLoginState : GameState
{
	//---------------------------------
	public UserPlatformLoginState(string name, XSmartBehaviour owner)
		: base(name, owner)
	{
	
	}

	public override void Start(JsonTree cfg)
	{
		base.Start(cfg);
		// A Unity object tests false when it is null or already destroyed.
		if (GlobalManager.main_actor)
		{
			UnityEngine.Object.Destroy (GlobalManager.main_actor);
		}
        // switch_lang forces a reload with no_cache. cfg is null when login restarts after a
        // failure.
        if (cfg != null && cfg.GetBool("switch_lang") == true)
        {
            JsonTree ps = JsonTree.Create("no_cache", true);
            LoadingMgr.instance.LoadScene("Empty", null, OnSceneLoadOver, ps);
        }
        else if (GlobalManager.instance.currentScene.GetString("scene_name") == "zhucheng")
        {
		    LoadingMgr.instance.LoadScene ("Empty", null, OnSceneLoadOver) ;
        }
        else
        {
            // Runs the same completion step directly on GlobalManager, with a fixed name and empty
            // parameters.
            GlobalManager.instance.StartCoroutine(OnSceneLoadOver("scene_all_ready", JsonTree.Empty));
        }
		//Ê≥®ÂÜåÁ¨¨‰∏âÊñπÂπ≥Âè∞ÁôªÂΩïÂõûË∞ÉÊé•Âè£
		GlobalManager.instance.eventService.SetEventListener ("third_party_login_on_success", m_owner, ev => {
			m_owner.StartCoroutine (OnThirdPartyLoginReturn (ev.ps));
		}) ;
	}
    IEnumerator OnSceneLoadOver(string name, JsonTree ps)
    {
		string bgm = ConfigManager.misc.GetString("bgm_main");
		GlobalManager.instance.PlayBackGroundMusic(bgm); 
        m_startOK = true;
        UIMgr.instance.ResetAllUI();
        UIPlatformLogin.Show(this);
		yield break ;
	}
		
	public void EnterGame()
	{
		m_owner.StartCoroutine(__EnterGame());
	}
	//---------------------------
	IEnumerator __EnterGame()
	{
		Debug.Log("start login") ;
		PlayerPrefs.SetInt("in_login", 1) ;
		Coroutine<JsonTree> login_result = m_owner.StartCoroutine<JsonTree>(UserPlatformMgr.instance.currentLoginAdapter.StartLogin(JsonTree.Create())) ;
		yield return login_result.coroutine ;
		JsonTree login_res = login_result.Value ;
        string error = login_res.GetString("error");

		if(error != "ok")
		{
			// Any failure re-runs Start with a null config, which brings the login screen back
			// before the error is reported.
			Start(null) ;
			Debug.LogError(error) ;
			// Cancellation, state and event-mode errors are only logged. Initializing or init
			// errors show the not-inited text, and any other error shows its raw string.
			switch(error)
			{
            case "state_error":
            case "login_cancelled":
            case "event_mode":
                Debug.Log(error) ;
                break ;
            case "initing":				
            case "init_error":
                UIMgr.instance.ShowMessage("s_login_platform_not_inited") ;
                break ;
			default:
                UIMgr.instance.ShowMessage(error) ;
                break ;
			}
			yield break ;
		}
        yield return m_owner.StartCoroutine(OnThirdPartyLoginReturn(login_res));
	}

    IEnumerator OnThirdPartyLoginReturn(JsonTree res)
    {
        UserPlatformMgr.instance.SelectPayPlatformAdapter();
		Debug.Log("third party return "+res) ;
		string user_id = res.GetString("userID") ;
		// An empty user id stops here with a logged error and, unlike the other failures, does not
		// restart the login screen.
		if(string.IsNullOrEmpty(user_id))
		{
            GlobalManager.LogError(UserPlatformMgr.instance.curLoginChannelID + " login return invalid user id");
            yield break;
		}
        // The login result itself, with the channel id and client version added, becomes both the
        // enterWorld request body and userInfo.
        res.SetString("login_platform_id", UserPlatformMgr.instance.curLoginChannelID);
        res.SetString("client_ver", VersionNo.core_version_string);
        GlobalManager.instance.eventService.FireEvent("third_platform_login", JsonTree.Empty);
		GlobalManager.instance.userInfo = res ;
		JsonTree userInfo = GlobalManager.instance.userInfo ;
		JsonTree msg = res;
		Coroutine<ReqResult> w_enter = m_owner.StartCoroutine<ReqResult>(GlobalManager.requestMgr.RequestAsync("userMgr/enterWorld", msg, true));
		yield return w_enter.coroutine;
		ReqResult enterResult = w_enter.Value ;
		if(enterResult.error != "ok")
		{
			Start(null) ;
			UIMgr.instance.ShowMessage(enterResult.error);
			yield break ;
		}
        UIMgr.instance.ShowMessage("s_login_success");
        var wait = m_owner.StartCoroutine(GlobalDataMgr.instance.GlobalDataStartUp());
        // Global data startup must finish before the session is stored and the next state is
        // chosen.
        yield return wait;

        JsonTree actorData = enterResult.res;
		string session_id = actorData.GetString("session_id");
		string uid = actorData.GetString("uid");
		string node_id = actorData.GetString("node_id") ;
		GlobalManager.instance.globalProperties.SetString("session_id", session_id, false);
		GlobalManager.instance.globalProperties.SetString("node_id", node_id, false);
        // An empty uid means the account has no character yet, so the player goes through an intro
        // state instead of the world.
        if (uid == string.Empty)
        {
            // The prompt appears only when play_newbie_combat is "play": OK goes to newbieGuide
            // and Cancel goes to historical_background.
            bool isShowNewbieCombat = PlayerPrefs.GetString("play_newbie_combat") == "play";
            if (isShowNewbieCombat == true)
            {
                UIMgr.instance.ShowOKCancelMessageBox(Localization.Get("s_is_skip_newbie_combat"), () =>
                {
                    GlobalManager.instance.GotoState("newbieGuide", new JsonTree());
                }, () =>
                {
                    GlobalManager.instance.GotoState("historical_background");
            });
            }
            else
            {
                GlobalManager.instance.GotoState("historical_background");
            }
        }
        else
        {
            // An existing character first syncs the clock from login_time, so the TimeMgr offsets
            // are set before EnterWorldAsync runs.
            DateTime serverTime = actorData.GetTime("login_time");
            TimeMgr.instance.SyncServerTime(serverTime);
            this.m_owner.StartCoroutine(CityMgr.instance.EnterWorldAsync(actorData, new JsonTree()));
		}
    }
}
