/*
 * Shows the share button only when the platform's social system exists and supports sharing, and
 * hides the object otherwise. A tap starts the share coroutine with an empty JSON tree. If there
 * is no platform manager, the object is left as it is.
 */
using UnityEngine;

public class XShare : XUIBehaviour
{
	public void OnEnable()
	{
		if(UserPlatformMgr.instance == null)
			return;
		if(UserPlatformMgr.instance.socialSystem == null)
		{
			gameObject.SetActive(false);
			return;
		}
		if(!UserPlatformMgr.instance.socialSystem.IsSupportShare())
		{
			gameObject.SetActive(false);
			return;
		}
		gameObject.SetActive(true);
		UIButton btn = gameObject.GetWidget<UIButton>("share");
		NGUIEx.SetListener(btn, OnShare);
	}

	private void OnShare()
	{
		StartCoroutine(UserPlatformMgr.instance.socialSystem.Share(JsonTree.Create()));
	}
}
