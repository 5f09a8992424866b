/*
 * Base class for game states. Start fires an enter_<name>_state event and marks the state started,
 * and End fires leave_<name>_state before the base cleanup. Subclasses that load scenes clear
 * m_startOK after calling base.Start and set it again once ready.
 */
using UnityEngine;
using System.Collections;

public class GameState : IStateWithCoroutine
{
	/// <summary>
	/// Polled through isStartOK.
	/// </summary>
	protected bool m_startOK = false;

	public GameState(string name, XSmartBehaviour owner)
		: base(owner)
	{
		this.name = name;
	}

    public bool isStartOK
    {
        get { return m_startOK; }
    }

	/// <summary>
	/// 状态启动
	/// </summary>
	public override void Start(JsonTree cfg)
	{
		base.Start(cfg);
		// The event name comes from the state's name; for example, a state named City fires
		// enter_City_state.
		GlobalManager.instance.eventService.FireEvent("enter_" + name + "_state", JsonTree.Empty);
        m_startOK = true;
	}

	/// <summary>
	/// 状态结束
	/// </summary>
	public override void End()
	{
		GlobalManager.instance.eventService.FireEvent("leave_" + name + "_state", JsonTree.Empty);
		base.End();
	}

	public virtual void OnNetworkError(JsonTree cfg, EventDelegate.Callback handleOverCb)
	{
        string error = cfg.GetString("error");
        JsonTree req = cfg.GetSubJsonTree("req");
        // A request in cfg leads to a retry box that resends it. Without a request, a timeout box
        // appears whose OK quits the game.
        if (req != null)
        {
            string s_network_exception = Localization.Get("s_network_exception_try_again");
            UIMgr.instance.ShowMessageBox(s_network_exception, MessageBoxMode.CUSTOM, new System.Collections.Generic.List<string> { "s_retry" }, (o) =>
            {
                if (handleOverCb != null)
                {
                    // handleOverCb runs before the request is retried.
                    handleOverCb();
                }
                GlobalManager.requestMgr.RetryRequest(req);
            });
        }
        else
        {
            string s_error_www = Localization.Get("s_error_www_timeout");
            UIMgr.instance.ShowOKMessageBox(s_error_www, delegate() { GlobalManager.instance.Quit(); });
        }
	}

	public virtual void OnServerReturnError(string errorCode, JsonTree resp)
	{
        UIMgr.instance.ShowMessage(errorCode);
	}

	/// <summary>
	/// Reopens the last recorded UI by default. ExploreState overrides this.
	/// </summary>
	public virtual void ReturnToLastUI()
	{
		UIOpenRecordMgr.instance.BackToLastUI();
	}

    public virtual IEnumerator OnLevelWasLoaded( int level )
    {
        yield break;
    }
}
