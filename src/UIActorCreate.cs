/*
 * Runs the new-character screen. It greets the player with the chosen nation's name, fetches a
 * random name suggestion and sends the role-creation request. OnStart reads nation_id from
 * PlayerPrefs for the greeting and wires the create and random-name buttons. OnShow copies
 * mainland_id and nation_id from PlayerPrefs into fields that the create request sends. On
 * success, the returned actor data goes to the city manager's world-entry coroutine, which is
 * started on this screen.
 */
using System;
using UnityEngine;

public class UIActorCreate : XUI
{
    private string m_mainlandID;
    private string m_nationID;

    private UIActorCreate()
    {
        uiType = XUI.UI_TYPE.FULL_SCREEN;
    }

    protected override void OnStart()
    {
        base.OnStart();
        try
        {
            Debug.Log("close hide input");
            // Keeps the input field of the on-screen keyboard visible while the name is typed.
            TouchScreenKeyboard.hideInput = false;

            var nation_id = PlayerPrefs.GetString("nation_id");
            var nationData = NationMgr.instance.GetNationData(nation_id);
            string nationName = Localization.Get(nationData.GetString("name"));
            // The nation name fills both format slots of the greeting.
            xLabel("envoyWords").text = string.Format(Localization.Get("s_newbie_guide_word_1"), nationName, nationName);

            NGUIEx.SetListener(xButton("create"), () =>
            {
                var user = GlobalManager.instance.userInfo;
                var newName = xWidget<UIInput>("name").value;
                JsonTree req = JsonTree.Create(
                    "name", newName,
                    "mainland_id", m_mainlandID,
                    "nation_id", m_nationID,
                    "userID", user.GetString("userID"),
                    "login_platform_id", user.GetString("login_platform_id"),
                    "client_ver", VersionNo.core_version_string);
                // An empty name stops here with a message, so no request is sent, although the
                // request tree is already built.
                if (string.IsNullOrEmpty(newName))
                {
                    UIMgr.instance.ShowMessage("s_actor_name_can_not_empty");
                    return;
                }
                GlobalManager.requestMgr.Request("/userMgr/newRole", req, (url, _req, _err, actorData) =>
                    {
                        // The flags reset false and new_actor true are passed along with the new
                        // actor's data.
                        base.StartCoroutine(CityMgr.instance.EnterWorldAsync(actorData, JsonTree.Create("reset", false, "new_actor", true)));
                    }, true, false);

            });
            NGUIEx.SetListener(xButton("getRandomName"), () =>
            {
                RequestRandomName();
            });
            // A suggestion is requested as soon as the screen starts, as well as on each button
            // press.
            RequestRandomName();
        }
        catch (System.Exception e) { GlobalManager.LogException(e); }
    }

    void RequestRandomName()
    {
        var req = JsonTree.Create("locale", LocalizationMgr.language);
        GlobalManager.requestMgr.Request("/userMgr/getRandomActorName", req, (url, _req, err, data) =>
            {
                // The reply can arrive after the screen is gone, so the name input is written only
                // while the screen is active.
                if (IsActive())
                {
                    xWidget<UIInput>("name").value = data.GetString("name");
                }
            }, true, false);
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);
        m_mainlandID = PlayerPrefs.GetString("mainland_id");
        m_nationID = PlayerPrefs.GetString("nation_id");
    }
}
