/*
 * Startup state that brings up the resource manager and decides where to go next. Start launches
 * StartServer, which waits for ResourceManager.Startup and reports any result other than "ok" as a
 * network error. Otherwise CheckCoreUpdate compares the core version with the server's. If an
 * update is needed, it shows a forced or an optional prompt. Only the up-to-date path, or
 * cancelling the optional prompt, continues to CheckNotice, which shows a notice or moves to
 * UserPlatformLogin.
 */
using System.Collections;

public class UpdateState : GameState
{
	public float progress {
		get {
			return ResourceManager.progress ;
		}
	}

	public string update_desc {
		get {
			return ResourceManager.loading_desc ;
		}
	}

    public UpdateState(string name, XSmartBehaviour owner)
        : base(name, owner)
    {
    }
    //-----------------------------------------------
    public override void Start(JsonTree cfg)
    {
        base.Start(cfg);
        m_owner.StartCoroutine(StartServer());
    }

	private void CheckCoreUpdate (EventDelegate.Callback continueCb)
	{
		
		JsonTree serverStatus = ResourceManager.statusCfg;
		int newCoreVersion = VersionNo.StringToInt (serverStatus.GetString ("version")) ;
		// When the local version is equal or newer, the flow continues at once without any prompt.
		if(VersionNo.core_version >= newCoreVersion)
		{
			if(continueCb != null)
				continueCb() ;
			return ;
		}
		// force_update defaults to true when the key is absent; that prompt only opens the update
		// URL and never calls continueCb.
		if(serverStatus.GetBool("force_update",true))
		{
			UIMgr.instance.ShowOKMessageBox(Localization.Get("s_force_core_update_prompt"),() =>
			                                {
				UnityEngine.Application.OpenURL(serverStatus.GetString("url"));
			}) ;
		}
		else 
		{
			UIMgr.instance.ShowOKCancelMessageBox(Localization.Get("s_core_update_prompt"),() =>
			                                      {
				UnityEngine.Application.OpenURL(serverStatus.GetString("url"));
			},() =>
			                                      {
				if(continueCb != null)
					continueCb() ;
			}) ;
		}
	}

    IEnumerator StartServer()
    {
		Coroutine<string> w = m_owner.StartCoroutine<string>(ResourceManager.instance.Startup()) ;

		yield return w.coroutine ;
		
		if(w.Value != "ok")
		{
			OnNetworkError(JsonTree.Create("error", w.Value),null) ;
			yield break ;
		}
		CheckCoreUpdate(()=>
		                {
			CheckNotice() ;
		}) ;
		yield return null ;		
	}

	void CheckNotice ()
	{
		JsonTree notice = ResourceManager.notice ;
		JsonTree serverStatus = ResourceManager.statusCfg;
		string status = serverStatus.GetString("status", "ok") ;
		// A status other than "ok" (the default when the key is missing) shows the notice text
		// with that status and does not go on to login.
		if(status != "ok")
		{
			UINotice.Show(JsonTree.Create("title", notice.GetString("title"), "content", notice.GetString("content"), "status", status)) ;
		}
		else if(notice.IsEmpty() == true)
			GlobalManager.instance.GotoState("UserPlatformLogin", new JsonTree()) ;
		else
			UINotice.Show(notice) ;
	}

}
