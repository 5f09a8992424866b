/*
 * Shows one hero's details on two tabs: a position tab with description texts and three talent
 * bars, and a detail tab listing growth values and properties. OnShow stores the hero passed as
 * the event parameters and selects the remembered tab. The tab listener records the tab name and
 * calls UpdateUI, which picks the panel by that name. The remembered tab is a field, so it carries
 * over between showings of the same instance, and OnStart sets it to "tab_position" at first.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class UIHeroDetail : XUI
{
    private JsonTree m_hero;
    private UIToggleEx m_tab;
    private string m_tabMemory;

    private UIHeroDetail()
    {
        mutexGroup = "Hero";
    }

    protected override void OnStart()
    {
        base.OnStart();
        try
        {
            m_tab = xWidget<UIToggleEx>("panel_tab");
            m_tab.SetListener(delegate()
            {
                m_tabMemory = m_tab.currentTab.name;
                UpdateUI();
            });

            // This is the default tab until the player switches; the listener overwrites it on
            // each switch.
            m_tabMemory = "tab_position";
        }
        catch (Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);

        m_hero = e.ps;

        // OnShow does not call UpdateUI itself; the only call path to UpdateUI in this file is the
        // tab listener.
        m_tab.SetTab(m_tabMemory);
    }

    private void UpdateUI()
    {
        try
        {
            UIToggleEx tab = xWidget<UIToggleEx>("panel_tab");
            // Any tab name other than "tab_position" is treated as the detail tab.
            if (tab.currentTab.name == "tab_position")
                UpdatePositionPanel();
            else
                UpdateDetailPanel();
        }
        catch (Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    private void UpdateGrowInfo()
    {
        JsonTree info = m_hero.GetSubJsonTree("n_cp_grow");
        XLayout prop = xWidget<XLayout>("PropertyLayout");
        prop.SetCSSTag("memory");
        prop.Clear();
        prop.auto_adjust_size = false;

        // Rows are built from the normalized grow tree, skipping entries whose value is zero or
        // whose key IsShowProp rejects.
        JsonTree grow_tree = MemoryController.NormalizeGrowValue(m_hero.GetSubJsonTree("n_cp_grow"));
        if (grow_tree != null)
        {
            foreach (var kv in grow_tree)
            {
                float growValue = Convert.ToSingle(kv.Value);

                if (growValue == 0)
                    continue;

                if (!LocalizationMgr.IsShowProp(kv.Key))
                    continue;

                XLayout row = prop.AddHorizontal();
                row.AddHorizontal().SetCSSTag("grow_detail/prop_name").AddTextKey(kv.Key + "_grow");
                // The grow value is shown ten times larger, so 1.25 is formatted as 12.5, and the
                // label key is the property key plus "_grow".
                row.AddHorizontal().SetCSSTag("grow_detail/prop_value").AddText(LocalizationMgr.FormatPropValue(kv.Key, growValue * 10, true));
            }
        }

        prop.Layout();
    }

    private void UpdatePropertyInfo()
    {
        XLayout prop = xWidget<XLayout>("PropertyLayout");
        // The CSS tag switches from "memory" to "hero/prop" for these rows, and the layout is not
        // cleared here.
        prop.SetCSSTag("hero/prop");
        prop.auto_adjust_size = false;
        JsonTree info = m_hero.GetSubJsonTree("n_cp");
        List<string> propNameList = info.GetKeys();
        // Keys are sorted by LocalizationMgr, so rows follow its order rather than the tree's
        // order.
        LocalizationMgr.SortPropNameList(propNameList);
        JsonTree equipProperty = GlobalManager.main_actor.GetSoulEquipController().GetEquipCp(m_hero);
        int heroLevel = m_hero.GetInt("level");

        if (info != null)
        {
            foreach (var propKey in propNameList)
            {
                string prop_name = propKey;

                if (!LocalizationMgr.IsShowProp(prop_name, false))
                    continue;

                float prop_value = info.GetFloat(propKey);

                // 不显示过小的属性
                if (LocalizationMgr.IsValueTooSmall(prop_name, false, prop_value))
                    continue;

                // 装备属性
                float valueFromEquip = equipProperty.GetFloat(prop_name);

                // 武将属性 - 装备属性
                int base_value = (int)(info.GetFloat(prop_name) - valueFromEquip);
                // The base value is the hero total minus the equipment share, truncated and
                // clamped at zero: a total of 150.7 with 40 from equipment shows 110, followed by
                // a green "  +  40" part.
                if (base_value < 0)
                    base_value = 0;

                XLayout row = prop.AddHorizontal();
                row.AddHorizontal().SetCSSTag("hero/prop_name").AddTextKey(prop_name);
                row.AddHorizontal().SetCSSTag("hero/prop_value_detail").AddText(LocalizationMgr.FormatPropValue(prop_name, base_value));
                if (valueFromEquip != 0)
                {
                    row.AddHorizontal().BeginColor("green").SetCSSTag("hero/prop_value_detail").AddText("  +  " + LocalizationMgr.FormatPropValue(prop_name, valueFromEquip));
                }

                // A rate string derived from the value and the hero level is appended in
                // parentheses only when GetPropRate returns text.
                string prop_rate = LocalizationMgr.GetPropRate(prop_name, prop_value, heroLevel);
                if (!string.IsNullOrEmpty(prop_rate))
                    row.AddHorizontal().BeginColor("green").SetCSSTag("hero/prop_value_detail").AddText("  ( " + prop_rate + " )");
            }
        }

        prop.Layout();
    }

    /// <summary>
    /// Growth must be built before properties, because both write into "PropertyLayout" and only
    /// UpdateGrowInfo clears it, so the property rows follow the growth rows.
    /// </summary>
    private void UpdateDetailPanel()
    {
        // 成长值
        UpdateGrowInfo();

        // 武将属性
        UpdatePropertyInfo();
    }

    private void UpdatePositionPanel()
    {
        try
        {
            // 武将定位
            NGUIEx.SetTextKey(xLabel("position_desc"), m_hero.GetString("position_desc"));
            NGUIEx.SetTextKey(xLabel("hero_intro"), m_hero.GetString("desc"));

            // The three bars are given the hero's magical, physical and life talent values as
            // targets; UIHeroIntro fills the same widgets the same way.
            xWidget<XSmoothSlideBar>("Magical").SetTargetValue(m_hero.GetFloat("magical_talent"));
            xWidget<XSmoothSlideBar>("Physical").SetTargetValue(m_hero.GetFloat("physical_talent"));
            xWidget<XSmoothSlideBar>("Life").SetTargetValue(m_hero.GetFloat("life_talent"));
        }
        catch (Exception e)
        {
            GlobalManager.LogException(e);
        }
    }
}
