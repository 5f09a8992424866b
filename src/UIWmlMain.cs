/*
 * Full-screen panel showing the lottery, player info, trace targets and defense team. OnStart
 * binds the rule, rank and report buttons once. OnShow fetches the main actor's controllers and
 * calls UpdateUI, which redraws all four sections. When a target countdown ends it calls SyncData,
 * and the lottery, cooldown reset and team change actions redraw in their callbacks. The lottery
 * callbacks return early once the UI is no longer active.
 */
using UnityEngine;

public class UIWmlMain : XUI
{
    WmlController m_wmlCtrl;
    PropController m_propCtrl;

    UIWmlMain ()
    {
        this.isNeedGoBack = true;
        this.uiType = UI_TYPE.FULL_SCREEN;
        this.modal = MODAL_TYPE.MODAL_WITH_BLUR;
    }
    protected override void OnStart()
    {
        base.OnStart();
       
        xButton("ruleBtn").SetListener(()=>
        {
            UIMgr.instance.ShowUI("WmlRuleUI");
        });
        xButton("rankBtn").SetListener(()=>
        {
            UIMgr.instance.ShowUI("WmlRankUI");
        });
        xButton("reportBtn").SetListener(()=>
        {
            UIWmlRecord.Show();
        });
    }

    protected override void OnShow (XEvent e)
    {
        base.OnShow (e);

        var master = GlobalManager.main_actor;
        m_wmlCtrl = master.GetWmlController();
        m_propCtrl = master.GetPropController();

        UpdateUI();
    }

    /// <summary>
    /// Used as the countdown completion handler. The redraw runs only inside the controller's sync
    /// callback, after that check completes.
    /// </summary>
    void SyncData()
    {
        m_wmlCtrl.CheckSyncData(()=>{
            UpdateUI();
        });
    }

    void UpdateUI()
    {
        UpdateLottery();
        UpdateInfo();
        UpdateTraceTargets();
        UpdateDefenseTeam();
    }

    void UpdateInfo()
    {
        var xInfoPanel = this.gameObject.FindSubObjectRecursive("info");
        // Shows current power over the configured maximum, e.g. 3/10. The listener writes the same
        // text whenever the wml_power property changes, so the label follows the value without a
        // full redraw.
        xInfoPanel.GetWidget<UILabel>("wml_power").text = m_propCtrl.GetInt("wml_power").ToString() + "/" +ConfigManager.misc.GetString("max_wml_power");
        m_propCtrl.SetPropertyChangeEventListener("wml_power", this, (e)=>{
            xInfoPanel.GetWidget<UILabel>("wml_power").text = m_propCtrl.GetInt("wml_power").ToString() + "/" +ConfigManager.misc.GetString("max_wml_power");
        });
        xInfoPanel.GetWidget<UILabel>("wm_tw").text = LocalizationMgr.FormatNumber(m_wmlCtrl.wmTw);
        // The label shows the count the controller computes from its fragments data, and the
        // button opens the fragments view on that same data.
        xInfoPanel.GetWidget<UILabel>("fragments").text = m_wmlCtrl.GetFragmentCount(m_wmlCtrl.fragments).ToString();
        xInfoPanel.GetWidget<UIButton>("fragments").SetListener(()=>{
            UIWmlFragments.Show(m_wmlCtrl.fragments);
        });
    }

    void UpdateLottery()
    {
        xLabel("doLottery").text = string.Format(Localization.Get("s_btn_wml_lottery"), m_wmlCtrl.lotteryTimes);
        // After a draw the result UI opens with the reward, and only the lottery section is
        // redrawn. That redraw rebinds this listener and requests the box totals again.
        xButton("doLottery").SetListener(()=>{
            m_wmlCtrl.DoLottery((reward)=>{
                if(IsActive() == false)
                    return;
                
                UIMgr.instance.ShowUI("WmlLotteryResultUI",reward);
                
                UpdateLottery();
                
            });
        });
    
        // Box totals arrive asynchronously. Each box id maps to a label named num_<id>_money
        // showing the formatted money with the count in parentheses, e.g. money 1500 and count 3
        // give the formatted 1500 followed by (3).
        m_wmlCtrl.GetLotteryBoxs((lotteryBoxs)=>{
            if(IsActive() == false)
                return;

            var xLotteryInfo = gameObject.FindSubObjectRecursive("lottery");
            foreach(var pair in lotteryBoxs)
            {
                var boxID = pair.Key;
                var box = pair.Value as JsonTree;

                xLotteryInfo.GetWidget<UILabel>("num_" + boxID + "_money").text = string.Format("{0}({1})",
                    LocalizationMgr.FormatNumber(box.GetInt("money")), 
                    box.GetInt("count"));
            }
        });
    }

    void UpdateTraceTargets()
    {
        var xTargetsInfo = this.gameObject.FindSubObjectRecursive("traceTargets");
        var targets = m_wmlCtrl.targets;
        
        // A target is shown only when a target_<id> panel exists for its id; other ids are
        // skipped.
        foreach(var pair in targets)
        {
            var id = pair.Key;
            var target = pair.Value as JsonTree;
            var xTargetPanel = xTargetsInfo.FindSubObject("target_" + id);
            if(xTargetPanel == null)
                continue;
            
            xTargetPanel.SetActive(true);
            UpdateTarget(id, target, xTargetPanel);
        }

        //no revenge_id, need hidden the target panel
        if(targets.GetSubJsonTree("revenge_id") == null)
        {
            // When revenge_id is present, its panel is activated by the loop above like any other
            // target.
            var xTarget = xTargetsInfo.FindSubObject("target_revenge_id");
            xTarget.SetActive(false);
        }
    }

    void UpdateTarget(string targetID, JsonTree targetProp, GameObject xTargetPanel)
    {
        var xInfoPanel = xTargetPanel.FindSubObject("info");
        var xCDPanel = xTargetPanel.FindSubObject("cd");
        var xInAttackPanel = xTargetPanel.FindSubObject("in_attack");

        xInAttackPanel.SetActive(m_wmlCtrl.IsTargetInAttack(targetID));

        var in_cd = m_wmlCtrl.IsTargetInCD(targetID);
        // During cooldown the info panel is hidden, the UIButton component is disabled and a
        // countdown of the controller's CD time runs. When the countdown ends, SyncData refreshes
        // the panels.
        if(in_cd == true)
        {
            xCDPanel.SetActive(true);
            xInfoPanel.SetActive(false);
            xTargetPanel.GetComponent<UIButton>().enabled = false;
            xCDPanel.GetComponent<XCountdown>().StartCountdown(m_wmlCtrl.GetTargetCD(targetID), XCountdown.MODE.H_M_S, ()=>{
                SyncData();
            });
        }
        else
        {
            xCDPanel.SetActive(false);
            xInfoPanel.SetActive(true);
            var nationName = Localization.Get(NationMgr.instance.GetNationName(targetProp.GetString("nation_id")));
            if(targetProp.GetBool("is_robot"))
            {
                nationName = Localization.Get("s_nation_yijie");
            }
            // The countdown text reads name(nation)(remaining time). For robots the robot nation
            // label replaces the real nation.
            var pre_name = targetProp.GetString("name") +"("+ nationName + ")(";
            var xCountdown = xInfoPanel.GetComponentInChildren<XCountdown>();
            xCountdown.before_string = pre_name;
            xCountdown.after_string = ")";
            
            xCountdown.StartCountdown(m_wmlCtrl.GetTargetRemainTime(targetID), XCountdown.MODE.H_M_S, ()=>{
                SyncData();
            });

            var xButton = xTargetPanel.GetComponent<UIButton>();
            xButton.enabled = true;
        }

        // in_cd is captured when the panel is drawn. If it was set, a tap resets the cooldown and
        // then redraws everything; otherwise the tap opens the target detail UI with this target's
        // data.
        xTargetPanel.SetListener(()=>{

            if(in_cd == true)
            {
                m_wmlCtrl.ResetCD(targetID, ()=>{
                    UpdateUI();
                });
            }
            else
            {
                UIMgr.instance.ShowUI("WmlTargetDetailUI", targetProp);
            }
        });
    }

    void UpdateDefenseTeam()
    {
        var xDefenseTeamInfo = this.gameObject.FindSubObjectRecursive("defense_team");

        //combatPower
        xDefenseTeamInfo.GetWidget<UILabel>("combatPower").text = m_wmlCtrl.defenseTeamCombatPower.ToString();


        //heros list
        var xHeros = xDefenseTeamInfo.GetWidget<XHeroViewList>("heros");
        xHeros.reverseShow = true;
        xHeros.hero_list = m_wmlCtrl.GetDefenseTeamHeros();



        //change team
        var xChangeTeam = xDefenseTeamInfo.GetWidget<UIButton>("changeTeam");
        xChangeTeam.SetListener(()=>{
            // Opens the team adjuster with the current defense team. On confirm, the team read
            // back from the adjuster is sent to the controller; once saved, the adjuster closes
            // and this section redraws.
            UIAdjustTeam.ShowAdjustTeamUI(m_wmlCtrl.defenseTeam, 
                ()=>{                    

                    m_wmlCtrl.UpdateDefenceTeam(UIAdjustTeam.GetTeam(), ()=>{
                        UIMgr.instance.CloseUI("AdjustTeamUI");
                        UpdateDefenseTeam();
                    });
                }, null);
        });

        //change league
        var xLeague = xDefenseTeamInfo.FindSubObjectRecursive("league");
        xLeague.SetListener(()=>{
            UIWmlLeagues.Show();
        });
    }
}
