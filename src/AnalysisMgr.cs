/*
 * Reports game events to the TalkingDataGA analytics calls. LateStart reads the app id from server
 * config and picks a channel label, then starts the session. It also listens for
 * "main_player_create" so the account is filled in once the main actor exists. It sets m_started
 * last, and every reporting method, as well as pause and destroy, does nothing until that flag is
 * true. Pausing ends the session and resuming starts it again with the stored id and label.
 */
using UnityEngine;
using System;

public class AnalysisMgr : XSmartBehaviour
{
	/// <summary>
	/// Set in Awake, so instance is null before this component's Awake runs, and a second copy's
	/// Awake replaces the first.
	/// </summary>
	static AnalysisMgr _inst;

	bool m_started;

	void Awake()
	{
		_inst = this;
	}

	public static AnalysisMgr instance
	{
		get
		{
			return _inst;
		}
	}

	TDGAAccount m_account;

	/// <summary>
	/// Used unchanged when serverConfig has no "analysis_uid", after an error is logged.
	/// </summary>
	string m_talkingDataUID = "YOUR_TALKINGDATA_APP_ID";
	string m_channelLabel = string.Empty;

    public void LateStart()
    {
        UnityEngine.Debug.Log("init talking data");
        string uid = ResourceManager.serverConfig.GetString("analysis_uid");
        if (!String.IsNullOrEmpty(uid))
        {
            m_talkingDataUID = uid;
        }
        else
        {
			UnityEngine.Debug.LogError("analysis uid not set!");
        }
        UnityEngine.Debug.Log("talking uid: " + m_talkingDataUID);
        
        // Only runs while no label has been set, so a label given to SetChannelLabel before
        // LateStart wins. Otherwise the saved PlayerPrefs label is used, or "login_platform" when
        // none is saved.
        if (m_channelLabel == string.Empty)
        {
          	SetChannelLabel(PlayerPrefs.GetString("channel_label", ResourceManager.serverConfig.GetString("login_platform")));
        }
        
        TalkingDataGA.OnStart(m_talkingDataUID, m_channelLabel);
		GlobalManager.instance.eventService.SetEventListener("main_player_create", this, (e) =>
		{
			OnActorLogin();
		});
		m_started = true;
    }

	public void SetChannelLabel(string label)
	{
		// Saves the label only when it changes. A running session keeps its old label until
		// OnStart is called again on resume.
		if (m_channelLabel != label)
		{
			m_channelLabel = label;
			PlayerPrefs.SetString("channel_label", label);
			UnityEngine.Debug.Log("change channel label to " + m_channelLabel);
		}
	}

	void OnActorLogin()
	{
		UnityEngine.Debug.Log("main player login");
		MainActorController mainCtrl = GlobalManager.main_actor.GetMainActorController();
		m_account = TDGAAccount.SetAccount( mainCtrl.uid );
		m_account.SetAccountName( mainCtrl.actor_name );
		m_account.SetAccountType( AccountType.TYPE1 );
		m_account.SetGameServer( mainCtrl.nation_name );
		m_account.SetLevel( mainCtrl.level );
	}

	void OnApplicationPause(bool pause)
	{
		if (!m_started)
			return;
		
		if (pause)
		{
			TalkingDataGA.OnEnd();
		}
		else
		{
			// Resume restarts the session only while serverConfig is non-null.
			if (ResourceManager.serverConfig != null)
			{
				TalkingDataGA.OnStart(m_talkingDataUID, m_channelLabel);
			}
		}
	}

	void OnDestroy()
	{
		if (!m_started)
			return;
		
		TalkingDataGA.OnEnd();
	}

	public void OnLevelChange(int level)
	{
		if (!m_started)
			return;
		
		// m_account stays null until the main player is created, so level changes reported before
		// that are dropped.
		if (m_account != null)
		{
			m_account.SetLevel( level );
		}
	}

	public void OnChargeRequest(JsonTree req)
	{
		if (!m_started)
			return;
		
		UnityEngine.Debug.Log( req.ToString() );

        TDGAVirtualCurrency.OnChargeRequest(req.GetString("c_order_id"), req.GetString("recharge_id"), req.GetFloat("price"), req.GetString("currency_type"), req.GetFloat("diamond"), UserPlatformMgr.instance.curPayChannelID);
	}
	
	public void OnChargeSuccess(JsonTree req)
	{
		if (!m_started)
			return;
		
		TDGAVirtualCurrency.OnChargeSuccess(req.GetString("c_order_id"));
	}

	public void OnRewardDiamond(int count, string reason)
	{
		if (!m_started)
			return;
		
		TDGAVirtualCurrency.OnReward(count, reason);
	}

	public void OnLevelBegin(string level_id)
	{
		if (!m_started)
			return;
		
		TDGAMission.OnBegin ( level_id );
	}
	
	public void OnLevelSuccess(string level_id)
	{
		if (!m_started)
			return;
		
		TDGAMission.OnCompleted ( level_id );
	}
	
	public void OnLevelFail(string level_id, string cause)
	{
		if (!m_started)
			return;
		
		TDGAMission.OnFailed ( level_id, cause);
	}
}
