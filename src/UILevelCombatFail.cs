/*
 * Shows a combat-failure screen for a battle type string passed as "type" ("mainline", "cave",
 * "blood_battle", "twm" or "wml"). OnShow hides the result and sets Retry visibility, then
 * StartAnimation scales the result in at once and calls UpdateUI after 0.5 seconds. UpdateUI shows
 * the team combat power for some types and adjusts Retry again. Back returns to the previous UI,
 * and Retry re-enters the stored mainline or cave level. The four Go-To buttons run coroutines
 * that first enter the city and then open the target UI.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UILevelCombatFail : XUI
{
    PropController m_psCtrl;
    HeroController m_heroCtrl;
    GameObject m_result;
    GameObject m_content;
    string m_type;

    private UILevelCombatFail()
    {
        modal = XUI.MODAL_TYPE.MODAL;
    }

    protected override void OnStart()
    {
        base.OnStart();

        // Listeners are registered once in OnStart, while Retry visibility is decided per show.
        NGUIEx.SetListener(xButton("Back"), ReturnCity);
        NGUIEx.SetListener(xButton("Retry"), OnRetry);

        NGUIEx.SetListener(xButton("GoToLottery"), () =>
        {
            // The coroutine is started on the GlobalManager instance, so it does not depend on
            // this screen's GameObject staying active while the city loads.
            GlobalManager.instance.StartCoroutine(GoToLottery());
        });

        NGUIEx.SetListener(xButton("GoToHeroList"), () =>
        {
            GlobalManager.instance.StartCoroutine(GoToHeroList());
        });

        NGUIEx.SetListener(xButton("GoToMemory"), () =>
        {
            GlobalManager.instance.StartCoroutine(GoToMemory());
        });

        NGUIEx.SetListener(xButton("GoToSkill"), () =>
        {
            GlobalManager.instance.StartCoroutine(GoToSkill());
        });
    }

    IEnumerator GoToLottery()
    {
        // Each coroutine waits for the city to be entered before opening the target UI.
        yield return GlobalManager.instance.StartCoroutine(CityMgr.instance.EnterCityAsync(new JsonTree()));
        yield return GlobalManager.instance.StartCoroutine(UIMgr.instance.ShowUIAsync("LotteryUI", JsonTree.Empty,false));
    }

    IEnumerator GoToHeroList()
    {
        yield return GlobalManager.instance.StartCoroutine(CityMgr.instance.EnterCityAsync(new JsonTree()));
        yield return GlobalManager.instance.StartCoroutine(UIMgr.instance.ShowUIAsync("HeroListUI", JsonTree.Empty,false));
    }

    IEnumerator GoToMemory()
    {
        yield return GlobalManager.instance.StartCoroutine(CityMgr.instance.EnterCityAsync(new JsonTree()));
        // The Memory and Skill routes open the same HeroListUI and differ only in param_1.
        yield return GlobalManager.instance.StartCoroutine(UIMgr.instance.ShowUIAsync("HeroListUI", JsonTree.Create("param_1","Memory"),false));
    }

    IEnumerator GoToSkill()
    {
        yield return GlobalManager.instance.StartCoroutine(CityMgr.instance.EnterCityAsync(new JsonTree()));
        yield return GlobalManager.instance.StartCoroutine(UIMgr.instance.ShowUIAsync("HeroListUI", JsonTree.Create("param_1", "Skill"),false));
    }


    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);

        m_result = GameObjectEx.FindSubObjectRecursive(gameObject, "Result");
        m_content = GameObjectEx.FindSubObjectRecursive(gameObject, "Content");
        m_psCtrl = GlobalManager.main_actor.GetPropController();
        m_heroCtrl = GlobalManager.main_actor.GetHeroController();

        // Kept hidden until ShowResult activates it and scales it in.
        m_result.SetActive(false);

        m_type = e.ps.GetString("type");

        // For twm, Retry is hidden here and UpdateUI never touches it. Mainline, cave,
        // blood_battle and wml are set again when UpdateUI runs. Any other type keeps Retry
        // visible.
        if (m_type == "twm")
        {
            xSubObject("Retry").SetActive(false);
        }
        else
        {
            xSubObject("Retry").SetActive(true);
        }

        StartAnimation();
    }

    /// <summary>
    /// Runs 0.5 seconds after show through the TimeSequence delay. Exceptions are logged and
    /// swallowed, so a failing controller does not stop the screen.
    /// </summary>
    void UpdateUI()
    {
        try
        {
            GameObject combat = GameObjectEx.FindSubObjectRecursive(gameObject, "CombatPower");

            if (m_type == "mainline")
            {
                combat.SetActive(true);
                int combatPower = GlobalManager.main_actor.GetMainlineController().GetTeamCombatPower();
                combat.GetWidget<UILabel>("Value").text = combatPower.ToString();
                GameObjectEx.FindSubObjectRecursive(gameObject, "Retry").SetActive(true);
            }
            else if (m_type == "cave")
            {
                combat.SetActive(true);
                int combatPower = GlobalManager.main_actor.GetCaveController().GetTeamCombatPower();
                combat.GetWidget<UILabel>("Value").text = combatPower.ToString();
                GameObjectEx.FindSubObjectRecursive(gameObject, "Retry").SetActive(false);
                
            }
            else if (m_type == "blood_battle")
            {
                combat.SetActive(false);
                GameObjectEx.FindSubObjectRecursive(gameObject, "Retry").SetActive(false);
            }
            else if (m_type == "twm")
            {
                combat.SetActive(true);
                // For twm, the combat power is computed from the attack team's heroes using the
                // static HeroController helper.
                List<JsonTree> myTeam = GlobalManager.main_actor.GetTwmController().GetAttackTeamHeros();
                int combatPower = HeroController.GetTeamCombatPower(myTeam);
                combat.GetWidget<UILabel>("Value").text = combatPower.ToString();
            }
            else if (m_type == "wml")
            {
                combat.SetActive(false);
                GameObjectEx.FindSubObjectRecursive(gameObject, "Retry").SetActive(false);
            }
        }
        catch (Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    void ReturnCity()
    {
        GlobalManager.instance.currentState.ReturnToLastUI();
    }

    void StartAnimation()
    {
        // The TimeSequence is reused through CheckAddComponent. ShowResult runs immediately, and
        // ShowContent is queued after a 0.5 second delay.
        TimeSequence ts = gameObject.CheckAddComponent<TimeSequence>();

        ShowResult();

        ts.AddDelayedAction(0.5f, null, (object userdata,int __no) =>
        {
            ShowContent();
        });

        ts.Begin();
    }

    void ShowResult()
    {
        m_result.SetActive(true); 
        var ts = m_result.CheckAddComponent<UITweenSequence>();
        ts.Clear();
        // The scale is set to 5 before tweening, so the result shrinks to normal size over 0.3
        // seconds.
        m_result.transform.localScale = Vector3.one * 5;
        ts.AddTweener(JsonTree.Create("type", "scale", "duration", 0.3f, "scale", Vector3.one));
        ts.Begin();
    }

    void ShowContent()
    {
        UpdateUI();
    }

    void OnRetry()
    {
        // Mainline and cave re-enter the level info stored on their controllers. For twm and any
        // other type, Retry does nothing.
        if (m_type == "mainline")
        {
            MainlineController mainlineCtrl = GlobalManager.main_actor.GetMainlineController();
            mainlineCtrl.EnterMainlineLevel(mainlineCtrl.levelInfo, null);
            
        }
        else if (m_type == "cave")
        {
            CaveController caveCtrl = GlobalManager.main_actor.GetCaveController();
            caveCtrl.EnterCaveLevel(caveCtrl.curlevelInfo, null);
        }
        else if (m_type == "twm")
        {
        }
    }

    /// <summary>
    /// Opens the failure screen; the type string chosen here drives both the Retry and combat-power
    /// branches.
    /// </summary>
    public static void ShowCombatLevelFail(string type)
    {
        UIMgr.instance.ShowUI("LevelCombatFailUI", JsonTree.Create("type", type));
    }
}
