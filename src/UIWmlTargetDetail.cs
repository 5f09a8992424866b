/*
 * Shows the details of one target, passed as a JsonTree in the show event, together with the
 * leagues listed under it. OnShow gets the controller from the main actor and stores the tree. If
 * the target is in cooldown, the panel closes on the next frame. Otherwise UpdateUI fills in the
 * header, which sums wm_tw and fragments over the target and its leagues, and a team list. Row 0
 * of that list is the target and each later row is one league. The quit and league buttons, and
 * each undefeated row's combat button, read m_target when clicked, so they use whatever the latest
 * OnShow stored.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UIWmlTargetDetail : XUI
{
	private WmlController m_wmlCtrl;
	private PropController m_propCtrl;

	/// <summary>
	/// Replaced on every show. All update methods and button handlers read the target id and data
	/// from this tree.
	/// </summary>
	private JsonTree m_target;

	/// <summary>
	/// Makes the panel a go-back panel with a dark modal shade; the base OnShow reads modal to
	/// build that shade.
	/// </summary>
	private UIWmlTargetDetail()
	{
		isNeedGoBack = true;
		modal = MODAL_TYPE.MODAL_WITH_DARK;
	}
	
	protected override void OnStart ()
	{
		base.OnStart ();

		// Abandons the current target by id; only in the success callback does the panel close and
		// ask WmlMainUI to sync its data.
		NGUIEx.SetListener(xButton("quit"), () => {
            m_wmlCtrl.AbandonTarget(m_target.GetString("target_id"), () => {
                CloseUI();
                UIMgr.instance.OnEvent("WmlMainUI", "SyncData", null);
            });
        });

        NGUIEx.SetListener(xButton("league"), () => {
            // Same flow as quit, but joins a league with the target before closing and syncing the
            // main UI.
            m_wmlCtrl.InLeagueWithTarget(m_target.GetString("target_id"), () => {
                CloseUI();
                UIMgr.instance.OnEvent("WmlMainUI", "SyncData", null);
            });
        });
	}

	protected override void OnShow (XEvent e)
	{
		base.OnShow(e);

	    var handle = GlobalManager.main_actor;
        m_wmlCtrl = handle.GetWmlController();

        // The event payload becomes the target for everything below, dropping the tree from any
        // earlier show.
        m_target = e.ps;
        var targetID = m_target.GetString("target_id");
        // A target in cooldown is not displayed; the close is deferred with NextFrame instead of
        // happening inside OnShow.
        if (m_wmlCtrl.IsTargetInCD(targetID)) {
            NextFrame(xe => {
                CloseUI();
                // The trace tip is skipped when the target id is the literal "revenge_id".
                if (targetID != "revenge_id") {
                    UIMgr.instance.ShowMessage("s_wml_trace_tip");
                }
            });
        }
        else
        {
            UpdateUI();
        }  
	}

    /// <summary>
    /// Header and team rows are rebuilt first. The lower fragments button appears only when the
    /// target has at least one league, and its listener is set again on each update.
    /// </summary>
    private void UpdateUI() {
        UpdateHeader();
        UpdateTeamList();
        var leagues = m_target.GetSubJsonTree("wml.leagues");
        var xFragments = GameObjectEx.FindSubObjectRecursive(this.gameObject, "fragments");
        if (leagues.Count > 0) {
            xFragments.SetActive(true);
            NGUIEx.SetListener(xFragments, () => {
                // At click time, every tree in the controller's tempFragments is flattened into
                // one tree by key, and that tree is shown.
                JsonTree newFragments = new JsonTree();
                foreach (var kvp in m_wmlCtrl.tempFragments) {
                    var fragments = kvp.Value as JsonTree;
                    foreach (var f in fragments) {
                        newFragments.SetObject(f.Key, f.Value);
                    }
                }
                UIWmlFragments.Show(newFragments);
            });
        }
        else {
            xFragments.SetActive(false);
        }
    }

    /// <summary>
    /// Sums the target's own wml.wm_tw with each league's value, e.g. target 100 plus leagues 50
    /// and 30 gives 180.
    /// </summary>
    private int GetTotalWmTw() {
        int tw = 0;
        tw += m_target.GetInt("wml.wm_tw");
        var leagues = m_target.GetSubJsonTree("wml.leagues");
        foreach (var kvp in leagues) {
            var league = kvp.Value as JsonTree;
            tw += league.GetInt("wml.wm_tw");
        }
        return tw;
    }

    /// <summary>
    /// Starts from a clone of the target's fragments, then applies each league's fragment counts by
    /// key through AddInt.
    /// </summary>
    private JsonTree GetTotalFragments() {
        JsonTree fragments = m_target.GetSubJsonTree("wml.fragments").Clone();
        var leagues = m_target.GetSubJsonTree("wml.leagues");
        foreach (var kvp in leagues) {
            var league = kvp.Value as JsonTree;
            var leagueFragments = league.GetSubJsonTree("wml.fragments");
            foreach (var frag in leagueFragments) {
                fragments.AddInt(frag.Key, Convert.ToInt32(frag.Value));
            }
        }
        return fragments;
    }

	void UpdateHeader()
	{
        var xHeader = GameObjectEx.FindSubObjectRecursive(this.gameObject, "Header");
        var wmTw = GetTotalWmTw();
        var fragments = GetTotalFragments();
        // The header shows totals across the target and all leagues, not just the target's own
        // numbers.
        xHeader.GetWidget<UILabel>("wmTw").text = LocalizationMgr.FormatNumber(wmTw);
        xHeader.GetWidget<UILabel>("nation").text = m_wmlCtrl.GetWmNationName(m_target);
        var xFragments = GameObjectEx.FindSubObjectRecursive(xHeader, "fragments");
        // The label shows GetFragmentCount of the combined tree, and clicking opens that same
        // combined tree.
        xFragments.GetComponentInChildren<UILabel>().text = m_wmlCtrl.GetFragmentCount(fragments).ToString();
        NGUIEx.SetListener(xFragments, () => {
            UIWmlFragments.Show(fragments);
        });
        var xBuf = GameObjectEx.FindSubObjectRecursive(xHeader, "weakNationBuf");
        // The weak-nation marker appears only for a positive value. "p0" prints it as a whole
        // percent, so 0.15 becomes "15%".
        var weakQuota = m_target.GetFloat("wml.weak_nation_buf");
        if (weakQuota > 0) {
            xBuf.SetActive(true);
            var cs = String.Format(Localization.Get("s_weak_nation_buf"), weakQuota.ToString("p0"));
            // The tip stays up while the marker is pressed and closes on release.
            NGUIEx.SetPressListener(xBuf, (go, pressed) => {
                if (pressed) {
                    UITip.ShowTextTip(cs);
                }
                else {
                    UITip.Close();
                }
            });
        }
        else {
            xBuf.SetActive(false);
        }

	}

    /// <summary>
    /// Resizes the list to one row more than the league count: with 2 leagues there are 3 rows, row
    /// 0 for the target and rows 1 and 2 for the leagues in enumeration order.
    /// </summary>
    void UpdateTeamList() {
        var leagues = m_target.GetSubJsonTree("wml.leagues");
        var xTeamList = GameObjectEx.FindSubObjectRecursive(this.gameObject, "teamList");
        var list = xTeamList.GetComponent<XList>();
        list.Resize(leagues.Count + 1);
        
        var xTarget = list[0];
        UpdateTargetTeam(xTarget.gameObject, m_target);

        int index = 1;
        foreach (var kvp in leagues) {
            var xTeam = list[index].gameObject;
            UpdateTargetTeam(xTeam, kvp.Value as JsonTree);
            ++index;
        }
    }

    /// <summary>
    /// Fills one row from ps, which is either the target or a league. Attack mode is always decided
    /// by the target id, never by the row.
    /// </summary>
    void UpdateTargetTeam(GameObject xTeam, JsonTree ps) {
        var nobilityData = ConfigManager.GetConfig("nobility", ps.GetString("arena.nobility"));
        NGUIEx.SetListener(xTeam, () => {
            if (m_wmlCtrl.IsTargetInAttack(m_target.GetString("target_id"))) {
                UISimpleHeroList.ShowHeroListUI(xTeam.gameObject, GetTeamHeros(ps), true, true, 0);
            }
            else {
                // Outside attack mode the hero list is shown with a number of heroes hidden, read
                // from misc config with a default of 2.
                UISimpleHeroList.ShowHeroListUI(xTeam.gameObject, GetTeamHeros(ps), false, false, ConfigManager.misc.GetInt("wml_hidden_hero_count", 2));
            }
        });

        xTeam.GetWidget<UISprite>("nobility").SetSpriteName(nobilityData.GetString("icon"));
        xTeam.GetWidget<UILabel>("name").text = ps.GetString("name");
        if (m_wmlCtrl.IsTargetInAttack(m_target.GetString("target_id"))) {
            xTeam.GetWidget<UILabel>("level").text = ps.GetString("level");
            xTeam.GetWidget<UILabel>("combatPower").text = HeroController.GetTeamCombatPower(GetTeamHeros(ps)).ToString();
        }
        else {
            // Outside attack mode the row shows ranges. With minCp 1000, cp_l 0.5 and cp_r 1.5,
            // the combat power reads "500~1500".
            xTeam.GetWidget<UILabel>("level").text = ps.GetString("level_l") + "~" + ps.GetString("level_r");
            int minCp = HeroController.GetTeamCombatPower(GetTeamHeros(ps));
            xTeam.GetWidget<UILabel>("combatPower").text = Convert.ToInt32(ps.GetFloat("wml.defense_team_cp_l") * minCp).ToString()
                + "~" + Convert.ToInt32(ps.GetFloat("wml.defense_team_cp_r") * minCp).ToString();
        }
        xTeam.GetWidget<UILabel>("wmTw").text = LocalizationMgr.FormatNumber(ps.GetInt("wml.wm_tw"));
        var xCombat = GameObjectEx.FindSubObjectRecursive(xTeam, "combat");
        // A defeated row gets a disabled combat button and a visible defeat marker, and no combat
        // listener is set on it.
        var xDefeat = ps.GetBool("defeat");
        xCombat.GetComponent<UIButton>().enabled = !xDefeat;
        GameObjectEx.FindSubObjectRecursive(xTeam, "defeat").SetActive(xDefeat);
        if (!xDefeat) {
            NGUIEx.SetListener(xCombat.GetComponent<UIButton>(), () => {
                // Opens team adjustment with the controller's team and hero state. On confirm it
                // closes AdjustTeamUI and starts combat with the adjusted team, the target id and
                // this row's uid.
                UIAdjustTeam.ShowAdjustTeamUI(m_wmlCtrl.team, m_wmlCtrl.heroState, () => {
                    UIMgr.instance.CloseUI("AdjustTeamUI");
                    m_wmlCtrl.StartCombat(UIAdjustTeam.GetTeam(), m_target.GetString("target_id"), ps.GetString("uid"));
                }, null);
            });
        }
    }

    /// <summary>
    /// Returns an empty list when wml.defense_team is missing. Otherwise each key of the defense
    /// team selects "hero.&lt;key&gt;" from the same tree.
    /// </summary>
    public static List<JsonTree> GetTeamHeros(JsonTree ps) {
        List<JsonTree> heros = new List<JsonTree>();
        var team = ps.GetSubJsonTree("wml.defense_team");
        if (team == null) {
            return heros;
        }
        foreach (var kvp in team) {
            var hero = ps.GetSubJsonTree("hero." + kvp.Key);
            if (hero.prototype == null) {
	            // A missing prototype is looked up in the object config by the hero's id and
	            // stored on the hero tree, so later calls find it already set.
	            hero.prototype = ConfigManager.GetConfig("object", hero.GetString("id"));
            }
            heros.Add(hero);
        }
        return heros;
    }

	/// <summary>
	/// Opens the panel by name; ps arrives in OnShow as e.ps.
	/// </summary>
	public static void Show(JsonTree ps)
	{
		UIMgr.instance.ShowUI("WmlTargetDetailUI", ps);
	}
}
