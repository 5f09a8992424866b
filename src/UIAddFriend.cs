/*
 * Manages finding friends: a list of pending friend requests that can be cancelled, a list of
 * suggested actors that can be added, and search and refresh for suggestions. OnShow fetches the
 * friend controller that every button handler uses, then UpdateUI rebuilds both lists and
 * repositions the grid that holds them. Every controller action is given UpdateUI as its callback,
 * so the lists are redrawn from the controller's data after a change.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIAddFriend : XUI
{
    /// <summary>
    /// Set in OnShow. The listeners bound in OnStart read it only when clicked.
    /// </summary>
    private FriendController m_friendCtrl;

    private UIAddFriend()
    {
        mutexGroup = "Friend";
    }

    protected override void OnStart()
    {
        base.OnStart();

        NGUIEx.SetListener(xButton("Search"), () =>
        {
            var key = xWidget<UIInput>("FriendName").value;
            // Empty search text shows a prompt and sends no search.
            if (string.IsNullOrEmpty(key))
            {
                UIMgr.instance.ShowMessage("s_pls_input_friend_name");
                return;
            }
           
            m_friendCtrl.SearchFriendAndFriend(key, () => { UpdateUI(); });

        });

        NGUIEx.SetListener(xButton("Refresh"), () =>
        {
            m_friendCtrl.RefreshSuggestedFriend(() => { UpdateUI(); });
        });  
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);      
        m_friendCtrl = GameObjectComponentEx.GetFriendController(GlobalManager.main_actor);            
        UpdateUI();
    }

    void UpdateUI()
    {
        UpdateFriendRequestList();
        UpdateSuggestFriendList();
        // Repositioned after both lists are filled, so that their new sizes are laid out.
        xWidget<UIGridEx>("Content").Reposition();
    }

    void UpdateFriendRequestList()
    {
        JsonTree friendRequestList = m_friendCtrl.GetMyFriendRequestList();
        GameObject RequsetTipsParent = base.gameObject.FindSubObjectRecursive("RequestFriendTips");
        GameObject RequestFriendListParent = base.gameObject.FindSubObjectRecursive("RequsetFriendList");
        // With no requests, the tips node is shown and the list is hidden; otherwise the reverse.
        if (friendRequestList.Count == 0)
        {
            RequsetTipsParent.SetActive(true);
            RequestFriendListParent.SetActive(false);
        }
        else
        {
            RequsetTipsParent.SetActive(false);
            RequestFriendListParent.SetActive(true);
            XList FriendRequestList = RequestFriendListParent.GetComponentInChildren<XList>();
            FriendRequestList.Resize(friendRequestList.Count);
            int index = 0;
            // Entries are keyed by uid. index walks the rows in the tree's enumeration order, up
            // to the count set by Resize.
            foreach (KeyValuePair<string, object> nameList1 in friendRequestList)
            {
                var Request = nameList1.Value as JsonTree;
                string uid = nameList1.Key;
                var item = FriendRequestList[index];
                NGUIEx.GetWidget<UISprite>(item, "Nobility").SetSpriteName(ConfigManager.GetConfig("nobility", Request.GetString("nobility")).GetString("icon"));
                // The caption joins name and level, so name Hero at level 12 gives "Hero(Lv.12)".
                NGUIEx.GetWidget<UILabel>(item, "ActorName").text = Request.GetString("name") + "(Lv." + Request.GetString("level") + ")";
                NGUIEx.GetWidget<UILabel>(item, "CombatPower").text = Request.GetString("combat_power");
 
                GameObject cancel_btns =  item.gameObject.FindSubObject("CancelFuncBtns");
                cancel_btns.SetActive(true);
                NGUIEx.SetListener(NGUIEx.GetWidget<UIButton>(cancel_btns, "CancelRequset"), () =>
                {
                    UIMgr.instance.ShowMessageBox(string.Format(Localization.Get("s_make_sure_cancel_friend_request"),
                                                            Request.GetString("name")),
                                                            MessageBoxMode.OK_CANCEL,
                                                            (JsonTree sel) =>
                    {
                        // Only btnIndex 1 sends the cancellation. Any other index does nothing.
                        if (sel.GetInt("btnIndex") == 1)
                        {
                           
                            m_friendCtrl.CancelRequestAddFriend(uid, () => UpdateUI());
                        }
                    });
                     
                });
                index++;
            }
        }
        
    }

    void UpdateSuggestFriendList()
    {
        JsonTree suggested_friend_list = m_friendCtrl.GetSuggestedFriendList();
        XList SuggestFriendList = xWidget<XList>("SuggestFriendList");
        SuggestFriendList.Resize(suggested_friend_list.Count);

        int index = 0;
        // Same row filling as the request list, but each row shows an add button instead of a
        // cancel button.
        foreach (KeyValuePair<string, object> nameList1 in suggested_friend_list)
        {
            var Suggest = nameList1.Value as JsonTree;
            string uid = nameList1.Key;
            var item = SuggestFriendList[index];
            NGUIEx.GetWidget<UISprite>(item,"Nobility").SetSpriteName(ConfigManager.GetConfig("nobility", Suggest.GetString("nobility")).GetString("icon"));
            NGUIEx.GetWidget<UILabel>(item,"ActorName").text = Suggest.GetString("name") + "(Lv." + Suggest.GetString("level") + ")";
            NGUIEx.GetWidget<UILabel>(item,"CombatPower").text = Suggest.GetString("combat_power");

            GameObject addBtns = item.gameObject.FindSubObject("AddFuncBtns");
            addBtns.SetActive(true);
            // uid is captured per entry, so each row's add button requests its own actor.
            NGUIEx.SetListener(NGUIEx.GetWidget<UIButton>(addBtns, "AddFriend"), ()=> m_friendCtrl.RequestAddFriend(uid, () => UpdateUI()));
            index++;
        }
    }
}
