/*
 * Shows a dark-modal list of the main actor's leagues, one row per entry in the controller's
 * leagues collection. The static Show opens the UI only when that collection has entries, and
 * otherwise shows a message. OnShow then fetches the controller and fills every row. Tapping a row
 * shows a hero list of that league's defense team.
 */
using UnityEngine;

public class UIWmlLeagues : XUI
{
    WmlController m_wmlCtrl;

    UIWmlLeagues()
    {
        this.modal = MODAL_TYPE.MODAL_WITH_DARK;
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);

        var master = GlobalManager.main_actor;
        m_wmlCtrl = master.GetWmlController();

        UpdateUI();
    }

    void UpdateUI()
    {
        UpdateLeagueList();
    }

    void UpdateLeagueList()
    {
        // Rows are filled in the collection's enumeration order. The list is resized first so that
        // index stays within the rows for every entry.
        var leagues = m_wmlCtrl.leagues;
        var xList = this.gameObject.FindSubObjectRecursive("teamList").GetComponent<XList>();
        xList.Resize(leagues.Count);
        int index = 0;
        foreach (var pair in leagues)
        {
            var xTeam = xList[index].gameObject;
            UpdateTargetTeam(xTeam, pair.Value as JsonTree);
            index++;
        }
    }

    void UpdateTargetTeam(GameObject xTeam, JsonTree ps)
    {
       
        // The hero list is built once per row and shared by the tap listener and the combat power
        // label.
        var heros = HeroController.GetTeamHeros(ps, ps.GetSubJsonTree("wml.defense_team"));
        var nobilityConfig = ConfigManager.GetConfig("nobility", ps.GetString("arena.nobility"));
        xTeam.SetListener(()=>
        {
            UISimpleHeroList.ShowHeroListUI(xTeam.gameObject, heros, true, true, 0);
        });

        xTeam.GetWidget<UISprite>("nobility").SetSpriteName(nobilityConfig.GetString("icon"));
        xTeam.GetWidget<UILabel>("name").text = ps.GetString("name");
        xTeam.GetWidget<UILabel>("level").text = ps.GetString("level");
        xTeam.GetWidget<UILabel>("combatPower").text = HeroController.GetTeamCombatPower(heros).ToString();
        xTeam.GetWidget<UILabel>("wmTw").text = LocalizationMgr.FormatNumber(ps.GetInt("wml.wm_tw"));
    }
    public static void Show()
    {
        var master = GlobalManager.main_actor;
        var wmlCtrl = master.GetWmlController();

        if (wmlCtrl.leagues.Count > 0)
            UIMgr.instance.ShowUI("WmlLeaguesUI");
        else
            UIMgr.instance.ShowMessage("s_wml_leagues_empty");
    }
}
