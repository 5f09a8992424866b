/*
 * Runs a mainline level battle. Start marks the state as "mainline", takes the team from the A
 * player's mainline controller and reads the scene, spawn group and level info from the params. It
 * also enables the boss-appear prompt for every level type except Treasure, then enters the combat
 * scene. Once the scene is ready it may start a hero intro guide, and End stops that guide before
 * the base cleanup. Turning on automatic active-skill use is restricted by VIP level, star rating
 * and level type.
 */
using UnityEngine;

public class MainlineBattleState : DungeonBattleState
{
    public MainlineBattleState(string name, XSmartBehaviour owner)
        : base(name, owner)
    {
    }

    public override void Start(JsonTree ps)
    {
        base.Start(ps);
        type = "mainline";
        m_team = m_aPlayer.GetMainlineController().team;

        string scene_name = ps.GetString("scene_name");
        string group_name = ps.GetString("spawn_group_name");

        m_levelInfo = ps.GetSubJsonTree("level_info");

        MainlineController mc = GlobalManager.main_actor.GetMainlineController();
        JsonTree level_data = mc.GetLevel(m_levelInfo.GetString("level_id"));

        // Treasure levels skip the boss-appear prompt; all other level types show it.
        m_isShowBossAppearPrompt = level_data.GetEnum<MAINLINE_LEVEL_TYPE>("type") != MAINLINE_LEVEL_TYPE.Treasure;

        EnterCombatScene(scene_name, group_name, m_levelInfo);
    }

    private void StartNewHeroIntroGuide()
    {
        MainlineController mc = GlobalManager.main_actor.GetMainlineController();

        JsonTree level_data = mc.GetLevel(m_levelInfo.GetString("level_id"));
        string type_id = level_data.GetString("hero_intro_guide_type_id");
        // The guide starts only when the level names a guide type and has not yet been passed.
        if (!string.IsNullOrEmpty(type_id) && !mc.IsLevelPass(level_data))
        {
            JsonTree config = ConfigManager.GetConfig("mainline_guide_type", type_id);
            GlobalManager.sceneRoot.CheckAddComponent<GuideManager>().StartGuide(config);
        }
    }

    private void StopNewHeroIntroGuide()
    {
        GuideManager gm = GlobalManager.sceneRoot.GetComponent<GuideManager>();
        if (gm == null)
        {
            return;
        }

        // The guide type is read from the "levels" config rather than through MainlineController,
        // and the guide is stopped whether or not the level was passed.
        JsonTree config = ConfigManager.GetConfig("levels", m_levelInfo.GetString("level_id"));
        string type_id = config.GetString("hero_intro_guide_type_id");
        if (!string.IsNullOrEmpty(type_id))
        {
            gm.StopGuide(type_id);
        }
    }

    public override void SceneAllReady()
    {
        base.SceneAllReady();
        StartNewHeroIntroGuide();
    }

    public override void End()
    {
        StopNewHeroIntroGuide();
        base.End();
    }

    public override bool SwitchTeamAutoUseActiveSkill()
    {
        MainlineController mc = GlobalManager.main_combat_actor.GetMainlineController();
        string levelID = m_levelInfo.GetString("level_id");
        bool isLevelMaxStarPass = mc.IsLevelMaxStarPass(levelID);
        bool isTreasureLevel = mc.GetLevelType(levelID) == MAINLINE_LEVEL_TYPE.Treasure;
        PropController pc = GlobalManager.main_actor.GetPropController();
        int level = pc.GetInt("vip_level");
        int mainlineOpenAutoCombatVipLevel = ConfigManager.misc.GetInt("mainline_open_auto_combat_vip_level");
        // Refuses only when all three hold. For example, a VIP level below the configured
        // threshold on an unpassed, non-Treasure level shows the message and returns false, while
        // full stars, a Treasure level or enough VIP level each defer to the base.
        if (level < mainlineOpenAutoCombatVipLevel && !isLevelMaxStarPass && !isTreasureLevel)
        {
            UIMgr.instance.ShowMessage("s_error_max_star_pass_activate_auto_battle");
            return false;
        }
        else
        {
            return base.SwitchTeamAutoUseActiveSkill();
        }
    }
}
