/*
 * Drives the full-screen battle HUD. OnStart registers the long-lived listeners (screen dimming,
 * reward refresh, boss HP) and starts the periodic SmartUpdate. OnShow re-reads the main combat
 * actor's controllers, hero list and battle parameters. It resets the reward totals, then builds
 * the panels, skill buttons, layout, timer and monster count in that order. Each skill button is
 * bound to one hero, and per-hero events keep its HP and rage bars current. Drop events spawn
 * money and chest objects whose loot callbacks add to m_rewardMoney and m_rewardItems, but only
 * while this UI is still active.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UICombatMain : XUI
{
    /// <summary>
    /// Refilled by UpdateSkillBtn with every button in SkillBtnList, including those left hidden.
    /// SmartUpdate and OnDie walk this list.
    /// </summary>
    private List<XActiveSkillButton> m_skillBtnList = new List<XActiveSkillButton>();
    /// <summary>
    /// Taken from the main combat actor's FormationController in OnShow. UpdateSkillBtn reads it
    /// from the last hero backwards.
    /// </summary>
    private List<GameObject> m_heros;
    /// <summary>
    /// Filled lazily by the boss_blood_bar property.
    /// </summary>
    private XMultiSmoothSlideBar m_bossBloodBar;
    /// <summary>
    /// Name of a child object that holds one position marker per skill button. SwitchLayout moves
    /// button i to that object's child i.
    /// </summary>
    private string m_curLayout;
    /// <summary>
    /// Money shown by the Money counter. It is reset in OnShow and raised only by loot-animation
    /// callbacks.
    /// </summary>
    private int m_rewardMoney;
    /// <summary>
    /// One entry per chest opened, so the Box label shows chests collected rather than distinct
    /// item ids.
    /// </summary>
    private List<JsonTree> m_rewardItems = new List<JsonTree>();
    private MainlineController m_mainlineCtrl;
    private CaveController m_caveCtrl;
    private BloodBattleController m_bloodBattleCtrl;
    private GameObject m_rewardInfoArea;
    /// <summary>
    /// Name of the current global state. It picks the panels: "mainline" and "cave" show reward
    /// counters; "arena", "playback" and "twm" show arena info; "newbieGuideBattle" and "playback"
    /// hide the auto and pause buttons.
    /// </summary>
    private string m_battleType;
    /// <summary>
    /// The show-event parameters. They supply the camera list and the arena players.
    /// </summary>
    private JsonTree m_battleConfig;

    /// <summary>
    /// Starts at construction time, so SmartUpdate first refreshes the monster count once more than
    /// 5 seconds have passed.
    /// </summary>
    private DateTime m_nextRefreshMonsterInfoTime = DateTime.Now;

    private UICombatMain()
    {
        uiType = XUI.UI_TYPE.FULL_SCREEN;
    }
    // Use this for initialization
    protected override void OnStart()
    {
        base.OnStart();
        // These two handlers dim the screen while combat is frozen for an active skill, and undim
        // it afterwards.
        GlobalManager.instance.eventService.SetEventListener("freeze_combat_state_start", this, this.ActiveSkillStart);
        GlobalManager.instance.eventService.SetEventListener("freeze_combat_state_end", this, this.ActiveSkillEnd);
        //更新信息显示
        UIMgr.instance.eventService.SetEventListener("refresh_reward", this, (XEvent xevent) =>
        {
            UpdateMonsterNumInfo();
            // The event parameters must carry a "drop" subtree and the dropping "go" object,
            // because UpdateDropInfo reads both.
            UpdateDropInfo(xevent.ps);
        });

        m_rewardInfoArea = this.xSubObject("reward_info");

        // Looked up once here and captured by the boss_hp_change closure below.
        GameObject boss_area = this.gameObject.FindSubObjectRecursive("boss_area");

        // If the boss area is hidden, the first HP change shows it, sets the bar and installs a
        // listener that hides the area once the bar reports 0 or less. Every HP change then sets
        // the bar again with the second argument true.
        UIMgr.instance.eventService.SetEventListener("boss_hp_change", this, delegate(XEvent e)
        {
            GameObject boss = e.ps.GetObject("boss") as GameObject;
            if (boss == null) return;

            int hp = boss.GetCombatController().GetHP();
            int max_hp = boss.GetCombatController().GetMaxHP();
            // Example: 300 of 1200 HP gives per = 0.25. If max_hp is 0, the float division yields
            // Infinity or NaN instead of throwing.
            float per = (float)hp / (float)max_hp;
            // Number of stacked bar segments, read from the boss's properties and defaulting to 1.
            int blood_count = boss.GetPropController().GetInt("blood_bar_count", 1);
            if(!boss_area.activeSelf)
            {
                boss_area.SetActive(true);
                boss_blood_bar.SetTargetValue(per, false, blood_count);
                boss_blood_bar.ShowBarInfo(true);
				// Installed each time the area is re-shown. After the bar empties and hides the
				// area, the next HP change takes this branch again.
				boss_blood_bar.SetListenter(delegate(XEvent xe)
				{
					if(xe.ps.GetFloat("value") <= 0f)
					{
						boss_area.SetActive(false);
                    }
				});
            }

            boss_blood_bar.SetTargetValue(per, true, blood_count);
        });

        // Placeholder only; OnShow replaces it with "layout_center" or with the camera config's
        // layout.
        m_curLayout = "layout_right";

        // With free_rotate_cam, input-area events are forwarded to the main camera's object;
        // otherwise forwarding is cleared.
        if (ConfigManager.misc.GetBool("free_rotate_cam"))
        {
            this.xSubObject("input").GetComponent<UIForwardEvents>().target = GlobalManager.mainCamera.gameObject;
        }
		else
		{
			this.xSubObject("input").GetComponent<UIForwardEvents>().target = null;
		}

        // Interval for the smart-update loop started on the next line.
        m_waitInterval = 0.4f;
        StartSmartUpdate();
    }

    private bool IsHaveRewardInfo()
    {
        // Only these two battle types show the monster, box and money counters.
        return m_battleType == "mainline" || m_battleType == "cave";
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);
        // Fetched again on every show, so each battle binds to the current main combat actor.
        m_mainlineCtrl = GlobalManager.main_combat_actor.GetComponent<MainlineController>();
        m_caveCtrl = GlobalManager.main_combat_actor.GetComponent<CaveController>();
        m_bloodBattleCtrl = GlobalManager.main_combat_actor.GetComponent<BloodBattleController>();
        m_heros = GlobalManager.main_combat_actor.GetComponent<FormationController>().GetHeros();
        m_battleConfig = e.ps;
        // Must be set before InitUI and UpdateSkillBtn, since both branch on it or depend on it.
        m_battleType = GlobalManager.instance.currentState.name;
        // Clears the reward totals so the counters start from zero for this battle.
        m_rewardItems.Clear();
        m_rewardMoney = 0;

        InitUI();
        UpdateSkillBtn();

        //摄像机位置
        m_curLayout = "layout_center";
        // If there are two or more camera names, the second is used; if there is one, the first.
        // Example: ["a","b","c"] selects "b". A non-empty layout from that camera's scene_camera
        // config overrides the default.
        List<string> cams = m_battleConfig.GetStringList("camera");
        if (cams.Count > 0)
        {
            string cam = (cams.Count <= 1) ? cams[0] : cams[1];
            JsonTree cfg = ConfigManager.GetConfig("scene_camera", cam);
            string layout = cfg.GetString("layout");
            if (!string.IsNullOrEmpty(layout))
            {
                m_curLayout = layout;
            }
        }

        // With anim false, every delay and tween duration is 0, so the buttons jump straight to
        // their markers.
        SwitchLayout(false, false);

        UpdateTimeInfo(e.ps);

        UpdateMonsterNumInfo();
    }

    private void InitUI()
    {
        GameObject kill_monster_area = gameObject.FindSubObjectRecursive("MonsterNum");
        GameObject kill_box_area = gameObject.FindSubObjectRecursive("Box");
        GameObject kill_money_area = gameObject.FindSubObjectRecursive("Money");
        GameObject boss_area = gameObject.FindSubObjectRecursive("boss_area");
        // The boss panel stays hidden until the first boss_hp_change event.
        boss_area.SetActive(false);
        if (IsHaveRewardInfo())
        {
            kill_monster_area.SetActive(true);
            kill_box_area.SetActive(true);
            kill_money_area.SetActive(true);
            // The labels are reset here, but the Money XCounter restarts from m_rewardMoney's old
            // value in each loot callback.
            kill_monster_area.GetComponentInChildren<UILabel>().text = "0/0";
            kill_box_area.GetComponentInChildren<UILabel>().text = "0";
            kill_money_area.GetComponentInChildren<UILabel>().text = "0";
        }
        else
        {
            kill_monster_area.SetActive(false);
            kill_box_area.SetActive(false);
            kill_money_area.SetActive(false);
        }
        // Runs inside InitUI, so it sees the m_battleType and m_battleConfig set by OnShow.
        UpdateArenaInfo();

        GameObject autoBattleBtn = gameObject.FindSubObjectRecursive("AutoBattle");
        GameObject pauseBtn = gameObject.FindSubObjectRecursive("PauseBtn");

        if (m_battleType != "newbieGuideBattle" && m_battleType != "playback")
        {
            autoBattleBtn.SetActive(true);
            // Captured by the click closure. Each click toggles the team's auto-skill state and
            // shows the "Auto" marker to match the returned value.
            bool autoBattle = GlobalManager.instance.currentBattleState.IsTeamAutoUseActiveSkill();
            autoBattleBtn.FindSubObject("Auto").SetActive(autoBattle);
            autoBattleBtn.GetComponentInChildren<UIButton>().SetListener(delegate ()
                {
                    autoBattle = GlobalManager.instance.currentBattleState.SwitchTeamAutoUseActiveSkill();
                    autoBattleBtn.FindSubObject("Auto").SetActive(autoBattle);
                });
            pauseBtn.SetActive(true);
            pauseBtn.GetComponent<UIButton>().SetListener(delegate()
                {
                    UIBattlePause.Show();
                });
        }
        else
        {
            autoBattleBtn.SetActive(false);
            pauseBtn.SetActive(false);
        }
    }

    private void UpdateArenaInfo()
    {
        // Any exception here is logged and swallowed, so InitUI still goes on to set up the
        // buttons.
        try
        {
            if (m_battleType != "arena" && m_battleType != "playback" && m_battleType != "twm")
            {
                this.xSubObject("arena_info").SetActive(false);
            }
            else
            {
                GameObject arena_info = this.xSubObject("arena_info");
                arena_info.SetActive(true);

                GameObject a_player_info = arena_info.FindSubObject("a_player");
                // In arena-type battles the show parameters must hold the two player objects under
                // "a_player" and "b_player".
                GameObject a_player = m_battleConfig.GetObject("a_player") as GameObject;
                UpdateArenaPlayerUI(a_player_info, a_player);

                GameObject b_player_info = arena_info.FindSubObject("b_player");
                GameObject b_player = m_battleConfig.GetObject("b_player") as GameObject;
                UpdateArenaPlayerUI(b_player_info, b_player);
            }
        }
        catch (Exception err)
        {
            GlobalManager.LogException(err);
        }
    }

    private void UpdateArenaPlayerUI(GameObject panel, GameObject player)
    {
        PropController prop_ctrl = player.GetPropController();
        NGUIEx.GetWidget<UILabel>(panel, "actor_name").text = prop_ctrl.GetString("name");
        // The icon comes from the "nobility" config entry keyed by the player's arena.nobility
        // property.
        NGUIEx.SetSpriteName(NGUIEx.GetWidget<UISprite>(panel, "icon_nobility"), 
            ConfigManager.GetConfig("nobility", prop_ctrl.GetString("arena.nobility")).GetString("icon"));

    }

    private void UpdateSkillBtn()
    {
        XList btns = this.xWidget<XList>("SkillBtnList");
        // Every button is hidden first; then at most five are shown, with button idx taking hero
        // m_heros[count-1-idx]. Example: with 7 heroes, buttons 0 to 4 get heroes 6, 5, 4, 3 and
        // 2, and heroes 1 and 0 get none.
        m_skillBtnList.Clear();
        foreach (UIWidget btn in btns)
        {
            m_skillBtnList.Add(btn.GetComponent<XActiveSkillButton>());
            btn.gameObject.SetActive(false);
        }
        int hero_num = m_heros.Count;
        for (int i = 0; i < hero_num; ++i)
        {
            int idx = i;
            if (idx >= 5)
            {
                break;
            }
            int hero_idx = hero_num - 1 - idx;
            GameObject hero = m_heros[hero_idx];
            // A tower leaves its button hidden; later heroes do not shift into that slot.
            if (hero.IsTower()) continue;

            JsonTree skill_cfg = hero.GetPropController().__GetJsonTree();
            btns[idx].gameObject.SetActive(true);            
            btns[idx].name = hero.GetPropController().GetString("id");
            UIWidget ragePosition = btns[idx].gameObject.GetWidget<UIWidget>("Rage");
            XActiveSkillButton skillBtnCp = btns[idx].GetComponent<XActiveSkillButton>();
            skillBtnCp.SetSkill(skill_cfg);

            skillBtnCp.SetHeroObj(hero);
            // A click does nothing while the hero cannot use its skill. Otherwise it plays the
            // rage effect at the Rage widget, disables the button and fires the skill.
            skillBtnCp.SetListener(null, delegate(JsonTree ps) {
                if (!hero.GetActiveSkillController().IsCanUseActiveSkill())
                {
                    return;
                }
                UIMgr.instance.PlayFX(ragePosition, "ui/ui_fx_nuqi02");
                skillBtnCp.SetEnable(false);
                ActiveSkillController acsCtrl = hero.GetActiveSkillController();
                acsCtrl.UseActiveSkill();
            });
            CombatController combatCtrl = hero.GetCombatController();
            EventController eventCtrl = hero.GetEventController();
            // HP fraction; for example, 450 of 600 gives 0.75. The initial value and max-HP
            // changes pass false, while HP changes use the default argument.
            skillBtnCp.SetHpBar((float)combatCtrl.GetHP() / combatCtrl.GetMaxHP(), false);
			eventCtrl.SetEventListener("e_cp.max_hp", this, delegate(XEvent evt)
			{
				skillBtnCp.SetHpBar((float)combatCtrl.GetHP() / combatCtrl.GetMaxHP(), false);
			});
            eventCtrl.SetEventListener("property_change.hp", this, delegate(XEvent evt)
            {
				skillBtnCp.SetHpBar((float)combatCtrl.GetHP() / combatCtrl.GetMaxHP());
            });
            skillBtnCp.SetRageBar((float)combatCtrl.GetRage() / combatCtrl.GetMaxRage(), false);
            eventCtrl.SetEventListener("property_change.rage", this, delegate(XEvent evt)
            {
				skillBtnCp.SetRageBar((float)combatCtrl.GetRage() / combatCtrl.GetMaxRage());
            });

            // The hero's death grays its button through OnDie.
            eventCtrl.SetEventListener("die", this, OnDie);
        }
    }

    private void UpdateMonsterNumInfo()
    {
        if (IsHaveRewardInfo())
        {
            FormationController battle_formation = GlobalManager.instance.currentBattleState.bPlayerFormation;
            // Shows living over total for bPlayerFormation, for example "3/8".
            xLabel("MonsterNum").text = battle_formation.GetCurLivingHeroCount().ToString() + "/" + battle_formation.HeroCount.ToString();
        }
    }

    private void UpdateDropInfo(JsonTree dropData)
    {
        // Money and items are handled separately. A drop with money 0 and no items spawns nothing.
        JsonTree drop = dropData.GetSubJsonTree("drop");
        int money = drop.GetInt("money");
        if (money != 0)
        {
            Vector3 targetPos = xLabel("Money").cachedTransform.position;
            GameObject go = dropData.GetObject("go") as GameObject;
            Vector3 startPos = go.GetAnimationController().attach_bottom.GetPosition();
            // The money box appears at the dropping object's attach_bottom point. When its
            // callback fires, the loot flies to the Money label, and only then is the total
            // raised.
            ObjectBuilder.CreateMoneyBox(startPos, Quaternion.identity, "money/money_box", money, delegate()
            {
                HudMgr.instance.LootMoney(startPos, money, targetPos, delegate()
                {
                    if (!this.IsActive()) return;
                    int old = m_rewardMoney;
                    m_rewardMoney += money;
                    // Example: m_rewardMoney 100 plus a drop of 25 makes the counter run from 100
                    // to 125 over 1 unit of time.
                    this.xWidget<XCounter>("Money").StartCount(old, m_rewardMoney, 1f);
                });
            });
        }

        JsonTree items = drop.GetSubJsonTree("items");
        if (items != null && items.Count > 0)
        {
            List<GameObject> boxes = new List<GameObject>();
            Vector3 targetPos = xLabel("Box").cachedTransform.position;
            GameObject go = dropData.GetObject("go") as GameObject;
            // Each entry spawns count chests at the dropping object's position and orientation.
            // Entries with counts 2 and 3 give 5 chests.
            foreach (KeyValuePair<string, object> kv in items)
            {
                JsonTree item = kv.Value as JsonTree;
                int count = item.GetInt("count");
                for (int i = 0; i < count; ++i)
                {
                    GameObject box = ObjectBuilder.CreateBox(
                        go.transform.position, 
                        go.GetOrientation(), 
                        "chest",
                        item);

                    box.GetComponent<ItemBoxController>().SetOpenBoxCB(delegate()
                            {
                                Vector3 boxPos = box.GetPosition();
        
                                // Opening a chest flies one unit of that item id to the Box label.
                                // After that, the item's config is recorded once.
                                HudMgr.instance.LootItem(boxPos, item.GetString("id"), 1, targetPos, delegate()
                                {
                                    if (!this.IsActive()) return;
                                    m_rewardItems.Add(item);
                                    xLabel("Box").text = m_rewardItems.Count.ToString();
                                });
                            }
                        );
                        if (box)
                        {
                            boxes.Add(box);
                        }
                }
            }

            // All chests from this drop are thrown in a single batch.
            HudMgr.BatchThrow(boxes, 45f, 2f, 5, 2f);
        }
    }

    public void SwitchLayout(bool anim, bool change_cam)
    {
        GameObject layout = this.gameObject.FindSubObjectRecursive(m_curLayout);
        // With anim true, button i starts after 0.1*i seconds and tweens for 0.1 seconds; for five
        // buttons the starts are at 0, 0.1, 0.2, 0.3 and 0.4. The layout object needs at least as
        // many children as SkillBtnList has.
        float delay = anim ? 0.1f : 0f;
        GameObject skillBtnList = this.gameObject.FindSubObjectRecursive("SkillBtnList");
        TimeSequence seq = skillBtnList.CheckAddComponent<TimeSequence>();
        seq.Clear();
        for (int i = 0; i < skillBtnList.transform.childCount; ++i)
        {
            GameObject skill = skillBtnList.transform.GetChild(i).gameObject;
            // A copy is needed because the C# for-loop variable is shared across iterations, so
            // closures would otherwise all see its final value.
            int _i = i;
            seq.AddDelayedAction(delay * i, null, delegate(object __userdata, int __no)
            {
                GameObject skillPos = layout.transform.GetChild(_i).gameObject;

                UITweenSequence seq2 = skill.CheckAddComponent<UITweenSequence>();

                Vector3 vec = skillPos.transform.position;
                // Uses NGUI's world-space overload, since vec is the marker's world position.
                TweenPosition tp = TweenPosition.Begin(skill, delay, vec, true);
            });
        }
        seq.Begin();
    }

    public XMultiSmoothSlideBar boss_blood_bar
    {
        get
        {
            // The widget is searched for once, and later reads reuse the cached reference.
            if (m_bossBloodBar != null)
                return m_bossBloodBar;

            m_bossBloodBar = xWidget<XMultiSmoothSlideBar>("blood");
            return m_bossBloodBar;
        }
    }

    protected override void SmartUpdate()
    {
        //刷新技能头像任之不能使用的遮罩
        foreach (XActiveSkillButton btn in m_skillBtnList)
        {
            // Buttons left without a hero are skipped. The others get their mask from the hero's
            // current skill availability.
            GameObject go = btn.GetHeroObj() as GameObject;
            if (go != null)
            {
                ActiveSkillController uaCtrl = go.GetActiveSkillController();
                btn.SetCanUseSkill(uaCtrl.IsCanUseActiveSkill());
            }
        }

        //刷新怪物剩余信息
        if (XDateEx.GetSecondsBetween(m_nextRefreshMonsterInfoTime, 
            DateTime.Now) > 5)
        {
            // Counted from this refresh, so the monster count is updated at most once per 5
            // seconds plus the update interval.
            m_nextRefreshMonsterInfoTime = DateTime.Now;
            this.UpdateMonsterNumInfo();
        }
    }

    private void OnDie(XEvent e)
    {
        // The dying object is matched against every button's hero, and the matching button is
        // grayed.
        GameObject gameObj = e.ps.GetObject("gameObject") as GameObject;
        foreach (XActiveSkillButton skillBtn in m_skillBtnList)
        {
            if ((skillBtn.GetHeroObj() as GameObject) == gameObj)
            {
                skillBtn.SetGray();
            }
        }
    }

    private void UpdateTimeInfo(JsonTree ps)
    {
        GameObject timeArea = gameObject.FindSubObjectRecursive("Time");
        int maxBattleTime = GlobalManager.instance.currentBattleState.maxBattleTime;
		
        // The countdown is shown only when the battle has a time limit above zero.
        if (maxBattleTime > 0)
        {
            timeArea.SetActive(true);
            XBattleTimeCountDown battleTimeCp = timeArea.GetWidget<XBattleTimeCountDown>("MaxTime");
            battleTimeCp.flash = true;
            battleTimeCp.StartCountdown(maxBattleTime, XCountdown.MODE.M_S);
        }
        else
        {
            timeArea.SetActive(false);
        }
        // 限时关卡特殊提示
        if (m_battleType == "mainline")
        {
            // Mainline shows must pass level_info.level_id. For Treasure levels, the prompt gets
            // maxBattleTime and flies toward the time area even when that limit is 0 and the area
            // is hidden.
            JsonTree levelInfo = ps.GetSubJsonTree("level_info");
            JsonTree levelCfg = ConfigManager.GetConfig("levels", levelInfo.GetString("level_id"));
            if (levelCfg.GetEnum<MAINLINE_LEVEL_TYPE>("type") == MAINLINE_LEVEL_TYPE.Treasure)
            {
                UICountDownPrompt.Show(maxBattleTime, timeArea);
            }
        }
    }

    private void ActiveSkillStart(XEvent e)
    {
        ScreenEffectManager.instance.ShowScreenDimmed(true);
    }

    private void ActiveSkillEnd(XEvent e)
    {
        ScreenEffectManager.instance.ShowScreenDimmed(false);
    }
}
