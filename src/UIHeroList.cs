/*
 * Full-screen hero roster: a scrolling grid of owned heroes, heroes not yet activated and
 * placeholder slots, a filter tab by lineup position, the selected hero's model and stats, and a
 * function tab that opens a detail view for that hero. m_hero is the shared current hero.
 * PreSelectedHero sets it during list building when it is still null, OnSetCurrentHero replaces it
 * on a tap, and the view, guide-point and popup steps all read it. OnShow builds the list before
 * touching m_hero, so the first showing has a hero selected. Guide and property events rebuild the
 * list while the view is open.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UIHeroList : XUI
{
    private UIToggleEx m_funcTab;				// 武将操作分页区域
    private UIToggleEx m_heroFilterTab;			// 武将过滤分页区域
    private HERO_LINEUP_TYPE m_lineupType;		// 武将站位类型
    /// <summary>
    /// When this is true the lineup filter is ignored, and m_lineupType keeps whatever value it
    /// last had, unread.
    /// </summary>
    private bool m_selectAll = true;			// 是否显示所有的武将（不根据站位区分）。
    private JsonTree m_hero;					// 当前武将。
    private XModelPreviewer m_modelPreviewer;	// 武将展示3D模型。
    private XViewBox m_selected;				// 当前选中的武将。
    private UILabel m_heroCountLbl;				// 武将数量Label

    private UIHeroList()
    {
        isNeedGoBack = true;
        uiType = XUI.UI_TYPE.FULL_SCREEN;
    }

    protected override void OnStart()
    {
        try
        {
            base.OnStart();

            m_modelPreviewer = xWidget<XModelPreviewer>("ModelPreviewer");

            m_funcTab = xWidget<UIToggleEx>("FuncTab");
            m_funcTab.SetListener(delegate()
            {
                PopupDetailUI();
            });

            m_heroCountLbl = xLabel("hero_count");

            m_heroFilterTab = xWidget<UIToggleEx>("filter_area");
            m_heroFilterTab.SetListener(delegate()
            {
                string filterType = m_heroFilterTab.currentTab.name;
                // Tab names "front", "mid" and "rear" map to lineup types; any other name, such as
                // "all", shows every hero.
                m_selectAll = false;

                if (filterType == "front")
                    m_lineupType = HERO_LINEUP_TYPE.FRONT;
                else if (filterType == "mid")
                    m_lineupType = HERO_LINEUP_TYPE.MIDDLE;
                else if (filterType == "rear")
                    m_lineupType = HERO_LINEUP_TYPE.BACK;
                else
                    m_selectAll = true;

                UpdateHeroList();
            });
        }
        catch (Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);

        // Each showing resets the filter to "all" before the list is built.
        m_selectAll = true;
        m_heroFilterTab.SetTab("all", false);

        // The list is built first because PreSelectedHero may assign m_hero, which
        // UpdateFuncBtnPointState and UpdateHeroView read next.
        UpdateHeroList();

        UpdateFuncBtnPointState();

        UpdateHeroView();

        // The function tab comes from "param_1" and falls back to "Equip" when that value is
        // missing or empty.
        string func_name = e.ps.GetString("param_1");
        if (string.IsNullOrEmpty(func_name))
            func_name = "Equip";
        m_funcTab.SetTab(func_name);

        // 设置事件监听。
        GameObject actor = GlobalManager.main_actor;
        GuideController guideCtrl = actor.GetGuideController();
        PropController propCtrl = actor.GetPropController();

        // Guide changes on "actor.hero" rebuild the list and the guide points; hero property
        // changes only rebuild the list.
        guideCtrl.SetEventListener("actor.hero", this, delegate(XEvent xe)
        {
            UpdateHeroList();
            UpdateFuncBtnPointState();
        });

        propCtrl.SetPropertyChangeEventListener("hero", this, delegate(XEvent xe)
        {
            UpdateHeroList();
        });

        UISystemBar.ShowSystemBar();
    }

    protected override void OnClose(XEvent e)
    {
        try
        {
            base.OnClose(e);
        }
        catch (System.Exception ex)
        {
            GlobalManager.LogException(ex);
        }
    }

    private void UpdateHeroList()
    {
        try
        {
            // 获得所有已拥有的武将。
            HeroController heroCtrl = GlobalManager.main_actor.GetHeroController();

            GuideController guideCtrl = GlobalManager.main_actor.GetComponent<GuideController>();

            // 拥有武将
            List<JsonTree> hero_list_1 = heroCtrl.GetOwnHeros(delegate(JsonTree o1)
            {
                // Owned and unowned heroes pass the same filter: every hero when m_selectAll is
                // set, otherwise only those with the matching lineup type.
                if (m_selectAll || m_lineupType == HeroController.GetHeroLineUpType(o1))
                    return true;

                return false;
            });

            hero_list_1.Sort(delegate(JsonTree h1, JsonTree h2)
            {
                // Owned heroes sort in descending order of level*100+quality, so level dominates
                // while quality stays below 100: level 12 quality 3 (1203) comes before level 11
                // quality 5 (1105).
                int val1 = h1.GetInt("level") * 100 + h1.GetInt("quality");
                int val2 = h2.GetInt("level") * 100 + h2.GetInt("quality");
                return val2.CompareTo(val1);
            });

            // 尚未拥有武将
            List<JsonTree> hero_list_2 = heroCtrl.GetNoActivateHeros(delegate(JsonTree o1)
            {
                if (m_selectAll || m_lineupType == HeroController.GetHeroLineUpType(o1))
                    return true;

                return false;
            });

            // Shows owned heroes over the total, both counted after filtering; for example, 8
            // owned and 12 not activated gives "8/20".
            m_heroCountLbl.text = hero_list_1.Count + "/" + (hero_list_1.Count + hero_list_2.Count);
            // The filter caption copies the text of the active filter tab's label.
            xLabel("cur_filter_name").text = m_heroFilterTab.currentTab.GetComponentInChildren<UILabel>().text;

            ItemController itemCtrl = GlobalManager.main_actor.GetItemController();
            hero_list_2.Sort(delegate(JsonTree h1, JsonTree h2)
            {
                // Unowned heroes sort by collection ratio, highest first; ties put the smaller
                // required count first, so 6/10 comes before 30/50 even though both are 0.6.
                float mod1 = (float)itemCtrl.GetItemCount(h1.GetString("activate_item_id")) / (float)h1.GetInt("activate_item_count");
                float mod2 = (float)itemCtrl.GetItemCount(h2.GetString("activate_item_id")) / (float)h2.GetInt("activate_item_count");
                int order = mod2.CompareTo(mod1);
                if (order == 0)
                    return h1.GetInt("activate_item_count").CompareTo(h2.GetInt("activate_item_count"));

                return order;
            });

            // 刷新 [我的武将区域]
            XList my_hero_list = xWidget<XList>("MyHeroList");
            my_hero_list.Resize(hero_list_1.Count);
            for (int i = 0; i < hero_list_1.Count; ++i)
            {
                JsonTree hero = hero_list_1[i];
                UIWidget heroListItem = my_hero_list[i];
                XViewBox hero_vb = heroListItem.GetComponent<XViewBox>();
                hero_vb.showTip = false;
                hero_vb.clear_flag = XViewBox.CLEAR_FLAG.SKIP_TEXT;
                hero_vb.SetHero(hero);
                // The slot object is named after the hero id, and tapping it calls
                // OnSetCurrentHero with this hero.
                hero_vb.name = hero.GetString("id");

                hero_vb.SetListener(hero, OnSetCurrentHero);

                string hero_uid = hero.GetString("uid");

                // Owned heroes get a guide point by uid, while unowned ones below use the
                // "actor.hero.<id>.activate" key.
                hero_vb.SetGuidePoint(guideCtrl.IsHeroNeedHandle(hero_uid));

                // Each filled slot is passed to PreSelectedHero, owned heroes before unowned ones,
                // so with no current hero the first owned hero in sort order becomes selected.
                PreSelectedHero(hero, hero_vb);
            }

            // 刷新 [其他更多武将]
            XList other_hero_list = xWidget<XList>("OtherHeroList");
            other_hero_list.Resize(hero_list_2.Count);
            // The loop runs over the XList's own count; any slot beyond hero_list_2 hides its
            // stone area and clears its view box.
            for (int i = 0; i < other_hero_list.count; ++i)
            {
                UIWidget heroListItem = other_hero_list[i];
                XViewBox hero_vb = heroListItem.GetComponentInChildren<XViewBox>();

                if (i < hero_list_2.Count)
                {
                    JsonTree hero = hero_list_2[i];
                    string id = hero.GetString("id");
                    heroListItem.name = id;

                    int has_count = itemCtrl.GetItemCount(hero.GetString("activate_item_id"));
                    int need_count = hero.GetInt("activate_item_count");
                    // A hero can be activated once the owned stones reach the required count: it
                    // gets the highlight, full colour and a yellow progress label, otherwise it is
                    // greyed out with a white label.
                    bool canActivate = has_count >= need_count;

                    heroListItem.gameObject.FindSubObject("stone_area").SetActive(true);
                    heroListItem.gameObject.FindSubObject("hightLight").SetActive(canActivate);

                    hero_vb.showTip = false;
                    hero_vb.clear_flag = XViewBox.CLEAR_FLAG.SKIP_TEXT;
                    hero_vb.SetHero(hero);
                    hero_vb.SetGray(!canActivate);

                    if (canActivate)
                    {
                        NGUIEx.GetWidget<UILabel>(heroListItem, "stone_progress").color = XColorTable.NameToColor("yellow");
                    }
                    else
                    {
                        NGUIEx.GetWidget<UILabel>(heroListItem, "stone_progress").color = XColorTable.NameToColor("white");
                    }
                    NGUIEx.GetWidget<UILabel>(heroListItem, "stone_progress").text = has_count + "/" + need_count;

                    hero_vb.SetListener(hero, delegate(JsonTree userdata)
                    {
                        // Tapping an unowned hero opens UIHeroIntro for it instead of selecting
                        // it.
                        UIHeroIntro.Show(hero);
                    });

                    hero_vb.SetGuidePoint(guideCtrl.IsNeedHandle("actor.hero." + id + ".activate"));
                    PreSelectedHero(hero, hero_vb);
                }
                else
                {
                    heroListItem.gameObject.FindSubObject("stone_area").SetActive(false);
                    hero_vb.Clear();
                }
            }

            // 刷新 [敬请期待的空武将位]
            XList empty_hero_list = xWidget<XList>("EmptyHeroList");
            // The placeholder count comes from the misc config; each placeholder only shows the
            // coming-soon message when tapped.
            int empty_hero_count = ConfigManager.misc.GetInt("show_empty_hero_count");
            empty_hero_list.Resize(empty_hero_count);
            for (int i = 0; i < empty_hero_list.count; ++i)
            {
                UIWidget heroListItem = empty_hero_list[i];

                XViewBox hero_vb = heroListItem.GetComponentInChildren<XViewBox>();
                hero_vb.SetListener(null, delegate(JsonTree data)
                {
                    UIMgr.instance.ShowMessage("s_hero_coming_soon");
                });
            }

            // 刷新列表后重新排列。
            NGUIEx.GetWidget<UIGridEx>(gameObject, "heroListWidget").Reposition();

            // Scrolling happens after the grid reposition, so it uses the final slot positions.
            if (m_selected != null)
            {
                // 自动将当前武将列表项放置在滚动视窗的中央。
                NGUIEx.SetGameObjectOnView(xWidget<UIScrollView>("XScrollView"), m_selected.gameObject);
            }
            else
            {
                // 重置到初始位置。
                xWidget<UIScrollView>("XScrollView").ResetPosition();
            }
        }
        catch (System.Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    private void UpdateFuncBtnPointState()
    {
        GuideController guideCtrl = GlobalManager.main_actor.GetComponent<GuideController>();

        // This needs m_hero to be set; guide points come from the hero uid for Equip, Memory and
        // Skill, and the Detail tab gets none.
        string hero_uid = m_hero.GetString("uid");

        GameObject funcTabContainer = gameObject.FindSubObjectRecursive("FuncTab");

        // 刷新【装备】功能按钮指引状态。
        UIButton equipBtn = NGUIEx.GetWidget<UIButton>(funcTabContainer, "Equip");
        NGUIEx.SetGuidePoint(equipBtn, guideCtrl.IsHeroSoulEquipsNeedHandle(hero_uid));

        // 刷新【记忆】功能按钮指引状态。
        UIButton memBtn = NGUIEx.GetWidget<UIButton>(funcTabContainer, "Memory");
        NGUIEx.SetGuidePoint(memBtn, guideCtrl.IsHeroMemorysNeedHandle(hero_uid));

        // 刷新【技能】功能按钮指引状态。
        UIButton skillBtn = NGUIEx.GetWidget<UIButton>(funcTabContainer, "Skill");
        NGUIEx.SetGuidePoint(skillBtn, guideCtrl.IsHeroSkillNeedHandle(hero_uid));
    }

    private void OnSetCurrentHero(JsonTree hero)
    {
        // Selection state is taken from XViewBox.s_current before m_hero changes; the model, guide
        // points and popup then follow for the new hero.
        UpdateSelectState();

        m_hero = hero;

        UpdateHeroView();

        UpdateFuncBtnPointState();     // 刷新功能按钮指引状态

        PopupDetailUI();
    }

    private void UpdateSelectState()
    {
        // Only the previously selected box is cleared before the new one is marked; when s_current
        // is unchanged, the same box is marked selected again, as happens after the list is
        // rebuilt.
        if (m_selected != XViewBox.s_current)
        {
            if (m_selected != null)
            {
                m_selected.SetSelected(false);
            }

            m_selected = XViewBox.s_current;

            if (m_selected != null)
            {
                m_selected.SetSelected(true);
            }
        }
        else
        {
            m_selected.SetSelected(true);
        }
    }

    private void PreSelectedHero(JsonTree hero, XViewBox hero_vb)
    {
        // Marks this slot when it holds the current hero, compared with ==; when there is no
        // current hero yet, this hero becomes the current one.
        if (m_hero != null && m_hero == hero)
        {
            // 预选择该武将
            XViewBox.s_current = hero_vb;
            UpdateSelectState();
        }
        else if (m_hero == null)
        {
            // 预选择该武将
            m_hero = hero;
            XViewBox.s_current = hero_vb;
            UpdateSelectState();
        }
    }

    private void PopupDetailUI()
    {
        // HeroIntroUI is closed first in every case, even when the tab name matches none of the
        // four views.
        UIMgr.instance.CloseUI("HeroIntroUI");
        // The tab names "Memory", "Equip", "Detail" and "Skill" each open their own view with
        // m_hero as the parameter.
        if (m_funcTab.currentTab.name == "Memory")
        {
            UIMgr.instance.ShowUI("MemoryUI", m_hero);
        }
        else if (m_funcTab.currentTab.name == "Equip")
        {
            UIMgr.instance.ShowUI("SoulEquipMainUI", m_hero);
        }
        else if (m_funcTab.currentTab.name == "Detail")
        {
            UIMgr.instance.ShowUI("HeroDetailUI", m_hero);
        }
        else if (m_funcTab.currentTab.name == "Skill")
        {
            UIMgr.instance.ShowUI("SkillUI", m_hero);
        }
    }

    private void UpdateHeroView()
    {
        try
        {
            // 设置3D模型。
            m_modelPreviewer.prefixAnimName = "Win";
            // Scale defaults to 1 when the hero tree has no "scale".
            m_modelPreviewer.PreviewModel(m_hero.GetString("res_path"), m_hero.GetFloat("scale", 1f));

            // 设置武将名字，武将头衔和天赋图片。
            XHeroNameLabel hero_name_label = xWidget<XHeroNameLabel>("HeroName");
            hero_name_label.hero = m_hero;
            hero_name_label.showQuality = false;

            NGUIEx.SetTextKey(xWidget<UILabel>("HeroTitle"), m_hero.GetString("name"));

            NGUIEx.SetSpriteName(xWidget<UISprite>("TalentIcon"), HeroController.GetTalentSpriteName(m_hero));

            xWidget<UILabel>("tl_level").text = "Lv." + m_hero.GetString("level");

            // 设置武将品质

            XHeroQualityLabel hero_qual_label = xWidget<XHeroQualityLabel>("HeroQuality");
            hero_qual_label.hero = m_hero;

            // 刷新右下方的战力显示；直接检测战力如果变化则显示变化。
            int combatPower = HeroController.GetCombatPower(m_hero);
            GameObject combatPowerWidget = gameObject.FindSubObjectRecursive("tl_combat_power");
            combatPowerWidget.GetComponentInChildren<UILabel>().text = combatPower.ToString();
            GlobalManager.main_actor.GetPropController().SetPropertyChangeEventListener("hero", this, delegate(XEvent e)
            {
                int newCombatPower = HeroController.GetCombatPower(m_hero);
                if (combatPower != newCombatPower)
                {
                    combatPowerWidget.GetComponentInChildren<XCounter>().StartCount(combatPower, newCombatPower, 0.8f);
                    combatPower = newCombatPower;
                }
            });

            // 设置经验条

            UIWidget exp_progress = xWidget<UIWidget>("exp_progress");
            int cur_exp = m_hero.GetInt("exp");
            int next_exp = HeroController.GetHeroLevelupNeedExp(m_hero);
            // The experience bar fill is current experience over the experience needed for the
            // next level, so 300/1200 fills a quarter; the label shows the same pair.
            exp_progress.GetComponentInChildren<UISlider>().value = (float)cur_exp / (float)next_exp;
            exp_progress.GetComponentInChildren<UILabel>().text = cur_exp + "/" + next_exp;
        }
        catch (Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    #region 调试无关的代码

    /// <summary>
    /// ContextMenu lets this test coroutine be started from the component's Inspector menu in the
    /// Unity editor.
    /// </summary>
    [ContextMenu("Start Test")]
    private void StartTest()
    {
        StartCoroutine(Test());
    }

    public override System.Collections.IEnumerator Test()
    {
        // Waits for the model previewer's own Test coroutine to finish.
        yield return StartCoroutine(m_modelPreviewer.Test());
    }


    #endregion
}
