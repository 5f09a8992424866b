/*
 * Runs the full-screen level selection screen for the blood battle mode. On each show it reads the
 * controllers from the main actor, asks the blood battle controller to set up the current level,
 * and then rebuilds the level list and the top score count. Clicking an open level stores its prop
 * in m_currentLevelProp and refreshes the side panels: boss preview, reward box, info, reset and
 * sweeps. The GoNext handler and the top-score server reply both depend on that stored prop. A
 * battle starts by collecting the team's heroes, passing them through the team adjust UI, and then
 * calling ChallengeBloodBattle.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIBloodBattle : XUI
{
    BloodBattleController m_bloodBattleCtrl;
    HeroController m_heroCtrl;
    ItemController m_itemCtrl;
    MainActorController m_mainActorCtrl;
    /// <summary>
    /// Holds the level prop most recently passed to UpdateContentPanel. GoNext reads its id, and
    /// UpdateTopScoreArea compares late replies against it by reference.
    /// </summary>
    JsonTree m_currentLevelProp;
    /// <summary>
    /// Cached once in OnStart. UpdateContentPanel tints this button on every level selection.
    /// </summary>
    GameObject m_goNextBtn;

    private UIBloodBattle()
    {
        isNeedGoBack = true;
        uiType = UI_TYPE.FULL_SCREEN;
        modal = MODAL_TYPE.MODAL_WITH_BLUR;
    }

    protected override void OnStart()
    {
        base.OnStart();

        m_goNextBtn = gameObject.FindSubObjectRecursive("GoNext");
        m_goNextBtn.GetComponent<UIButton>().SetListener(() =>
        {
            // A level that can't be battled gets an explanation instead of a battle. At
            // maxChallengeLevel the player must reset first; at any other level they must
            // challenge the next level.
            int id = m_currentLevelProp.GetInt("id");
            if (!m_bloodBattleCtrl.IsLevelCanBattle(id))
            {
                if (id == m_bloodBattleCtrl.maxChallengeLevel)
                {
                    UIMgr.instance.ShowMessage("s_reset_blood_battle_first");
                }
                else
                {
                    UIMgr.instance.ShowMessage("s_challenge_next_blood_battle_level");
                }
                return;
            }

            // The team's keys are hero UIDs. A UID the player doesn't own is looked up among the
            // hired friends, and each hero is re-keyed by its own "uid" field.
            JsonTree heroListData = new JsonTree();
            JsonTree team = m_bloodBattleCtrl.team;
            foreach (var pair in team)
            {
                JsonTree hero;
                if (m_heroCtrl.IsOwnHeroByUID(pair.Key))
                {
                    hero = m_heroCtrl.GetHeroByUID(pair.Key);
                }
                else
                {
                    hero = FriendController.GetHiredFriendHero(m_bloodBattleCtrl.hiredFriends, pair.Key);
                }

                heroListData.SetSubJsonTree(hero.GetString("uid"), hero);
            }

            // The adjust team UI gets the hero states, hired friends and hire limit. Its confirm
            // callback sends whatever team UIAdjustTeam holds at that moment to
            // ChallengeBloodBattle.
            UIAdjustTeam.ShowAdjustTeamUIByHeroList(heroListData, m_bloodBattleCtrl.herosState, m_bloodBattleCtrl.hiredFriends, m_bloodBattleCtrl.hireHeroLimit, null, () =>
            {
                m_bloodBattleCtrl.ChallengeBloodBattle(UIAdjustTeam.GetTeam());
            });
        });

        xButton("Shop").SetListener(() =>
        {
            UIShop.ShowShop("blood_battle_shop");
        });

        xButton("Rule").SetListener(() =>
        {
            UIMgr.instance.ShowUI("BloodBattleRuleUI");
        });
    }

    protected override void OnShow(XEvent e)
    {
        GameObject mainActor = GlobalManager.main_actor;
        // Controllers are read again on every show from the current main actor, so the handlers
        // always use the actor that is active now.
        m_bloodBattleCtrl = mainActor.GetBloodBattleController();
        m_heroCtrl = mainActor.GetHeroController();
        m_mainActorCtrl = mainActor.GetMainActorController();
        m_itemCtrl = mainActor.GetItemController();

        base.OnShow(e);

        UIMgr.instance.ShowUI("SystemBar");

        // The callback can arrive after the screen has closed. The IsActive check skips rebuilding
        // a hidden UI.
        m_bloodBattleCtrl.CheckInitCurrentLevel(ps =>
        {
            if (IsActive())
            {
                UpdateUI();
            }
        });
    }

    private void UpdateUI()
    {
        UpdateLevelList();
        UpdateTopScoreCount();
    }

    /// <summary>
    /// Sizes the list to the config count and pairs the i-th config with the i-th slot in
    /// enumeration order. Each level lands in one of three states. A level that isn't activated is
    /// grayed and shows its activate_level. An activated level above currentChallengeLevel is
    /// grayed and asks the player to pass the previous level. Any other level is enabled and opens
    /// its panel when clicked. Example: with currentChallengeLevel 3, levels 1 to 3 are enabled and
    /// level 4 is grayed.
    /// </summary>
    private void UpdateLevelList()
    {
        JsonTree levelConfigs = ConfigManager.GetConfig("blood_battle");
        XList xList = xWidget<XList>("LevelList");
        xList.Resize(levelConfigs.Count);
        int i = 0;
        foreach (KeyValuePair<string, object> pair in levelConfigs)
        {
            JsonTree cfg = pair.Value as JsonTree;
            // The config id is turned into the player's level prop, and every comparison below
            // uses that prop's "id".
            JsonTree prop = m_bloodBattleCtrl.GetBloodBattleLevelProp(cfg.GetString("id"));
            XBloodBattleLevel xLevel = xList[i].GetComponent<XBloodBattleLevel>();
            xLevel.SetLevel(prop);
            int id = prop.GetInt("id");
            if (m_bloodBattleCtrl.IsLevelActivate(prop))
            {
                if (id <= m_bloodBattleCtrl.currentChallengeLevel)
                {
                    xLevel.SetEnable(true);
                    xLevel.SetGray(false);
                    xLevel.SetListener(null, o =>
                    {
                        UpdateContentPanel(xLevel.gameObject, prop);
                    });
                    // During a rebuild only the level equal to currentChallengeLevel is
                    // auto-selected, so each refresh moves the panel back to that level.
                    if (id == m_bloodBattleCtrl.currentChallengeLevel)
                    {
                        UpdateContentPanel(xLevel.gameObject, prop);
                    }
                }
                else
                {
                    xLevel.SetListener(null, o =>
                    {
                        UIMgr.instance.ShowMessage("s_blood_battle_pass_last_level_first");
                    });
                    xLevel.SetGray(true);
                }
            }
            else
            {
                xLevel.SetListener(null, o =>
                {
                    // The lambda captures this iteration's cfg, so each grayed slot reports its
                    // own required activate_level.
                    string text = string.Format(Localization.Get("s_blood_battle_n_level_activate"), cfg.GetInt("activate_level"));
                    UIMgr.instance.ShowMessage(text);
                });
                xLevel.SetGray(true);
            }

            ++i;
        }
    }

    /// <summary>
    /// Stores the chosen level and scrolls its slot into view in LevelListArea. It then refreshes
    /// every panel from that prop.
    /// </summary>
    private void UpdateContentPanel(GameObject xLevel, JsonTree prop)
    {
        m_currentLevelProp = prop;

        NGUIEx.SetGameObjectOnView(gameObject.GetWidget<UIScrollView>("LevelListArea"), xLevel, false);

        UpdatePreViewer(prop);
        UpdateRewardBox(prop);
        UpdateLevelInfo(prop);
        UpdateResetInfo();
        UpdateSweepsInfo(prop);

        // A level that can't be battled tints GoNext gray (133,133,133) but leaves it clickable,
        // so the click handler can still show why.
        Color color = Color.white;
        if (!m_bloodBattleCtrl.IsLevelCanBattle(prop.GetInt("id")))
        {
            color = new Color32(133, 133, 133, 255);
        }
        m_goNextBtn.GetComponent<UIButton>().defaultColor = color;
    }

    private void UpdatePreViewer(JsonTree prop)
    {
        GameObject go = gameObject.FindSubObjectRecursive("BossView");
        // The level's boss_id selects an "object" config, whose res_path and scale drive the 3D
        // preview.
        JsonTree objectCfg = ConfigManager.GetConfig("object", prop.GetString("boss_id"));
        XModelPreviewer previewer = go.GetWidget<XModelPreviewer>("ModelPreviewer");
        previewer.PreviewModel(objectCfg.GetString("res_path"), objectCfg.GetFloat("scale"));
    }

    private void UpdateRewardBox(JsonTree prop)
    {
        GameObject go = gameObject.FindSubObjectRecursive("RewardBox");
        // The box shows its opened sprite once the level is passed. After that, clicking it does
        // nothing.
        if (m_bloodBattleCtrl.IsLevelPass(prop))
        {
            go.GetComponentInChildren<UISprite>().SetSpriteName("box2_opened");
            go.GetComponentInChildren<UIButton>().SetButtonSpriteName("box2_opened");
        }
        else
        {
            go.GetComponentInChildren<UISprite>().SetSpriteName("box2");
            go.GetComponentInChildren<UIButton>().SetButtonSpriteName("box2");
        }
        go.GetComponent<UIButton>().SetListener(() =>
        {
            if (!m_bloodBattleCtrl.IsLevelPass(prop))
            {
                // Before the level is passed, clicking the box previews its reward money in
                // BloodBattleRewardsUI.
                UIMgr.instance.ShowUI("BloodBattleRewardsUI", JsonTree.Create("money", m_bloodBattleCtrl.GetRewardMoney(prop)));
            }
        });
    }

    private void UpdateTopScoreCount()
    {
        gameObject.GetWidget<UILabel>("topScoreCount").text = string.Format(Localization.Get("s_blood_battle_top_score_count"), m_bloodBattleCtrl.topScoreCount, ConfigManager.misc.GetInt("blood_battle_max_top_score_count"));
    }

    private void UpdateLevelInfo(JsonTree prop)
    {
        GameObject infoArea = gameObject.FindSubObjectRecursive("InfoArea");

        int myTopScore = prop.GetInt("battle_score");
        float myMinUseTime = prop.GetFloat("min_use_time");
        // A min_use_time of 0 means no record and shows "s_not_record". Any other value is shown
        // with two decimals, so 12.3456 appears as "12.35".
        if (myMinUseTime == 0)
        {
            infoArea.GetWidget<XTitleLable>("Score").SetText(Localization.Get("s_not_record"));
        }
        else
        {
            infoArea.GetWidget<XTitleLable>("Score").SetText(myMinUseTime.ToString("F2"));
        }

        JsonTree objCfg = ConfigManager.GetConfig("object", prop.GetString("boss_id"));

        infoArea.GetWidget<UILabel>("BossName").text = string.Format(Localization.Get("s_blood_battle_boss_name"), Localization.Get(objCfg.GetString("name")));

        // Only the keys of the boss's "skill" subtree are used. Each key is looked up in the skill
        // config, and general skills are left out of the list.
        JsonTree skills = objCfg.GetSubJsonTree("skill");
        List<JsonTree> skillList = new List<JsonTree>();
        foreach (var pair in skills)
        {
            JsonTree skill = ConfigManager.GetConfig("skill", pair.Key);
            SKILL_TYPE skill_type = skill.GetEnum<SKILL_TYPE>("skill_type");
            if (skill_type != SKILL_TYPE.GENERAL_SKILL)
            {
                skillList.Add(skill);
                continue;
            }
        }
        XList xList = infoArea.GetWidget<XList>("Skills");
        xList.Resize(skillList.Count);
        int i = 0;
        foreach (JsonTree skill in skillList)
        {
            xList[i].GetComponent<XViewBox>().SetSkill(skill);
            ++i;
        }

        UpdateTopScoreArea(prop);
        UpdateArmy(prop);
    }

    private void UpdateTopScoreArea(JsonTree prop)
    {
        string id = prop.GetString("id");
        // The reply comes back asynchronously. It is dropped if the UI has closed, or if the
        // player has since selected another level, which the reference compare against
        // m_currentLevelProp detects.
        GlobalManager.requestMgr.Request("/blood_battle/getTopScoreActorInfo", JsonTree.Create("level_id", id), (url, req, e, data) =>
        {
            if (!IsActive())
            {
                return;
            }
            if (prop == m_currentLevelProp)
            {
                GameObject topScoreActorArea = gameObject.FindSubObjectRecursive("TopScoreActorArea");
                // A missing reply or an empty name hides the area. Otherwise an empty use_time
                // means a score record, shown under the score title. A non-empty use_time is shown
                // as a time, such as "35.2s".
                if (data != null && !string.IsNullOrEmpty(data.GetString("name")))
                {
                    topScoreActorArea.SetActive(true);
                    string score = data.GetString("score");
                    string use_time = data.GetString("use_time");
                    topScoreActorArea.GetWidget<UILabel>("ActorName").text = data.GetString("name") + "(Lv." + data.GetString("level") + ")";
                    if (string.IsNullOrEmpty(use_time))
                    {
                        topScoreActorArea.GetWidget<UILabel>("ScoreTitle").SetTextKey("s_max_blood_battle_score");
                        topScoreActorArea.GetWidget<UILabel>("Score").text = score;
                    }
                    else
                    {
                        topScoreActorArea.GetWidget<UILabel>("ScoreTitle").SetTextKey("s_pass_level_use_time");
                        topScoreActorArea.GetWidget<UILabel>("Score").text = use_time + "s";
                    }
                }
                else
                {
                    topScoreActorArea.SetActive(false);
                }
            }
        }, true, false);
    }

    /// <summary>
    /// Expects match entries keyed army_1 to army_N, where N is match.Count. For example, 3 entries
    /// are read as army_1, army_2 and army_3.
    /// </summary>
    private void UpdateArmy(JsonTree prop)
    {
        JsonTree match = prop.GetSubJsonTree("match");
        XList armyList = xWidget<XList>("ArmyList");
        armyList.Resize(match.Count);
        for (int i = 0; i < match.Count; i++)
        {
            string key = "army_" + (i + 1);
            JsonTree army = match.GetSubJsonTree(key);

            GameObject xArmy = armyList[i].gameObject;

            UISprite nobilitySprite = xArmy.GetWidget<UISprite>("Nobility");
            // The army's arena.nobility value selects a nobility config, whose "icon" names the
            // sprite.
            nobilitySprite.SetSpriteName(ConfigManager.GetConfig("nobility", army.GetString("arena.nobility")).GetString("icon"));

            UILabel actorNameLabel = xArmy.GetWidget<UILabel>("ActorName");
            actorNameLabel.text = army.GetString("name");

            xArmy.GetWidget<UILabel>("Level").text = "Lv." + army.GetString("level");

            JsonTree heros = army.GetSubJsonTree("hero");
            List<JsonTree> heroList = new List<JsonTree>();
            foreach (var pair in heros)
            {
                JsonTree hero = pair.Value as JsonTree;
                JsonTree heroConfig = ConfigManager.GetConfig("object", hero.GetString("id"));
                // Attaching the hero's object config as prototype lets the hero list read its
                // static data.
                hero.prototype = heroConfig;
                heroList.Add(hero);
            }
            xArmy.GetComponent<UIButton>().SetListener(() =>
            {
                UISimpleHeroList.ShowHeroListUI(xArmy.gameObject, heroList, false, true, 0);
            });
        }
    }

    private void UpdateResetInfo()
    {
        GameObject goReset = gameObject.FindSubObjectRecursive("Reset");

        // The button reads "s_buy" only when no reset times remain and buying is allowed. Example:
        // resetTimes 0 with max_buy 2 shows buy, and resetTimes 0 with max_buy 0 shows reset.
        if (m_bloodBattleCtrl.resetTimes < 1 && m_mainActorCtrl.max_buy_reset_blood_battle_times > 0)
        {
            goReset.GetWidget<UILabel>("ResetBtn").SetTextKey("s_buy");
        }
        else
        {
            goReset.GetWidget<UILabel>("ResetBtn").SetTextKey("s_reset");
        }

        // Shows remaining versus maximum resets, such as "1/3".
        goReset.GetWidget<UILabel>("ResetTimes").text = m_bloodBattleCtrl.resetTimes.ToString() + "/" + m_bloodBattleCtrl.maxResetTimes.ToString();
        goReset.GetWidget<UIButton>("ResetBtn").SetListener(() =>
        {
            // Both labels call the same Reset, and its callback rebuilds the whole screen.
            m_bloodBattleCtrl.Reset(() => UpdateUI());
        });
    }

    private void UpdateSweepsInfo(JsonTree prop)
    {
        GameObject goSweeps = gameObject.FindSubObjectRecursive("Sweeps");
        // The controller decides whether sweeping is offered at all. If it isn't, the panel is
        // hidden.
        if (m_bloodBattleCtrl.IsShowSweepsBtn)
        {
            goSweeps.SetActive(true);

            XViewBox viewBox = goSweeps.GetWidget<XViewBox>("vb");
            string itemID = ConfigManager.misc.GetString("sweeps_use_item_id");
            viewBox.SetItem(itemID);
            // Shows how many sweep items the player holds, such as "X5".
            goSweeps.GetWidget<UILabel>("SweepsItemCount").text = "X" + m_itemCtrl.GetItemCount(itemID);

            UIButton btnSweeps = goSweeps.GetWidget<UIButton>("SweepsBtn");
            btnSweeps.SetListener(() =>
            {
                // After a sweep, the screen is rebuilt first and the result popup opens with the
                // returned data.
                m_bloodBattleCtrl.Sweeps(data =>
                {
                    UpdateUI();
                    UIMgr.instance.ShowUI("BloodBattleSweepsUI", data);
                });
            });

            // The sweep button follows the selected level: it is disabled whenever that level
            // can't be battled.
            if (!m_bloodBattleCtrl.IsLevelCanBattle(prop.GetInt("id")))
            {
                btnSweeps.GetComponentInChildren<UIButton>().isEnabled = false;
            }
            else
            {
                btnSweeps.GetComponentInChildren<UIButton>().isEnabled = true;
            }
        }
        else
        {
            goSweeps.SetActive(false);
        }
    }
}
