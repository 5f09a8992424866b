/*
 * Modal summary shown after a hero's quality rises: the old and new quality names and borders,
 * plus a row for each growth property that increased. Show packs the hero and the four quality
 * numbers into one tree; OnShow unpacks them into fields and then runs UpdateUpgradeInfo and
 * UpdateGrowInfo, which both read those fields. Growth totals for each quality come from
 * MemoryController, and the table lists only properties whose total grew and whose description
 * does not hide growth. Any tap on the screen closes the view.
 */
using System;
using UnityEngine;

public class UIHeroQualityLevelup : XUI
{
    private JsonTree m_hero;		// 武将
    private int m_old_quality;		// 当前品质
    private int m_old_sub_quality;	// 当前子品质
    private int m_now_quality;		// 将变成的品质
    private int m_now_sub_quality;	// 将变成的子品质

    private UIHeroQualityLevelup()
    {
        modal = XUI.MODAL_TYPE.MODAL_WITH_DARK;

        m_clickThrough = true;
    }

    protected override void OnStart()
    {
        base.OnStart();
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);

        PropController propCtrl = GlobalManager.main_actor.GetPropController();

        try
        {
            // The hero is stored as an object in the parameters and cast back; all five fields
            // must be set before either update step runs.
            m_hero = e.ps.GetObject("hero") as JsonTree;
            m_old_quality = e.ps.GetInt("old_quality");
            m_old_sub_quality = e.ps.GetInt("old_sub_quality");
            m_now_quality = e.ps.GetInt("now_quality");
            m_now_sub_quality = e.ps.GetInt("now_sub_quality");

            UpdateUpgradeInfo();
            UpdateGrowInfo();
        }
        catch (Exception ee)
        {
            GlobalManager.LogException(ee);
        }
    }

    /// <summary>
    /// Closes on any tap without calling the base handler.
    /// </summary>
    protected override void OnClickScreen()
    {
        CloseUI();
    }

    private void UpdateUpgradeInfo()
    {
        // A sub-quality above zero is appended, so a quality name with sub 2 reads "<name> +2",
        // while sub 0 shows the name alone.
        if (m_old_sub_quality > 0)
        {
            xLabel("lbl_cur_quality").text = string.Format("{0} +{1}",
                HeroController.QualityToName(m_old_quality),
                m_old_sub_quality);
        }
        else
        {
            xLabel("lbl_cur_quality").text = string.Format("{0}",
                HeroController.QualityToName(m_old_quality));
        }
        xLabel("lbl_cur_quality").color = XColorTable.QualityToColor(m_old_quality);

        if (m_now_sub_quality > 0)
        {
            xLabel("lbl_next_quality").text = string.Format("{0} +{1}",
                HeroController.QualityToName(m_now_quality),
                m_now_sub_quality);
        }
        else
        {
            xLabel("lbl_next_quality").text = string.Format("{0}",
                HeroController.QualityToName(m_now_quality));
        }
        xLabel("lbl_next_quality").color = XColorTable.QualityToColor(m_now_quality);

        XViewBox cur_quality = xWidget<XViewBox>("cur_quality");
        XViewBox next_quality = xWidget<XViewBox>("next_quality");

        cur_quality.Clear();
        next_quality.Clear();

        cur_quality.SetIcon(m_hero.GetString("icon"));
        next_quality.SetIcon(m_hero.GetString("icon"));

        // Both borders derive from the old quality's serial number: the next border is that number
        // plus one, not a value computed from the new quality fields.
        int qualitySn = MemoryController.GetQualitySN(m_hero.GetString("id"), m_old_quality, m_old_sub_quality);
        cur_quality.SetBorder(XViewBox.GetHeroQualityBorder(qualitySn));
        next_quality.SetBorder(XViewBox.GetHeroQualityBorder(qualitySn + 1));
    }

    private void UpdateGrowInfo()
    {
        XLayout grow = xWidget<XLayout>("grow_info");
        grow.Clear();
        grow.auto_adjust_size = false;
        grow.SetCSSTag("memory");

        // 表头
        XLayout header = grow.AddHorizontal().SetCSSTag("memory/header");

        JsonTree config = ConfigManager.GetConfig("object", m_hero.GetString("id")).GetSubJsonTree("n_cp_grow");
        JsonTree curGrow = m_hero.GetSubJsonTree("n_cp_grow");
        JsonTree oldTotalGrow = MemoryController.GetQualityTotalGrow(m_hero, m_old_quality, m_old_sub_quality);
        JsonTree newTotalGrow = MemoryController.GetQualityTotalGrow(m_hero, m_now_quality, m_now_sub_quality);

        foreach (var kv in newTotalGrow)
        {
            // A property with no description config falls back to JsonTree.Empty, so grow_hide
            // defaults to false and the row is kept.
            JsonTree propInfo = ConfigManager.GetConfig("property_desc", kv.Key);
            if (propInfo == null)
                propInfo = JsonTree.Empty;

            if (propInfo.GetBool("grow_hide", false))
                continue;

            string prop_name = kv.Key + "_grow";
            float newValue = Convert.ToSingle(kv.Value);
            float oldValue = oldTotalGrow.GetFloat(kv.Key);
            float incValue = newValue - oldValue;
            // Only properties whose total growth rose are listed; unchanged or lower ones are
            // skipped.
            if (incValue <= 0)
                continue;

            XLayout row = grow.AddHorizontal();

            // [属性名 旧品质总成长 -> 新品质总成长 (属性名 +  成长增加值)]
            row.AddHorizontal().SetCSSTag("memory/prop_name").AddTextKey(prop_name);

            // Totals are scaled by 10/grow_max and shown to one decimal: with grow_max 2, totals
            // of 0.8 and 1.0 show "4.0" and "5.0".
            row.AddHorizontal().SetCSSTag("memory/prop_value_short").AddText((oldValue * 10 / propInfo.GetFloat("grow_max")).ToString("F1"));
            row.AddHorizontal().SetCSSTag("memory/prop_value_short").AddSprite("arrow_right");
            row.AddHorizontal().SetCSSTag("memory/prop_value_short").AddText((newValue * 10 / propInfo.GetFloat("grow_max")).ToString("F1"));

            row.BeginColor("green");
            // (属性名 +  成长增加值)
            // 成长增加值 = (新品质总成长 - 旧品质总成长) * 武将等级
            float incTotalValue = incValue * m_hero.GetInt("level");
            string jiashang = "(" + Localization.Get(propInfo.GetString("abbr_name")) + "+" + incTotalValue.ToString("F1") + ")";
            row.AddHorizontal().BeginColor("green").SetCSSTag("memory/prop_value_short").AddText(jiashang);
        }

        grow.Layout();
    }

    public static void Show(JsonTree hero, int old_quality, int old_sub_quality, int now_quality, int now_sub_quality)
    {
        // These keys must match the ones OnShow reads back.
        UIMgr.instance.ShowUI("HeroQualityLevelupUI", JsonTree.Create("hero", hero, "old_quality", old_quality,
                                                         "old_sub_quality", old_sub_quality, "now_quality", now_quality,
                                                         "now_sub_quality", now_sub_quality));
    }
}
