/*
 * Shows the friend count against the maximum, then one row per friend with stamina, delete and
 * chat buttons. Every action goes through FriendController with a completion callback that calls
 * UpdateUI again, so the whole list is rebuilt from the controller after each change. m_friendCtrl
 * is fetched in OnShow and is used by every handler and by UpdateUI, so OnShow has to run before
 * any of those buttons is pressed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIFriendList : XUI 
{
    UIFriendList()
	{
        // Uses the same mutexGroup, "Friend", as the request list.
        this.mutexGroup = "Friend";
	}

    FriendController m_friendCtrl;
	protected override void OnStart()
	{
		base.OnStart();
        // Bulk give and bulk take both refresh the list once the controller reports completion.
        this.xButton("giveAllStamina").SetListener(() => 
        {
            m_friendCtrl.GiveAllStamina(() => 
            {
                UpdateUI();
            });
        });

		this.xButton("takeAllStamina").SetListener(() => 
		{
            m_friendCtrl.TakeAllStamina(() => 
            {
                UpdateUI();
            });
		});
	}
	
	protected override void OnShow(XEvent e)
    {
        // Fetched before UpdateUI runs, because UpdateUI reads it.
        m_friendCtrl = GlobalManager.main_actor.GetFriendController();
        base.OnShow(e);
        UpdateUI();
    }

    private void UpdateUI()
    {
        //更新最上面的数目
        List<JsonTree> list = m_friendCtrl.GetFriendListBySort();
        // The count is shown against the controller's maximum, e.g. "12/50".
        this.xWidget<XTitleLable>("FriendListInfo").SetText(list.Count.ToString() + "/" + m_friendCtrl.maxFriendCount.ToString());
        if(list.Count == 0)
        {
            gameObject.FindSubObjectRecursive("Tips").SetActive(true);
        }
        else
        {
            gameObject.FindSubObjectRecursive("Tips").SetActive(false);
        }
        XList scrllist = this.xWidget<XList>("FriendList");
        // Rows are resized to the list length and filled by index i, in the controller's sorted
        // order.
        scrllist.Resize(list.Count);
        int i = 0;
        foreach (JsonTree friend in list)
        {
            UIWidget widget = scrllist[i];
            NGUIEx.SetSpriteName(NGUIEx.GetWidget<UISprite>(widget, "Nobility"), ConfigManager.GetConfig("nobility", 
                                                                             friend.GetString("nobility")).GetString("icon"));
            widget.GetWidget<UILabel>("ActorName").text = friend.GetString("name") + "(Lv."+ friend.GetString("level") + ")";
            widget.GetWidget<UILabel>("CombatPower").text = friend.GetString("combat_power");
            var givesta = widget.gameObject.FindSubObject("GiveStamina");
            var takesta = widget.gameObject.FindSubObject("TakeStamina");
            // The uid is captured per row, so each listener acts on its own friend.
            var uid = friend.GetString("uid");
            
            // Taking wins: a friend whose stamina can be taken shows only Take. Otherwise Give is
            // shown, enabled only when giving is allowed.
            if(m_friendCtrl.IsCanTakeStamina(friend))
            {                
                givesta.SetActive(false);
                takesta.SetActive(true);
                takesta.GetComponentInChildren<UIButton>().SetListener(() =>
                {
                    m_friendCtrl.TakeStamina(uid, () =>
                    {
                        UpdateUI();
                    });
                });
            }
            else if (m_friendCtrl.IsCanGiveStamina(friend))
            {
                givesta.SetActive(true);
                // Set explicitly because the last branch disables this same button.
                givesta.GetComponentInChildren<UIButton>().isEnabled = true;
                takesta.SetActive(false);
                givesta.GetComponentInChildren<UIButton>().SetListener(() =>
                {
                    m_friendCtrl.GiveStamina(uid, () =>
                    {
                        UpdateUI();
                    });
                });
            }
            else
            {
                givesta.SetActive(true);
                takesta.SetActive(false);
                givesta.GetComponentInChildren<UIButton>().isEnabled = false;
            }
            
            widget.GetWidget<UIButton>("DelFriend").SetListener(() =>
            {
                UIMgr.instance.ShowMessageBox(string.Format(Localization.Get("s_make_sure_del_friend"), friend.GetString("name")), MessageBoxMode.OK_CANCEL, (sel) =>
                {
                    // The friend is deleted only when the message box reports button index 1.
                    if(sel.GetInt("btnIndex") == 1)
                    {
                        m_friendCtrl.DelFriend(uid, () =>
                        {
                            UpdateUI();
                        });
                    }
                });
            });
            
            widget.GetWidget<UIButton>("Speak").SetListener(() =>
            {
                UIChatMain.StartPrivateChat(friend);
            });
            i++;
        }
    }
}
