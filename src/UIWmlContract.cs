/*
 * Screen for signing a WML contract. The player picks fragments from the configured list, up to
 * the nation's cap, sets a defense team and may switch to PVE, then agrees or quits. Picks live in
 * m_fragments as id-to-count, with the total in m_currentFragmentCount; AddFragment and
 * ReduceFragment change both together and redraw only the touched panel and the total label. The
 * defense team is keyed by hero uid and replaced from the team adjustment UI. Agreeing needs at
 * least one fragment and one defender before the WML controller is called.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class UIWmlContract : XUI
{
    GameObject m_master;

    TwmController m_twmCtrl;
    WmlController m_wmlCtrl;
    PropController m_propCtrl;
    ArenaController m_arenaCtrl;
    MainActorController m_mainActorCtrl;
    HeroController m_heroCtrl;

    /// <summary>
    /// Neither tree nor the fragment total is reset in OnShow, so they start empty only when the
    /// instance is created.
    /// </summary>
    private JsonTree m_fragments = new JsonTree();
    private JsonTree m_defenseTeam = new JsonTree();

    private int m_maxFragmentCount;
    private int m_currentFragmentCount;
    /// <summary>
    /// Holds "pvp" or "pve". It is sent with the contract and set back to "pvp" whenever
    /// UpdatePveMode shows the panel.
    /// </summary>
    private string m_mode = "pvp";

    private GameObject m_fragmentPanel;
    private GameObject m_defenseTeamPanel;

    private UIWmlContract()
    {
        isNeedGoBack = true;
        uiType = UI_TYPE.FULL_SCREEN;
        modal = MODAL_TYPE.MODAL_WITH_BLUR;
    }

    protected override void OnStart()
    {
        base.OnStart();

        NGUIEx.SetListener(xButton("quit"), QuitSignContract);
        NGUIEx.SetListener(xButton("agree"), AgreeSignContract);
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);

        UISystemBar.ShowSystemBar();
        m_master = GlobalManager.main_actor;
        m_twmCtrl = m_master.GetTwmController();
        m_propCtrl = m_master.GetPropController();
        m_wmlCtrl = m_master.GetWmlController();
        m_arenaCtrl = m_master.GetArenaController();
        m_mainActorCtrl = m_master.GetMainActorController();
        m_heroCtrl = m_master.GetHeroController();

        NationController nationController = m_master.GetNationCotroller();
        // This cap counts fragments of all kinds together and is checked in AddFragment.
        m_maxFragmentCount = nationController.wmlFragmentCount;

        m_fragmentPanel = gameObject.FindSubObjectRecursive("fragmentsPanel");
        m_defenseTeamPanel = gameObject.FindSubObjectRecursive("defense_team");

        UpdateUI();
    }

    private void UpdateUI()
    {
        UpdateHeader();
        UpdateFragments();
        UpdateDefenseTeam();
        UpdatePveMode();
    }

    private void UpdateHeader()
    {
        JsonTree nobility = m_arenaCtrl.nobility;
        GameObject header = gameObject.FindSubObjectRecursive("Header");
        header.GetWidget<UISprite>("nobilityIcon").SetSpriteName(nobility.GetString("icon"));
        header.GetWidget<UILabel>("actorName").text = m_propCtrl.GetString("name");
        header.GetWidget<UILabel>("combatPower").text = m_mainActorCtrl.GetTeamCombatPower().ToString();
        header.GetWidget<UILabel>("actorLevel").text = "Lv." + m_propCtrl.GetString("level");
        header.GetWidget<UILabel>("tw").text = LocalizationMgr.FormatNumber(m_twmCtrl.tw);
    }

    private void UpdateFragments()
    {
        JsonTree fragmentsCfg = ConfigManager.GetConfig("yijie_fragments");
        XList list = m_fragmentPanel.GetWidget<XList>("fragments");
        // There is one list cell per config entry, filled in enumeration order, so the cell index
        // follows config order.
        list.Resize(fragmentsCfg.Count);

        int index = 0;
        foreach (var pair in fragmentsCfg)
        {
            JsonTree cfg = pair.Value as JsonTree;
            string yijieItemId = pair.Key;
            GameObject xFragmentPanel = list[index].gameObject;
            UpdateCurrentFragment(yijieItemId, xFragmentPanel, cfg);
            index++;
        }

        m_fragmentPanel.GetWidget<UILabel>("fragments_count").text = m_currentFragmentCount.ToString() + "/" + m_maxFragmentCount.ToString();
    }

    /// <summary>
    /// Renders one fragment's panel from the current picks. It runs on first show and again after
    /// each add or reduce, so the count, the greyed state and the reduce button stay in step.
    /// </summary>
    private void UpdateCurrentFragment(string itemID, GameObject xFragmentPanel, JsonTree cfg)
    {
        int actorLevel = m_propCtrl.GetInt("level");
        int activateLevel = cfg.GetInt("activate_level");
        
        int count = m_fragments.GetInt(itemID);
        XViewBox xVB = xFragmentPanel.GetComponentInChildren<XViewBox>();
        xVB.showCount = true;
        xVB.showTip = false;
        xVB.SetItem(itemID, count);
        // The click handler captures the levels read above. A fragment whose activate_level is
        // above the player's level shows a message instead of being added, for example when level
        // 30 is needed and the player is level 25.
        xVB.SetListener(null, e =>
        {
            if (activateLevel > actorLevel)
            {
                string msg = string.Format(Localization.Get("s_error_fragment_activate_n_level"), activateLevel);
                UIMgr.instance.ShowMessage(msg);
                return;
            }
            AddFragment(itemID, xFragmentPanel, cfg);
        });
        if (activateLevel > actorLevel)
        {
            xVB.SetGray(true);
        }

        UILabel valueLabel = xFragmentPanel.GetWidget<UILabel>("value");
        valueLabel.text = cfg.GetString("price");

        // This is the same value as count above; the reduce button shows only when at least one of
        // this fragment is picked.
        int pickedCount = m_fragments.GetInt(itemID);
        GameObject xReduceBtn = xFragmentPanel.FindSubObject("ReduceBtn");
        if (pickedCount > 0)
        {
            xReduceBtn.SetActive(true);
            NGUIEx.SetListener(xReduceBtn, () =>
            {
                ReduceFragment(itemID, xFragmentPanel, cfg);
            });
        }
        else
        {
            xReduceBtn.SetActive(false);
        }
    }

    private void AddFragment(string itemID, GameObject xFragmentPanel, JsonTree cfg)
    {
        // The cap covers all kinds together: with a cap of 5 and picks of 3 and 2, any further add
        // is refused with a message.
        if (m_currentFragmentCount >= m_maxFragmentCount)
        {
            string maxFragmentCount = string.Format(Localization.Get("s_error_only_can_buy_n_fragment"), m_maxFragmentCount);
            UIMgr.instance.ShowMessage(maxFragmentCount);
            return;
        }

        m_fragments.AddInt(itemID, 1);
        m_currentFragmentCount++;

        UpdateCurrentFragment(itemID, xFragmentPanel, cfg);
        m_fragmentPanel.GetWidget<UILabel>("fragments_count").text = m_currentFragmentCount.ToString() + "/" + m_maxFragmentCount.ToString();
    }

    private void ReduceFragment(string itemID, GameObject xFragmentPanel, JsonTree cfg)
    {
        int value = m_fragments.GetInt(itemID);
        // The guard keeps both the per-id count and the total from going below zero.
        if (value > 0)
        {
            m_fragments.AddInt(itemID, -1);
            m_currentFragmentCount--;
        }

        UpdateCurrentFragment(itemID, xFragmentPanel, cfg);
        m_fragmentPanel.GetWidget<UILabel>("fragments_count").text = m_currentFragmentCount.ToString() + "/" + m_maxFragmentCount.ToString();
    }

    private void UpdateDefenseTeam()
    {
        XHeroViewList heroList = m_defenseTeamPanel.GetWidget<XHeroViewList>("heros");
        heroList.reverseShow = true;
        heroList.hero_list = GetDefenceTeamHeros();

        GameObject setTeamBtn = m_defenseTeamPanel.FindSubObject("setTeam");
        // On confirm, the adjustment UI is closed first. Its team then becomes the defense team,
        // and this panel redraws itself, which also re-wires this button.
        NGUIEx.SetListener(setTeamBtn, () =>
        {
            UIAdjustTeam.ShowAdjustTeamUI(m_defenseTeam, () =>
            {
                UIMgr.instance.CloseUI("AdjustTeamUI");
                m_defenseTeam = UIAdjustTeam.GetTeam();
                UpdateDefenseTeam();
            });
        });
    }

    private void UpdatePveMode()
    {
        GameObject pveModePanel = gameObject.FindSubObjectRecursive("pveMode");
        // Each time the panel is shown, the box starts unchecked and the mode starts as pvp.
        if (m_wmlCtrl.isShowPveMode)
        {
            pveModePanel.SetActive(true);
            pveModePanel.GetWidget<UILabel>("prompt").text = string.Format(Localization.Get("s_pve_mode_prompt"), ConfigManager.misc.GetString("wml_pve_mode_open_vip_level"));
            XCheckBox checkBox = pveModePanel.GetWidget<XCheckBox>("checkBox");
            checkBox.SetCheck(false);
            m_mode = "pvp";
            // Checking the box sets pve only after the player confirms the diamond cost. If PVE is
            // not open for the player, or the player cancels, the box is unchecked and the mode
            // stays pvp.
            checkBox.SetListener((on) => {
                if (!on) m_mode = "pvp";
                if (on)
                {
                    if (!m_wmlCtrl.isOpenPveMode)
                    {
                        UIMgr.instance.ShowMessage(string.Format(Localization.Get("s_wml_pve_mode_vip_n_open"), ConfigManager.misc.GetString("wml_pve_mode_open_vip_level")));
                        checkBox.SetCheck(false);
                    }
                    else
                    {
                        string prompt = string.Format(Localization.Get("s_make_sure_wml_pve_mode"), ConfigManager.misc.GetInt("wml_pve_mode_cost_diamond"));
                        UIMgr.instance.ShowOKCancelMessageBox(prompt, () =>
                        {
                            m_mode = "pve";
                        }, () =>
                        {
                            m_mode = "pvp";
                            checkBox.SetCheck(false);
                        });
                    }

                }
            });
        }
        else
        {
            pveModePanel.SetActive(false);
        }
    }

    /// <summary>
    /// Turns the uid-keyed defense team into hero records from the hero controller, sorted by
    /// FormationController. It returns an empty list when the team tree is null.
    /// </summary>
    public List<JsonTree> GetDefenceTeamHeros()
    {
        List<JsonTree> ret = new List<JsonTree>();
        if (m_defenseTeam == null) return ret;
        foreach (var pair in m_defenseTeam)
        {
            ret.Add(m_heroCtrl.GetHeroByUID(pair.Key));
        }

        FormationController.SortHeros(ret);
        return ret;
    }

    /// <summary>
    /// Scrolls the main scroll view so the given panel is in view, used to point at the part that
    /// is still missing.
    /// </summary>
    private void ScrollTo(GameObject go)
    {
        UIScrollView scroll = gameObject.GetWidget<UIScrollView>("XScrollView");
        NGUIEx.SetGameObjectOnView(scroll, go);
    }

    void QuitSignContract()
    {
        // Confirmation is asked only if something has been picked; with no fragments and no
        // defenders the screen returns straight away.
        if (m_currentFragmentCount > 0 || m_defenseTeam.Count > 0)
        {
            var prompt = Localization.Get("s_make_sure_quit_sign_wml_contract");
            UIMgr.instance.ShowOKCancelMessageBox(prompt, () => {
                // 返回城市
                GlobalManager.instance.currentState.ReturnToLastUI();
            }, null);
            return;
        }
        // 返回城市
        GlobalManager.instance.currentState.ReturnToLastUI();
    }

    void AgreeSignContract()
    {
        // 至少要购买1个碎片
        if (m_currentFragmentCount == 0)
        {
            var prompt = Localization.Get("s_error_at_last_buy_n_fragment");
            prompt = string.Format(prompt, ConfigManager.misc.GetInt("wml_least_buy_fragments_count", 1));
            UIMgr.instance.ShowMessage(prompt);
            ScrollTo(m_fragmentPanel);
            return;
        }

        // 至少放置一个防守英雄
        if (m_defenseTeam.Count == 0)
        {
            UIMgr.instance.ShowMessage("s_error_select_wml_defense_team");
            ScrollTo(m_defenseTeamPanel);
            return;
        }

        // 发送签署契约的请求
        m_wmlCtrl.SignContract(m_defenseTeam, m_fragments, m_mode, () =>
        {
            CloseUI();
            UIMgr.instance.ShowUI("WmlMainUI");
        });
    }
}
