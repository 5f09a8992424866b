/*
 * Shows one arena opponent held as a JsonTree: name, team combat power, tw, rank and nobility
 * icon. It has a challenge button, and a tap on the panel lists the opponent's heroes. Assigning
 * opponent re-renders the panel, while assigning null leaves the previous contents in place. A
 * challenge buys attempts when none remain and refuses while the cooldown runs. Otherwise it opens
 * team adjustment and, once a non-empty team is saved, starts combat against the opponent current
 * at that moment.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class XTwmOpponentPanel : XUIBehaviour
{
    protected override void OnStart()
    {
        try
        {
        }
        catch (Exception ex)
        {
            GlobalManager.LogException(ex);
        }
    }
    
    /// <summary>
    /// Each key under twm.defense_team names an entry hero.&lt;key&gt; in the same tree. Heroes
    /// without a prototype get one from the "object" config by their id, which changes the passed
    /// tree. A missing team yields an empty list.
    /// </summary>
    public static List<JsonTree> GetTeamHeros(JsonTree ps)
    {
        List<JsonTree> leaves = new List<JsonTree>();
        
        var team = ps.GetSubJsonTree("twm.defense_team");
        if (team == null) return leaves;
        foreach (var kv in team)
        {
            var hero = ps.GetSubJsonTree("hero." + kv.Key);
            if (hero.prototype == null)
            {
                hero.prototype = ConfigManager.GetConfig("object", hero.GetString("id"));
            }
            leaves.Add(hero);
        }
        return leaves;
    }
    
    private JsonTree m_opponent;
    public JsonTree opponent
    {
        set
        {
            m_opponent = value;
            UpdateUI();
        }
        get
        {
            return m_opponent;
        }
    }
    
    public JsonTree nobility
    {
        get
        {
            // Throws when no opponent is set; UpdateUI reads it only after its own null check.
            return ConfigManager.GetConfig("nobility", m_opponent.GetString("arena.nobility"));
        }
    }
    
    private void UpdateUI()
    {
        try
        {
            if (m_opponent != null)
            {
                xLabel("name").text = m_opponent.GetString("name");
                xLabel("combat_power").text = HeroController.GetTeamCombatPower(GetTeamHeros(m_opponent)).ToString();
                xLabel("tw").text = LocalizationMgr.FormatNumber(m_opponent.GetInt("twm.tw"));
                // The stored rank is zero-based, so 0 displays as 1.
                xLabel("rank").text = (m_opponent.GetInt("twm.rank") + 1).ToString();
                
                xButton("challenge").isEnabled = true;
                // Listeners are replaced on each render and re-check m_opponent, because they run
                // later, when it may have been cleared.
                NGUIEx.SetListener(xButton("challenge"), delegate()
                {
                    if (m_opponent == null)
                        return;
                    var twm = GlobalManager.main_actor.GetTwmController();
                    if (twm.challenge_times <= 0)
                    {
                        twm.BuyChallengeTimes();
                        return;
                    }
                    
                    if (twm.GetRemainingCD() > 0)
                    {
                        UIMgr.instance.ShowMessage("s_in_cd");
                        return;
                    }
                    
                    UIAdjustTeam.ShowAdjustTeamUI(GlobalManager.main_actor.GetPropController().GetSubJsonTree("twm.team"), null,	
                         delegate() {
                             var team = UIAdjustTeam.GetTeam();
                             // An empty chosen team ends the flow without saving or fighting.
                             if (team.Count == 0)
                                 return;
                             // Combat starts only in the callback that runs after the team config
                             // has been updated.
                             twm.UpdateTeamConfig(true, team.GetKeys() , delegate() {
                                 twm.StartCombat(m_opponent);
                             });
                         });
                });
                
                this.xWidget<UISprite>("icon_nobility").SetSpriteName(nobility.GetString("icon"));
                
                this.GetComponent<UIButton>().isEnabled = true;
                NGUIEx.SetListener(this.GetComponent<UIButton>(), delegate()
                {
                    if (m_opponent == null)
                        return;
                    
                    UISimpleHeroList.ShowHeroListUI(gameObject, GetTeamHeros(m_opponent), true, true, 0);
                });
            }
        }
        catch (Exception ex)
        {
            GlobalManager.LogException(ex);
        }
    }
}
