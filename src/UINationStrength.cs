/*
 * Shows a three-page panel of nation statistics built from the reply to the
 * nation/getNationStrength request. Show sends that request and passes the reply to the UI
 * manager, which delivers it to OnShow as the event payload. OnShow keeps the reply in m_info and
 * caches controllers from the main actor. The Pre and Next buttons move m_page between 1 and
 * m_pageCount, and every change goes through UpdateUI. UpdateUI clears the shared content layout,
 * fills it with the current page, then refreshes the buttons and the scroll view. Each page also
 * rewrites the same fixed title and value labels under the info object.
 */
using UnityEngine;
using System.Collections.Generic;

public class UINationStrength : XUI
{
    private NationController m_nationCtrl;
    private TwmController m_twmCtrl;
    private PropController m_psCtrl;
    /// <summary>
    /// Current page, counted from 1; in UpdateUI, page 1 draws nation info, page 2 corps and page 3
    /// armies.
    /// </summary>
    private int m_page = 1;
    /// <summary>
    /// Upper bound for the Next button. UpdateUI draws only pages 1 to 3, so a larger value alone
    /// would lead to a page that is cleared and left empty.
    /// </summary>
    private int m_pageCount = 3;
    private GameObject preBtn;
    private GameObject nextBtn;
    /// <summary>
    /// Reply from the nation strength request, replaced on every OnShow. Pages 1 and 2 read counts,
    /// nobility totals and corps ranges from it on each redraw.
    /// </summary>
    private JsonTree m_info = null;

    UINationStrength()
    {
        mutexGroup = "NationMain";
    }

    protected override void OnStart()
    {
        base.OnStart();
        preBtn = xSubObject("PreBtn");
        nextBtn = xSubObject("NextBtn");

        preBtn.GetComponent<UIButton>().SetListener(delegate() 
            {
                // The guards keep m_page within 1..m_pageCount, and each accepted step redraws the
                // whole page.
                if(m_page > 1)
                {
                    --m_page;
                    UpdateUI();
                }
            });

        nextBtn.GetComponent<UIButton>().SetListener(delegate()
        {
            if (m_page < m_pageCount)
            {
                ++m_page;
                UpdateUI();
            }
        });
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);

        m_nationCtrl = GlobalManager.main_actor.GetNationCotroller();
        m_twmCtrl = GlobalManager.main_actor.GetTwmController();
        m_psCtrl = GlobalManager.main_actor.GetPropController();
        GuideController gc = GlobalManager.main_actor.GetGuideController();

        // Must be set before UpdateUI, because the pages read the reply on every redraw.
        m_info = e.ps;

        UpdateUI();
    }

    private void UpdateUI()
    {
        // An exception while building a page is logged and swallowed, so the layout keeps whatever
        // rows were added before the failure.
        try
        {
            var info = xWidget<XLayout>("content");
            // Clearing first is needed because every page appends rows to the same layout; without
            // it, pages would stack on each other.
            info.Clear();
            if (m_page == 1)
            {
                UpdateNationInfo(info);
            }
            else if (m_page == 2)
            {
                UpdateNationCorps(info);
            }
            else if (m_page == 3)
            {
                UpdateArmys(info);
            }

            // Layout runs once all rows exist so positions cover the whole page; the buttons and
            // scroll position are reset after that.
            info.Layout();

            UpdatePageBtn();

            UIScrollView view = xWidget<UIScrollView>("SubPanel");
            view.ResetPosition();
        }
        catch (System.Exception ex)
        {
            GlobalManager.LogException(ex);
        }
    }

    private void UpdatePageBtn()
    {
        // Pre is hidden on the first page and Next on the last; if m_pageCount were 1, both would
        // be hidden.
        if (m_page == 1)
        {
            preBtn.SetActive(false);
        }
        else
        {
            preBtn.SetActive(true);
        }

        if (m_page == m_pageCount)
        {
            nextBtn.SetActive(false);
        }
        else
        {
            nextBtn.SetActive(true);
        }
    }

    /// <summary>
    /// Page 1 puts nation power and corps count in the header. It then adds four sections: hero
    /// counts per quality, member totals per configured nobility category, and two sections that
    /// only show the not-open text.
    /// </summary>
    private void UpdateNationInfo(XLayout xlayout)
    {
        UpdateTitle("s_nation_strength");

        GameObject info = gameObject.FindSubObjectRecursive("info");

        info.GetWidget<UILabel>("title_1").SetTextKey("s_t_nation_power");
        info.GetWidget<UILabel>("value_1").text = LocalizationMgr.FormatNumber(m_nationCtrl.nationPower);

        info.GetWidget<UILabel>("title_2").SetTextKey("s_nation_corps_count");
        var countWidget = info.GetWidget<UILabel>("value_2");
        // The corps_count value from the reply goes through getNationCorpsCountShow before
        // display. White resets the level colour that page 2 sets on this shared label.
        countWidget.text = m_nationCtrl.getNationCorpsCountShow(m_info.GetInt("corps_count")).ToString();
        countWidget.color = Color.white;

        XLayout line, blank;
        line = xlayout.AddHorizontal();
        blank = line.AddHorizontal().SetCSSTag("nation_strength/sub_nav_title");

        UIWidget group;
        blank.AddWidget("title", out group);
        group.GetComponentInChildren<UILabel>().SetTextKey("s_nation_hero_quality_detail");

        // Walks qualities 5 down to 1, two per row: an odd i opens a new row, so rows hold 5 and
        // 4, then 3 and 2, then 1 alone.
        for (int i = 5; i > 0; --i)
        {
            if (i%2 != 0)
            {
                line = xlayout.AddHorizontal();
            }
            UILabel qualityWidegt;
            line.AddHorizontal().SetCSSTag("nation_strength/title").AddTextKey("s_hero_quality_" + i, out qualityWidegt);
            qualityWidegt.color = XColorTable.QualityToColor(i);
            // Reads hero_quality.<i> from the reply (for example hero_quality.5) and maps it
            // through getNaitonHeroQualityCountShow.
            int count = m_nationCtrl.getNaitonHeroQualityCountShow(m_info.GetInt("hero_quality." + i));
            line.AddHorizontal().SetCSSTag("nation_strength/value").AddText(count.ToString());
        }

        line = xlayout.AddHorizontal();
        blank = line.AddHorizontal().SetCSSTag("nation_strength/sub_nav_title");
        blank.AddWidget("title", out group);
        group.GetComponentInChildren<UILabel>().SetTextKey("s_nation_nobility_detail");

        JsonTree list = ConfigManager.GetConfig("nobility_category");
        // Adds one row per entry of the nobility_category config, in its iteration order. A
        // category with no value in the reply shows 0 through the default.
        foreach (KeyValuePair<string, object> e in list)
        {
            JsonTree nobilityCategory = e.Value as JsonTree;
            line = xlayout.AddHorizontal();
            line.AddHorizontal().SetCSSTag("nation_strength/title_2").AddTextKey(nobilityCategory.GetString("name"));
            line.AddHorizontal().SetCSSTag("nation_strength/value_2").AddText(m_info.GetString("nobility."+e.Key, "0"));
        }

        line = xlayout.AddHorizontal();
        blank = line.AddHorizontal().SetCSSTag("nation_strength/sub_nav_title");
        blank.AddWidget("title", out group);
        // The heading sits in the row made just above; this new row holds only the full-width
        // not-open text.
        line = xlayout.AddHorizontal();
        group.GetComponentInChildren<UILabel>().SetTextKey("s_nation_mine_detail");

        line.AddHorizontal().SetCSSTag("nation_strength/full_line").AddTextKey("s_feature_no_open_2");

        line = xlayout.AddHorizontal();
        blank = line.AddHorizontal().SetCSSTag("nation_strength/sub_nav_title");
        blank.AddWidget("title", out group);
        line = xlayout.AddHorizontal();
        group.GetComponentInChildren<UILabel>().SetTextKey("s_nation_shenzhishouhu_detail");

        line.AddHorizontal().SetCSSTag("nation_strength/full_line").AddTextKey("s_feature_no_open_2");
    }

    /// <summary>
    /// Page 2 shows the player's tw value and the corps level name in the header, then one row per
    /// corps level, then a closing note that carries the reset time from the misc config.
    /// </summary>
    private void UpdateNationCorps(XLayout xlayout)
    {
        UpdateTitle("s_nation_corps_strength");
        GameObject info = gameObject.FindSubObjectRecursive("info");

        info.GetWidget<UILabel>("title_1").SetTextKey("s_your_tw");
        info.GetWidget<UILabel>("value_1").SetTextKey(LocalizationMgr.FormatNumber(m_twmCtrl.tw));

        info.GetWidget<UILabel>("title_2").SetTextKey("s_corps_level");
        var levelWidget = info.GetWidget<UILabel>("value_2");
        levelWidget.SetTextKey(m_nationCtrl.corpsName);
        // Uses corpsLevel + 1, the same offset the rows below apply (level i gets QualityToColor(i
        // + 1)), so the header and the row for the same level share a colour.
        levelWidget.color = XColorTable.QualityToColor(m_nationCtrl.corpsLevel + 1);

        XLayout line, blank;
        line = xlayout.AddHorizontal();
        blank = line.AddHorizontal().SetCSSTag("nation_strength/sub_nav_title");

        UIWidget group;
        blank.AddWidget("title", out group);
        group.GetComponentInChildren<UILabel>().SetTextKey("s_nation_corps_detail");

        // Levels 4 down to 1, one row each: a coloured label, the member count from corps_info.<i>
        // (default 0), and a tw range.
        for (int i = 4; i > 0; --i)
        {
            line = xlayout.AddHorizontal();
            UILabel corpsLevelWidget;
            line.AddHorizontal().SetCSSTag("nation_strength/title_3").AddTextKey("s_corps_level_" + i, out corpsLevelWidget);
            corpsLevelWidget.color = XColorTable.QualityToColor(i + 1);
            line.AddHorizontal().SetCSSTag("nation_strength/value_3").AddText(m_info.GetString("corps_info." + i, "0"));
            // corps_range.<i> must hold at least two ints, the lower and upper tw bound. With
            // fewer, indexing throws and the catch in UpdateUI ends the page at this row.
            var ranges = m_info.GetIntList("corps_range." + i);
            line.AddHorizontal().SetCSSTag("nation_strength/extra_3").AddText(string.Format(Localization.Get("s_corps_tw_range"), LocalizationMgr.FormatNumber(ranges[0]), LocalizationMgr.FormatNumber(ranges[1])));
        }

        line = xlayout.AddHorizontal();
        line.AddHorizontal().AddText(string.Format(Localization.Get("s_corps_level_prompt"), ConfigManager.misc.GetInt("corps_level_reset_time")));
    }

    /// <summary>
    /// Page 3 fills the header and three army sections (1 to 3), each with name, commander, number
    /// and combat power. Every value here is the s_unknown text, and nothing reads m_info.
    /// </summary>
    private void UpdateArmys(XLayout xlayout)
    {
        UpdateTitle("s_nation_army_strength");
        GameObject info = gameObject.FindSubObjectRecursive("info");

        info.GetWidget<UILabel>("title_1").SetTextKey("s_army_total_combat_power");
        info.GetWidget<UILabel>("value_1").SetTextKey("s_unknown");

        info.GetWidget<UILabel>("title_2").SetTextKey("s_army_total_count");
        var countWidget = info.GetWidget<UILabel>("value_2");
        countWidget.SetTextKey("s_unknown");
        // White resets the tint that page 2 may have left on value_2.
        countWidget.color = Color.white;

        XLayout line, blank;
        for (int m = 1; m < 4; ++m)
        {
            line = xlayout.AddHorizontal();
            blank = line.AddHorizontal().SetCSSTag("nation_strength/sub_nav_title");

            UIWidget group;
            blank.AddWidget("title", out group);
            group.GetComponentInChildren<UILabel>().SetTextKey("s_nation_army_" + m + "_detail");

            line = xlayout.AddHorizontal();
            line.AddHorizontal().SetCSSTag("nation_strength/title").AddTextKey("s_nation_army_name");
            line.AddHorizontal().SetCSSTag("nation_strength/value").AddTextKey("s_unknown");
            line.AddHorizontal().SetCSSTag("nation_strength/title").AddTextKey("s_nation_army_commander");
            line.AddHorizontal().SetCSSTag("nation_strength/value").AddTextKey("s_unknown");

            line = xlayout.AddHorizontal();
            line.AddHorizontal().SetCSSTag("nation_strength/title").AddTextKey("s_nation_army_num");
            line.AddHorizontal().SetCSSTag("nation_strength/value").AddTextKey("s_unknown");
            line.AddHorizontal().SetCSSTag("nation_strength/title").AddTextKey("s_nation_army_combat_power");
            line.AddHorizontal().SetCSSTag("nation_strength/value").AddTextKey("s_unknown");

        }
    }

    /// <summary>
    /// Sets the SubTitle label shared by all three pages.
    /// </summary>
    private void UpdateTitle(string title)
    {
        xLabel("SubTitle").SetTextKey(title);
    }

    /// <summary>
    /// Sends an empty request body. The callback opens NationStrengthUI with the reply data, which
    /// reaches OnShow as e.ps.
    /// </summary>
    public static void Show()
    {
        GlobalManager.requestMgr.Request("nation/getNationStrength", new JsonTree(), delegate(string url,JsonTree req,string err,JsonTree data)
        {
            UIMgr.instance.ShowUI("NationStrengthUI",data);
        }, true, false);
    }
}
