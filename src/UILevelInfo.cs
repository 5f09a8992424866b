/*
 * Shows the details of one mainline level before the player enters it: monsters, stamina cost,
 * challenge times for boss levels, sweep options and the player's team. OnShow takes the area,
 * dungeon and level trees from the show parameters, and UpdateUI fills each section from them. The
 * three ids from these trees are passed to the mainline controller to enter, sweep or reset the
 * level. Team changes, sweeps and buying boss times all run through controller callbacks that
 * refresh the affected parts of the screen.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System;

public class UILevelInfo : XUI
{
    /// <summary>
    /// Area, dungeon and level trees, set on each show; their ids identify the level in every
    /// controller request.
    /// </summary>
    private JsonTree m_area;
    private JsonTree m_dungeon;
    private JsonTree m_level;
    private ItemController m_itemCtrl;
    private MainlineController m_mainlineCtrl;


    private UILevelInfo()
    {
        animationMode = ANIMATION_MODE.NONE;
    }

    GameObject m_bossVb;
    GameObject bossVb
    {
        get
        {
            if (m_bossVb == null)
            {
                m_bossVb = gameObject.FindSubObjectRecursive("BossVb");
            }
            return m_bossVb;
        }
    }

    protected override void OnStart()
    {
        base.OnStart();

        // Opens the team editor. On confirm, the new team is sent to the controller; once that
        // completes, the editor closes and the team view is redrawn.
        NGUIEx.SetListener(xButton("ChangeTeam"), () =>
        {
            UIAdjustTeam.ShowAdjustTeamUI(m_mainlineCtrl.team, () =>
            {
                m_mainlineCtrl.UpdateTeam(UIAdjustTeam.GetTeam(), () =>
                {
                    UIMgr.instance.CloseUI("AdjustTeamUI");
                    UpdateMyTeam();
                });
            });
        });

        NGUIEx.SetListener(xButton("Combat"), () =>
        {
            // Enters this level by its area, dungeon and level ids.
            m_mainlineCtrl.EnterMainlineLevel(JsonTree.Create("area_id", m_area.GetString("id"), "dungeon_id", m_dungeon.GetString("id"), "level_id", m_level.GetString("id")));
        });
    }

    protected override void OnShow(XEvent xevent)
    {
        m_itemCtrl = GlobalManager.main_actor.GetItemController();
        m_mainlineCtrl = GlobalManager.main_actor.GetMainlineController();

        base.OnShow(xevent);

        try
        {
            m_area = xevent.ps.GetSubJsonTree("area");
            m_dungeon = xevent.ps.GetSubJsonTree("dungeon");
            m_level = xevent.ps.GetSubJsonTree("level");
            UpdateUI();
        }
        catch (Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    void UpdateUI()
    {
        try
        {
            UpdateLevelInfo();          
            UpdateSweepsInfo();
            UpdateMyTeam();
            // While the tutorial is unfinished, a level in dungeon "11" that has not been passed
            // gets a guide pointing at the Combat button.
            if (GlobalManager.instance.guideMgr.state == XGuideMgr.STATE.NOT_FINISHED)
            {
                string dungeonId = m_level.GetString("dungeon_id");
                if (!m_mainlineCtrl.IsLevelPass(m_level) && dungeonId == "11")
                {
                    UIGuideClick.ShowGuideUI(JsonTree.Create("ui", "LevelInfoUI", "widget_path", "Combat"));
                }
            }
        }
        catch (Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    /// <summary>
    /// Fills the monsters, description, stamina cost and total monster count from the level's spawn
    /// config, plus the challenge times for boss levels.
    /// </summary>
    void UpdateLevelInfo()
    {
        int monster_count = 0;
        string spawnId = m_level.GetString("spawn_id");
        Dictionary<string, int> cfgList = SpawnMgr.GetSpawnMonsterIDCountList(spawnId);

        JsonTree boss = null;
        List<JsonTree> normalMonsters = new List<JsonTree>();
        // Splits the spawn entries into the boss and normal monsters; if there are several boss
        // entries, the last one seen is used. monster_count adds the counts of every entry, the
        // boss included.
        foreach (var item in cfgList)
        {
            JsonTree cfg = ConfigManager.GetConfig("object", item.Key);
            if (cfg.GetString("monster_type") == "boss")
            {

                boss = cfg;
            }
            else
            {
                normalMonsters.Add(cfg);
            }

            monster_count += item.Value;
        }
        // The boss takes one of the five slots when there is one: with a boss and 6 normal kinds,
        // 4 normal monsters are shown; without a boss, up to 5.
        int max_count = (boss != null) ? 4 : 5;
        int shownCount = Mathf.Min(normalMonsters.Count, max_count);
        XList list = xWidget<XList>("MonsterList");
        list.Resize(shownCount);

        int level = m_level.GetInt("level");
        // A level of 0 makes the monsters display at the player's own level.
        if(level == 0)
        {
            level = GlobalManager.main_actor.GetPropController().GetInt("level");
        }

        for (int i = 0; i < shownCount; i++)
        {
            JsonTree cfg = normalMonsters[i];
            list[i].GetComponent<XViewBox>().SetMonster(cfg, level);
        }

        if (boss != null)
        {
            bossVb.SetActive(true);
            bossVb.GetComponentInChildren<XViewBox>().SetMonster(boss, level);
        }
        else
        {          
            bossVb.SetActive(false);
        }


        NGUIEx.SetTextKey( xLabel("Desc"), m_level.GetString("desc"));
        xWidget<XTitleLable>("Stamina").SetText("X " + m_level.GetString("need_stamina"));
        xWidget<XTitleLable>("MonsterCount").SetText("X " + monster_count);

        GameObject times_go =  GameObjectEx.FindSubObjectRecursive(gameObject, "ChallengeTimes");
        // Only boss levels show remaining/free challenge times, and the BuyTimes button appears
        // only when no times remain.
        if(m_level.GetInt("type") == (int)MAINLINE_LEVEL_TYPE.Boss)
        {
            times_go.SetActive(true);
            int free_times = m_level.GetInt("free_times");
            int surplus_times = m_mainlineCtrl.GetSurplusTimes(m_level);
            
            times_go.GetComponent<XTitleLable>().SetText(surplus_times + "/" + free_times);

            GameObject btn =GameObjectEx.FindSubObjectRecursive(times_go, "BuyTimes"); 
            if(surplus_times > 0)
            {
                btn.SetActive(false);
            }
            else
            {
                btn.SetActive(true);
            }
            // Buying resets the boss level through the controller, then redraws the whole screen.
            NGUIEx.SetListener(btn.GetComponent<UIButton>(), () =>
            {
                m_mainlineCtrl.ResetBossLevel(m_area.GetString("id"), m_dungeon.GetString("id"), m_level.GetString("id"), () =>
                {

                    this.UpdateUI();
                });
            });
        }
        else
        {
            times_go.SetActive(false);
        }
    }

    /// <summary>
    /// Sweeping is offered only for levels that are not Treasure and have a star_level of at least
    /// 3; otherwise the section is hidden.
    /// </summary>
    void UpdateSweepsInfo()
    {
        GameObject go = GameObjectEx.FindSubObjectRecursive(gameObject, "SweepsInfo");

        MAINLINE_LEVEL_TYPE level_type = m_level.GetEnum<MAINLINE_LEVEL_TYPE>("type");

        if (level_type == MAINLINE_LEVEL_TYPE.Treasure || m_level.GetInt("star_level") < 3)
        {
            go.SetActive(false);
        }
        else
        {
            go.SetActive(true);
            string item_id = m_mainlineCtrl.sweepsTicketItemID;
            JsonTree cfg_item = ConfigManager.GetConfig("item", item_id);
            this.xWidget<XViewBox>("SweepsItem").SetItem(item_id);

            // Shows how many sweep tickets the player holds.
            NGUIEx.GetWidget<UILabel>(go, "SweepsItemCount").text = "X " + m_itemCtrl.GetItemCount(item_id);

            // Single sweep passes false and multi sweep passes true. On the result, the level and
            // sweep sections are refreshed to show the new counts, then the reward screen opens
            // with the result.
            NGUIEx.SetListener(xButton("Sweeps"), () =>
            {
                m_mainlineCtrl.SweepsLevel(JsonTree.Create("area_id", m_area.GetString("id"), "dungeon_id", m_dungeon.GetString("id"), "level_id", m_level.GetString("id")), false,(result)=> {
                    UpdateLevelInfo();          
                    UpdateSweepsInfo();
                    UIMgr.instance.ShowUI("SweepsLevelRewardUI",result);
                });
            });

            GameObject xMultiSweeps = GameObjectEx.FindSubObjectRecursive(gameObject, "MultiSweeps");
            int multiSweepsTimes = m_mainlineCtrl.multiSweepsTimes;
            // Boss levels sweep at most their remaining challenge times, so the multi-sweep label
            // shows that number instead of the controller's default.
            if(level_type == MAINLINE_LEVEL_TYPE.Boss)
            {
                multiSweepsTimes = m_mainlineCtrl.GetSurplusTimes(m_level);
            }
            xMultiSweeps.GetComponentInChildren<UILabel>().text = string.Format(Localization.Get("s_multi_sweeps"), multiSweepsTimes);

            NGUIEx.SetListener(xButton("MultiSweeps"), () =>
            {
                m_mainlineCtrl.SweepsLevel(JsonTree.Create("area_id", m_area.GetString("id"), "dungeon_id", m_dungeon.GetString("id"), "level_id", m_level.GetString("id")), true,(result)=> {
                    UpdateLevelInfo();          
                    UpdateSweepsInfo();
                    UIMgr.instance.ShowUI("SweepsLevelRewardUI",result);
                });
            });
        }
    }

    /// <summary>
    /// Shows the controller's current team heroes in reverse order and their total combat power; a
    /// failure here is logged.
    /// </summary>
    void UpdateMyTeam()
    {
        try
        {
            var hv = this.xWidget<XHeroViewList>("my_team");
            hv.reverseShow = true;
            hv.hero_list = m_mainlineCtrl.GetTeamHeros();

            this.xWidget<UILabel>("my_total_combat_power").text = m_mainlineCtrl.GetTeamCombatPower().ToString();
        }
        catch (Exception e)
        {
            GlobalManager.LogException(e);
        }
    }

    protected override void OnClose(XEvent e)
    {
        base.OnClose(e);
    }
}
