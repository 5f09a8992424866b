/*
 * Shows a popup list of heroes, with optional levels, tips and the team's total combat power,
 * placed against a given UI object. Callers either use ShowHeroListUI with a ready list or use
 * QueryAndShowActorTeam to fetch another actor's team first. Both pass their arguments as
 * parameters, which OnShow copies into fields before UpdateUI applies them to the hero view.
 * Clicking the screen closes the popup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class UISimpleHeroList : XUI
{
    List<JsonTree> m_heroList;
    bool m_showCombatPower;
    bool m_showLevel;
    int m_hiddenHeroCount;
    UISimpleHeroList()
    {
    }
    protected override void OnStart()
    {
        base.OnStart();
    }
    protected override void OnShow(XEvent e)
    {
        try
        {
            base.OnShow(e);
            // The as cast yields null if the stored object is not a List<JsonTree>.
            m_heroList = e.ps.GetObject("hero_list") as List<JsonTree>;
            m_showCombatPower = e.ps.GetBool("show_combat_power");
            m_showLevel = e.ps.GetBool("show_level");
            m_hiddenHeroCount = e.ps.GetInt("hidden_count");
            UpdateUI();
            var posObj = e.ps.GetObject("pos_object") as GameObject;
            // Without an anchor object, UpdateUI has already run and the frame keeps its default
            // position.
            if (posObj == null)
                return;
            // set topFrame position
            topFrame.transform.position = posObj.GetComponent<UIWidget>().worldCorners[2];
            UIMgr.EnsureUIInDesktop(topFrame);
        }
        catch (Exception ex)
        {
            GlobalManager.LogException(ex);
        }
    }
    void UpdateUI()
    {
        try
        {
            var heroView = xWidget<XHeroViewList>("hero_list");
            // showTips is driven by the combat-power flag, not by a separate parameter.
            heroView.showTips = m_showCombatPower;
            heroView.showLevel = m_showLevel;
            heroView.hiddenHeroCount = m_hiddenHeroCount;
            heroView.hero_list = m_heroList;
            var cpObj = gameObject.FindSubObjectRecursive("combat_power");
            // The team total comes from HeroController over the same list the view shows.
            if (m_showCombatPower)
            {
                cpObj.SetActive(true);
                xWidget<UILabel>("combat_power").text = HeroController.GetTeamCombatPower(m_heroList).ToString();
            }
            else
            {
                cpObj.SetActive(false);
            }
        }
        catch (Exception ex)
        {
            GlobalManager.LogException(ex);
        }
    }

    public static void ShowHeroListUI(GameObject pos_object, List<JsonTree> heroList, bool showCombatPower = true, bool showLevel = true, int hiddenCount = 0)
    {
        UIMgr.instance.ShowUI("SimpleHeroListUI", JsonTree.Create("pos_object", pos_object, "hero_list", heroList, "show_combat_power", showCombatPower, "show_level", showLevel, "hidden_count", hiddenCount));
    }
    public static void QueryAndShowActorTeam(GameObject pos_object, string actor_uid, string team, bool showCombatPower = true, bool showLevel = true, int hiddenCount = 0)
    {
        // Asks for the actor's name, twm, hero and team fields, then builds the hero list from the
        // response and its subtree under the team key.
        GlobalManager.requestMgr.Request("/modelViewMgr/viewTeam", JsonTree.Create("uid", actor_uid, "fields", JsonTree.Create("name", true, "twm", true, "hero", true, "team", team)), (url, req, error, res) =>
        {
            ShowHeroListUI(pos_object, HeroController.GetTeamHeros(res, res.GetSubJsonTree(team)), showCombatPower, showLevel, hiddenCount);
        }, true, false);
    }
    protected override void OnClickScreen()
    {
        CloseUI();
    }
}
