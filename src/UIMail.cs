/*
 * Shows one mail in a dark modal window: OnShow takes the JsonTree that ShowMail passed under
 * "mail", fills title, sender and text, then rebuilds the reward lines. The take button passes the
 * mail to the mail controller. When that finishes, the window closes and the mailbox either
 * reopens from the current list or closes if no mail is left. Clicking the screen also closes the
 * window.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIMail : XUI
{
	JsonTree m_mail;

	private UIMail()
	{
		modal = MODAL_TYPE.MODAL_WITH_DARK;
	}

	protected override void OnStart()
	{
		try{
			base.OnStart();
			// The listener reads m_mail when pressed, so it acts on the mail stored by the latest
			// OnShow.
			xButton("take").SetListener(()=>{
				var mailCtrl = GlobalManager.main_actor.GetMailController();
				mailCtrl.TakeMail(m_mail, ()=>{
					CloseUI();
					// 如果列表也空了，自动隐藏邮箱列表
					if(mailCtrl.mailList.Count > 0){
						// Passing false shows the mailbox from the controller's current list
						// without fetching it again.
						UIMailBox.ShowMailBox(false);
					}else{
						UIMgr.instance.CloseUI("MailBoxUI");
					}
				});
			});
		}catch(Exception e){
			GlobalManager.LogException(e);
		}
	}

	protected override void OnShow( XEvent ev )
	{
		try{
			base.OnShow( ev );

			m_mail = ev.ps.GetObject("mail") as JsonTree;
			UpdateUI();
		}catch(Exception e){
			GlobalManager.LogException(e);
		}
	}

	void UpdateUI()
	{
		xWidget<UILabel>("title_text").SetTextKey(m_mail.GetString("title"));
		xWidget<UILabel>("sender_name").SetTextKey(m_mail.GetString("sender_name"));

		string text = Localization.Get(m_mail.GetString("text"));
		// When ps_count is nonzero, ps_0 to ps_2 fill {0} to {2} in the localized text; all three
		// are passed whatever the count is.
		var pCount = m_mail.GetInt("ps_count");
		if(pCount != 0){
			text = string.Format(text, m_mail.GetString("ps_0"), m_mail.GetString("ps_1"), m_mail.GetString("ps_2"));
		}
		xWidget<UILabel>("text_text").text = text;

		UpdateRewardInfo();
	}

	void UpdateRewardInfo()
	{
		try{
			var grid = xWidget<XLayout>("reward_layout");
			grid.auto_adjust_size = true;
			grid.pivot = UIWidget.Pivot.TopLeft;
			// Clearing first keeps rows from an earlier mail from stacking under the new ones.
			grid.Clear();
			grid.SetCSSTag("mail/content");
			XLayout hlayout = null;

			var max_skill_points = m_mail.GetString("max_skill_points");
			// Each reward kind gets its own line only when present; an empty max_skill_points or a
			// zero amount adds nothing.
			if(max_skill_points != string.Empty){
				hlayout = grid.AddHorizontal().SetCSSTag("mail/line");
				hlayout.AddHorizontal().AddTextKey("s_max_skill_points");
				hlayout.AddHorizontal().AddText(max_skill_points);
			}

			if(m_mail.GetInt("diamond") != 0){
				hlayout = grid.AddHorizontal().SetCSSTag("mail/line");
				hlayout.AddDiamond(m_mail.GetInt("diamond"));
			}
			if(m_mail.GetInt("money") != 0){
				hlayout = grid.AddHorizontal().SetCSSTag("mail/line");
				hlayout.AddMoney(m_mail.GetInt("money"));
			}
			if(m_mail.GetInt("tw") != 0){
				hlayout = grid.AddHorizontal().SetCSSTag("mail/line");
				hlayout.AddTW(m_mail.GetInt("tw"));
			}
			if(m_mail.GetInt("honor") != 0){
				hlayout = grid.AddHorizontal().SetCSSTag("mail/line");
				hlayout.AddHonor(m_mail.GetInt("honor"));
			}

			List<string> lstList = m_mail.GetStringList("item_list");
			if(lstList.Count != 0){
				hlayout = grid.AddHorizontal().SetCSSTag("mail/line");
				// The item_list strings are turned into id and count pairs before they are shown.
				hlayout.AddItemList(JsonTree.ToID_CountArray(lstList), 3);
			}
			grid.Layout();
		}catch(Exception e){
			GlobalManager.LogException(e);
		}
	}

	protected override void OnClickScreen ()
	{
		base.OnClickScreen ();
		CloseUI();
	}

	public static void ShowMail(JsonTree mail)
	{
		UIMgr.instance.ShowUI("MailUI", JsonTree.Create(
			"mail", mail
			));
	}
}
