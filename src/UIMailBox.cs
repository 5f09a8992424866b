/*
 * Lists the player's mails from the mail controller; each row shows title, reward, sender and a
 * short-date send time, and opens that mail's window on click. ShowMailBox either shows the box at
 * once or first has the controller fetch the list, showing the box in the fetch callback so the
 * rows come from the fetched list.
 */
using System;
using UnityEngine;

public class UIMailBox : XUI
{
	MailController m_mailCtrl;

	private UIMailBox()
	{
	}

	protected override void OnStart()
	{
		base.OnStart();
	}

	protected override void OnShow( XEvent ev )
	{
		try{
			base.OnShow( ev );
			m_mailCtrl = GlobalManager.main_actor.GetMailController();
			var list = xWidget<XList>("mail_list");
			list.autoScrollMode = XList.AUTO_SCROLL_MODE.FIRST;
			UpdateUI();
		}catch(Exception e){
			GlobalManager.LogException(e);
		}
	}

	void UpdateUI()
	{
		XList mailList = xWidget<XList>("mail_list");
		mailList.Resize(m_mailCtrl.mailList.Count);
		for(int i = 0 ; i < mailList.count ; i ++){
			// The mail variable is declared inside the loop, so each row's click lambda captures
			// its own mail.
			JsonTree mail = m_mailCtrl.mailList[i];
			var item = mailList[i];
			item.GetWidget<UILabel>("title").SetTextKey(mail.GetString("title"));
			item.GetWidget<XViewBox>("vb").SetReward(mail);
			item.GetWidget<UILabel>("sender_name").SetTextKey(mail.GetString("sender_name"));
			// The "d" format gives the current culture's short date.
			item.GetWidget<UILabel>("send_time").text = mail.GetTime("time").ToString("d");
			item.gameObject.SetListener(()=>{
				UIMail.ShowMail(mail);
			});
		}
		mailList.UpdateScroll();
	}
	public static void ShowMailBox(bool sync_with_server)
	{
		if(sync_with_server){
			GlobalManager.main_actor.GetMailController().GetMailList(()=>{
				UIMgr.instance.ShowUI("MailBoxUI");
			});
		}else{
			UIMgr.instance.ShowUI("MailBoxUI");
		}
	}
}
