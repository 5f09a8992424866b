/*
 * Dark-modal record view with two tabs: the main actor's battle reports and league requests. The
 * static Show requests the reports from the server and opens the UI with the response, and OnShow
 * takes the reports list from it. UpdateUI picks UpdateReport or UpdateInLeague by the remembered
 * tab name, and each toggles the two panels. Report rows offer revenge and power-taking actions,
 * and league rows offer agree and refuse. Each action calls the controller and redraws when it
 * completes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UIWmlRecord : XUI
{
    GameObject m_master;
    WmlController m_wmlCtrl;
    ExploreController m_exploreCtrl;
    ArenaController m_arenaCtrl;
    PropController m_propCtrl;
    List<JsonTree> m_myReports;
    /// <summary>
    /// Kept across shows and defaults to report on first show. Any other name draws the league tab.
    /// </summary>
    string m_tabName;

    UIWmlRecord ()
    {
        this.isNeedGoBack = false;
        this.modal = MODAL_TYPE.MODAL_WITH_DARK;
    }
    
    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);
        
        m_master = GlobalManager.main_actor;
        m_exploreCtrl = m_master.GetExploreController();
        m_arenaCtrl = m_master.GetArenaController();
        m_propCtrl = m_master.GetPropController();
        m_wmlCtrl = m_master.GetWmlController();
        // The reports list is captured once per show. Redraws after actions reuse it rather than
        // requesting it again.
        m_myReports = e.ps.GetSubJsonTreeList("reports");

        
        var xCategory = this.gameObject.GetWidget<UIToggleEx>("category");
        xCategory.SetListener(()=>{
            
            m_tabName = xCategory.currentTab.name;
            UpdateUI();
        });
        
        if(string.IsNullOrEmpty(m_tabName))
        {
            m_tabName = "report";
        }
        xCategory.SetTab(m_tabName, false);

        UpdateUI();
    }

    void UpdateUI()
    {
        if(m_tabName == "report")
        {
            UpdateReport();
        }
        else
        {
            UpdateInLeague();
        }
    }

    void UpdateReport()
    {
        var xReportPanel = this.gameObject.FindSubObjectRecursive("report_panel");
        var xInLeaguePanel = this.gameObject.FindSubObjectRecursive("in_league_panel");
        
        xReportPanel.SetActive(true);
        xInLeaguePanel.SetActive(false);
        
        string my_uid = m_master.GetPropController().GetString ("uid");
        int revengeFragmentCount = ConfigManager.misc.GetInt("wml_revenge_fragment_count");
        var xReports = xReportPanel.GetComponentInChildren<XList>();
        xReports.Resize(m_myReports.Count);
        int index = 0;
        // Rows are filled in reverse list order: with 3 reports, row 0 shows entry 2 and row 2
        // shows entry 0.
        for(int i = m_myReports.Count - 1; i >= 0; i--)
        {
            var panel = xReports[index];
            index++;
            var rec = m_myReports[i];
            var time = rec.GetTime("time");
            panel.GetWidget<UILabel>("time").text = time.ToShortDateString() + " " + time.ToShortTimeString();

            var wmlPowerBtn = panel.gameObject.FindSubObjectRecursive("wmlPower");
            var revengeBtn = panel.gameObject.FindSubObjectRecursive("revenge");
            // Both action buttons start hidden. Only a successful report whose a_uid differs from
            // the main actor's uid can show them, and each is gated by its own controller check.
            wmlPowerBtn.SetActive(false);
            revengeBtn.SetActive(false);

            JsonTree target = null;
            List<JsonTree> team = null;
            var is_revenge = rec.GetBool("is_revenge");
            // There are four cases: success or not, crossed with whether a_uid equals the main
            // actor's uid. When it does, the opponent shown is b_player with its wml.defense_team;
            // otherwise it is a_player with its wml.team. is_revenge picks the revenge variant of
            // each text key.
            if(rec.GetString("result") == "success")
            {
                // Only successful reports put the fragment count into the description.
                var fragment_count = JsonTree.GetIDCountObjCount(rec.GetSubJsonTree("fragments"));
                

                //showinfo : cash
                if(rec.GetString("a_uid") == my_uid)
                {
                    target = rec.GetSubJsonTree ("b_player");
                    team = HeroController.GetTeamHeros(target, target.GetSubJsonTree("wml.defense_team"));

                    var strKey = "s_wml_report_1_success_desc";
                    if(is_revenge == true)
                        strKey = "s_wml_report_1_revenge_success_desc";
                    // The nation label comes from the controller, which gets both the nation id
                    // and the robot flag.
                    panel.GetWidget<UILabel>("desc").text = string.Format (Localization.Get (strKey), rec.GetString("b_name"), m_wmlCtrl.GetWmNationName(rec.GetString("b_nation_id"), rec.GetBool("b_is_robot")), fragment_count);
                    panel.gameObject.SetListener(()=>
                    {
                            UISimpleHeroList.ShowHeroListUI(panel.gameObject, team);
                    });
                }
                //showinfo ： was hacked
                else
                {
                    target = rec.GetSubJsonTree ("a_player");
                    team = HeroController.GetTeamHeros(target, target.GetSubJsonTree("wml.team"));

                    var strkey = "s_wml_report_2_success_desc";
                    if(is_revenge == true)
                        strkey = "s_wml_report_2_revenge_success_desc";
                    panel.GetWidget<UILabel>("desc").text = string.Format (Localization.Get (strkey), rec.GetString("a_name"), m_wmlCtrl.GetWmNationName(rec.GetString("a_nation_id"), rec.GetBool("a_is_robot")), fragment_count);




                    if(m_wmlCtrl.IsCanRevenge(rec))
                    {
                        revengeBtn.SetActive(true);
                        revengeBtn.SetListener(()=>{
                            m_wmlCtrl.Revenge(rec, ()=>{
                                // After a revenge completes, the main UI gets an UpdateUI event
                                // and this view redraws.
                                UIMgr.instance.OnEvent("WmlMainUI", "UpdateUI", null);
                                UpdateUI();
                            });
                        });
                    }

                    if(m_wmlCtrl.IsCanTakeWmlPower(rec))
                    {
                        wmlPowerBtn.SetActive(true);
                        // The button label shows the power amount from the formula config, e.g. X
                        // 5 when that value is 5.
                        wmlPowerBtn.GetComponentInChildren<UILabel>().text = "X " + ConfigManager.formula.GetString("wml_add_wml_power");
                        wmlPowerBtn.SetListener(()=>{
                            m_wmlCtrl.TakeWmlPower(rec, ()=>{

                                UpdateUI();
                            });
                        });
                    }

                    panel.gameObject.SetListener(()=>
                    {
                        // In this case the hero list is shown with flags false, false and a
                        // hidden-hero count from misc config, defaulting to 2 when the key is
                        // absent.
                        UISimpleHeroList.ShowHeroListUI(panel.gameObject, team, false, false, ConfigManager.misc.GetInt("wml_hidden_hero_count", 2));
                    });
                }
                
            }
            else
            {
                if(rec.GetString("a_uid") == my_uid)
                {
                    target = rec.GetSubJsonTree ("b_player");
                    team = HeroController.GetTeamHeros(target, target.GetSubJsonTree("wml.defense_team"));

                    var strKey = "s_wml_report_1_fail_desc";
                    if(is_revenge == true)
                        strKey = "s_wml_report_1_revenge_fail_desc";
                    panel.GetWidget<UILabel>("desc").text = string.Format (Localization.Get (strKey), rec.GetString("b_name"), m_wmlCtrl.GetWmNationName(rec.GetString("b_nation_id"), rec.GetBool("b_is_robot")));
                }
                else
                {
                    target = rec.GetSubJsonTree ("a_player");
                    team = HeroController.GetTeamHeros(target, target.GetSubJsonTree("wml.team"));

                    var strKey = "s_wml_report_2_fail_desc";
                    if(is_revenge == true)
                        strKey = "s_wml_report_2_revenge_fail_desc";
                    panel.GetWidget<UILabel>("desc").text = string.Format (Localization.Get (strKey), rec.GetString("a_name"), m_wmlCtrl.GetWmNationName(rec.GetString("a_nation_id"), rec.GetBool("a_is_robot")));
                }
                
                // Failed reports in both directions open the plain hero list on tap.
                panel.gameObject.SetListener(()=>
                {
                        UISimpleHeroList.ShowHeroListUI(panel.gameObject, team); 
                });
            }
        }
    }

    void UpdateInLeague()
    {
        var xReportPanel = this.gameObject.FindSubObjectRecursive("report_panel");
        var xInLeaguePanel = this.gameObject.FindSubObjectRecursive("in_league_panel");
        
        xReportPanel.SetActive(false);
        xInLeaguePanel.SetActive(true);

        var xLeagueList = xInLeaguePanel.GetComponentInChildren<XList>();
        // Entries of leaguesRequest fill the first rows and entries of myLeaguesRequest follow,
        // with index continuing from the first loop into the second. For example, 2 and 1 entries
        // give rows 0–1 with buttons and row 2 without.
        xLeagueList.Resize(m_wmlCtrl.leaguesRequest.Count + m_wmlCtrl.myLeaguesRequest.Count);
        int index = 0;
        foreach(var pair in m_wmlCtrl.leaguesRequest)
        {
            var league = pair.Value as JsonTree;
            var panel = xLeagueList[index].gameObject;
            panel.GetWidget<UILabel>("time").text = league.GetTime("time").ToShortDateString();
            panel.GetWidget<UILabel>("desc").text = string.Format(Localization.Get("s_request_in_league_with_you"), league.GetString("name"));
            panel.gameObject.SetListener(()=>{
                // The team is built when the row is tapped, from the request's own
                // wml.defense_team data.
                var team = HeroController.GetTeamHeros(league, league.GetSubJsonTree("wml.defense_team"));
                UISimpleHeroList.ShowHeroListUI(panel, team);
            });
            var xAgree = panel.gameObject.FindSubObjectRecursive("agree");
            var xRefuse = panel.gameObject.FindSubObjectRecursive("refuse");
            xAgree.SetActive(true);
            xRefuse.SetActive(true);
            // Agree and refuse send the entry's uid to the controller and redraw the current tab
            // when the call completes.
            xAgree.SetListener(()=>{m_wmlCtrl.AgreeInLeagueWithTarget(league.GetString("uid"), ()=>{UpdateUI();});});
            xRefuse.SetListener(()=>{m_wmlCtrl.RefuseInLeagueWithTarget(league.GetString("uid"), ()=>{UpdateUI(); });});
            index += 1;
        }
        foreach(var pair in m_wmlCtrl.myLeaguesRequest)
        {
            var league = pair.Value as JsonTree;
            var panel = xLeagueList[index].gameObject;
            panel.GetWidget<UILabel>("time").text = league.GetTime("time").ToShortDateString();
            panel.GetWidget<UILabel>("desc").text = string.Format(Localization.Get("s_request_in_league_with_someone"), league.GetString("name"));
            panel.gameObject.SetListener(()=>{
                var team = HeroController.GetTeamHeros(league, league.GetSubJsonTree("wml.defense_team"));
                UISimpleHeroList.ShowHeroListUI(panel, team);
            });
            var xAgree = panel.gameObject.FindSubObjectRecursive("agree");
            var xRefuse = panel.gameObject.FindSubObjectRecursive("refuse");
            // Rows from myLeaguesRequest hide agree and refuse, so only rows from leaguesRequest
            // can answer a request.
            xAgree.SetActive(false);
            xRefuse.SetActive(false);
            index += 1;
        }
    }
    
    public static void Show()
    {
        try{
            // The UI opens inside the response callback, so it appears only after the reports
            // arrive.
            GlobalManager.requestMgr.Request("/wml/getMyReports",new JsonTree(),
                delegate(string url, JsonTree req, string error, JsonTree ret) {
                    UIMgr.instance.ShowUI("WmlRecordUI", ret);
                });
        }
        catch(Exception e)
        {
            GlobalManager.LogException(e);
        }
    }
}
