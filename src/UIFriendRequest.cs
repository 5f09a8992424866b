/*
 * Shows the number of pending friend requests and one row per request with accept and refuse
 * buttons, plus a button that clears them all. Requests come from FriendController as a tree keyed
 * by uid. Each action calls the controller and rebuilds the whole list through UpdateUI when it
 * completes. m_friendCtrl is set in OnShow and is used by every handler.
 */
using System;
using System.Linq;
using UnityEngine;

public class UIFriendRequest : XUI 
{
    UIFriendRequest()
	{
        // Uses the same mutexGroup as the friend list view.
        this.mutexGroup = "Friend";
	}
    
    FriendController m_friendCtrl;
    protected override void OnStart()
    {
        base.OnStart();

        this.xButton("DelAll").SetListener(() => 
        {
            m_friendCtrl.ClearAllRequest(() => 
            {
                UpdateUI();
            });
        });
    }
	
	protected override void OnShow(XEvent e)
    {
        m_friendCtrl = GlobalManager.main_actor.GetFriendController();
        base.OnShow(e);
        UpdateUI();
    }

    private void UpdateUI()
    {
        JsonTree list = m_friendCtrl.GetFriendRequestList();
        // Only the request count is shown, with no upper limit.
        this.xWidget<XTitleLable>("RequestInfo").SetText(list.Count.ToString());
        if(list.Count > 0)
        {
            gameObject.FindSubObjectRecursive("Tips").SetActive(false);
        }
        else
        {
            gameObject.FindSubObjectRecursive("Tips").SetActive(true);
        }
        XList scrllist = this.xWidget<XList>("RequestList");
        scrllist.Resize(list.Count);
        int i = 0;
        foreach (var kv in list)
        {
            JsonTree request = kv.Value as JsonTree;
            // Each entry's key is the requester's uid; it is captured per row for that row's
            // buttons.
            string uid = kv.Key;
            UIWidget widget = scrllist[i];
            NGUIEx.SetSpriteName(NGUIEx.GetWidget<UISprite>(widget, "Nobility"), ConfigManager.GetConfig("nobility", 
                                                                             request.GetString("nobility")).GetString("icon"));
            widget.GetWidget<UILabel>("ActorName").text = request.GetString("name") + "(Lv."+ request.GetString("level") + ")";
            widget.GetWidget<UILabel>("CombatPower").text = request.GetString("combat_power");
            
            var funcBtnDock = widget.gameObject.FindSubObject("RequestFuncBtns");
            // The button dock is turned on in every row on each rebuild.
            funcBtnDock.SetActive(true);
            funcBtnDock.GetWidget<UIButton>("OK").SetListener(() =>
            {
                m_friendCtrl.AgreeAddFriend(uid, () =>
                {
                    UpdateUI();
                });
            });

            funcBtnDock.GetWidget<UIButton>("Refuse").SetListener(() =>
            {
				UIMgr.instance.ShowMessageBox(string.Format(Localization.Get("s_make_sure_refuse_friend_request"), request.GetString("name")), MessageBoxMode.OK_CANCEL, (sel) =>
				{
					// The refusal goes ahead only when the confirmation returns button index 1.
					if(sel.GetInt("btnIndex") == 1)
					{
						m_friendCtrl.RefuseAddFriend(uid, () =>
						{
							UpdateUI();
						});
					}
				});
            });
            i++;
        }
    }
}
