/*
 * Keeps the guide "mail" flag in step with the mail_count property and fetches or claims mail
 * through server requests. The mail list stays null until GetMailList's reply arrives, and
 * TakeMail removes a claimed mail from that list after its reply.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class MailController : XActorBehaviour
{
	private List<JsonTree> m_mailList;
	private GuideController m_guideCtrl;

	protected override void OnStart()
	{
		base.OnStart();
		// The slow-sync listener is registered with an empty handler.
		this.gameObject.GetSyncController().SetSlowSyncListener(this,
            (e) =>
			{
			}
		);
		m_guideCtrl = this.gameObject.GetGuideController();
		this.gameObject.GetPropController().SetPropertyChangeEventListener("mail_count", this,
            (e) =>
			{
				this.CheckIsHasMail();
			}
		);
		this.CheckIsHasMail();
	}

	void CheckIsHasMail()
	{
		// Reads the global main actor's properties, not this object's.
		bool hasMail = (GlobalManager.main_actor.GetPropController().GetInt("mail_count") > 0);
		m_guideCtrl.SetHandleState("mail", hasMail);
	}

	public List<JsonTree> mailList
	{
		get
		{
			return this.m_mailList;
		}
	}

	public void TakeMail(JsonTree mail, EventDelegate.Callback cb)
	{
		GlobalManager.requestMgr.Request("/mail/takeMail",
											JsonTree.Create("mail_uid", mail.GetString("uid")),
											(url, req, error, res) =>
											{
												if (mail.GetInt("diamond") > 0)
												{
													AnalysisMgr.instance.OnRewardDiamond(mail.GetInt("diamond"), "mail_" + mail.GetString("id"));
												}
												// Removal is by reference, so mail must be an
												// element of the current list.
												this.m_mailList.Remove(mail);
												if (cb != null)
												{
													cb();
												}
											}, true);
	}

	public void GetMailList(EventDelegate.Callback cb)
	{
		GlobalManager.requestMgr.Request("/mail/getMails", new JsonTree(),
											(url, req, error, res) =>
											{
												// Replaces the list wholesale, then attaches
												// "mail_template" prototypes.
												m_mailList = res.GetSubJsonTreeList("mails");
												foreach (var item in m_mailList)
												{
													item.prototype = ConfigManager.GetConfig("mail_template", item.GetString("id"));
												}
												m_mailList.Sort((m1, m2) =>
												 {
													 DateTime time_1 = m1.GetTime("time");
													 DateTime time_2 = m2.GetTime("time");
													 // Time difference in seconds truncated to int, so
													 // older mail sorts first, and mails less than a
													 // second apart compare equal.
													 double tick_1 = (time_1 - time_2).TotalSeconds;
													 return (int)tick_1;
												 });

												if (cb != null)
												{
													cb();
												}
											}, true);
	}
}
