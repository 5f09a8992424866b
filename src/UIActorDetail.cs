/*
 * Shows the main actor's account page and a settings page under one category toggle. OnStart binds
 * the toggle so that the "account" tab runs UpdateActorInfo and any other tab runs
 * UpdateSettingInfo. OnStart also shows or hides the switch-account and exit-game buttons
 * according to server config flags. OnShow caches the main actor and its nation controller, which
 * UpdateActorInfo reads, then selects the "account" tab. The settings page covers sound, a test
 * entry for tester accounts and the language list.
 */
using System;
using UnityEngine;

public class UIActorDetail : XUI
{
    /// <summary>
    /// The main actor, captured in OnShow. UpdateActorInfo and its nation lookup depend on it.
    /// </summary>
    private GameObject m_master;
    private UIToggleEx m_category;
    private NationController m_nationCtrl;

    private UIActorDetail()
    {
        modal = MODAL_TYPE.MODAL;
    }

    protected override void OnStart()
    {
        try
        {
            base.OnStart();
            m_category = xWidget<UIToggleEx>("category");
            m_category.SetListener(() =>
            {
                if (m_category.currentTab.name == "account")
                {
                    UpdateActorInfo();
                }
                else
                {
                    UpdateSettingInfo();
                }
            });
            var sa_btn = xSubObject("switch_account");
            // A missing flag defaults to true, so each button is shown unless the server config
            // turns it off.
            if(ResourceManager.serverConfig.GetBool("show_switch_account_ui",true))
            {
                sa_btn.SetActive(true);
                NGUIEx.SetListener(xButton("switch_account"), () =>
                {
                    CloseUI();
                    // The screen closes first, and the logout coroutine is started on
                    // GlobalManager rather than on this screen.
                    GlobalManager.instance.StartCoroutine(UserPlatformMgr.instance.StartLogout());
                });
            }
            else
            {
                sa_btn.SetActive(false);
            }

            var exit_game_btn = xSubObject("exit_game");
            if (ResourceManager.serverConfig.GetBool("show_exit_game_ui", true))
            {
                exit_game_btn.SetActive(true);
                NGUIEx.SetListener(xButton("exit_game"), () =>
                {
                    CloseUI();
                    // Same pattern as switch-account: close, then start the exit coroutine on
                    // GlobalManager.
                    GlobalManager.instance.StartCoroutine(UserPlatformMgr.instance.StartExitGame());
                });
            }
            else
            {
                exit_game_btn.SetActive(false);
            }
        }
        catch (Exception e) { GlobalManager.LogException(e); }
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);
        m_master = GlobalManager.main_actor;
        m_nationCtrl = GameObjectComponentEx.GetNationCotroller(m_master);
        m_category.SetTab("account");
    }

    void UpdateActorInfo()
    {
        try
        {
            PropController propCtrl = GameObjectComponentEx.GetPropController(m_master);
            xLabel("name").text = propCtrl.GetString("name");
            xLabel("team_level").text = propCtrl.GetString("level");
            // The icon comes from the main actor controller's nobility, while the name below comes
            // from the arena controller's nobility.
            this.xWidget<UISprite>("icon_nobility").SetSpriteName(GameObjectComponentEx.GetMainActorController(m_master).nobiltiy.GetString("icon"));
            NGUIEx.SetTextKey(xLabel("nobility_name"), GameObjectComponentEx.GetArenaController(m_master).nobility.GetString("name"));
            xLabel("id").text = propCtrl.GetString("id");
            xLabel("nation").text = m_nationCtrl.nationName;
           
            int expCur = propCtrl.GetInt("exp");
            int expMax = propCtrl.GetInt("need_exp");
            xLabel("exp").text = expCur + "/" + expMax;
            var exp_slider = xWidget<UISlider>("exp_progress");
            // The fill ratio is exp divided by need_exp, so 250 out of 1000 gives 0.25.
            exp_slider.value =  (float)expCur / (float)expMax;
            xLabel("max_hero_level").text = propCtrl.GetString("max_hero_level");
        }
        catch (Exception e) { GlobalManager.LogException(e); }
    }

    void UpdateSettingInfo()
    {
        try
        {
            var sound_toogle = xWidget<XCheckBox>("sound_toggle");
            sound_toogle.SetCheck(SettingMgr.sound_on);
            // Toggling writes straight to SettingMgr.sound_on, with no confirmation.
            sound_toogle.SetListener((on) =>
            {
                SettingMgr.sound_on = on;
            });
            var testNode = xSubObject("test");
            // The test entry is shown only when the main actor's is_tester prop is true. Clicking
            // it opens the test UI and closes this screen.
            if (GameObjectComponentEx.GetPropController(GlobalManager.main_actor).GetBool("is_tester"))
            {
                testNode.SetActive(true);
                NGUIEx.SetListener(testNode, () =>
                {
                    UITest.Show();
                    CloseUI();
                });
            }
            else
            {
                testNode.SetActive(false);
            }
            UpdateLanguageUI();
        }
        catch (Exception e) { GlobalManager.LogException(e); }
    }

    /// <summary>
    /// Builds one row per supported language. The current language's label turns green and gets no
    /// listener. Any other row asks for confirmation and then switches to that row's "lang" code.
    /// </summary>
    void UpdateLanguageUI()
    {
        var langList = xWidget<XList>("lang_list");
        var langs = LocalizationMgr.instance.GetSupportedLanguageList();
        langList.Resize(langs.Count);
        for (int i = 0; i < langList.count; i++)
        {
            var item = langList[i];
            var lang = langs[i];            
            var lbl = item.gameObject.GetComponentInChildren<UILabel>();
            NGUIEx.SetTextKey(lbl, lang.GetString("name"));
            if (LocalizationMgr.language == lang.GetString("lang"))
            {
                lbl.color = Color.green;
            }
            else
            {
                item.GetComponent<UIButton>().SetListener(delegate () {
                    var msg = string.Format(Localization.Get("s_prompt_switch_language"), Localization.Get(lang.GetString("name")));
                    UIMgr.instance.ShowOKCancelMessageBox(msg,()=> { LocalizationMgr.instance.SwitchLanguage(lang.GetString("lang")); },null);
                });
            }
        }
    }
}
