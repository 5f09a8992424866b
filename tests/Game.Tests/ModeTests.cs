using System.Linq;
using System.Text.Json.Nodes;
using GameServer;
using Xunit;

// Battle modes: blood battle, cave and explore, each from its city building through its screens and the
// server's mode routes, and the rules they rest on.
public class ModeTests
{
    static readonly string[] Login = GameRun.Login;

    static string Play(GameRun run, params string[] commands) => run.Play(Login.Concat(commands).ToArray());

    // The account's actor at that level, with "path=json" changes to its state.
    static JsonObject Player(GameRun run, int level, params string[] set)
    {
        var a = run.Server.Player.AddAccount("player", "123456", "sy", true).Actor;
        a["level"] = level;
        foreach (var s in set) GameServer.Player.SetPath(a, s.Substring(0, s.IndexOf('=')), JsonNode.Parse(s.Substring(s.IndexOf('=') + 1)));
        return a;
    }

    static string Hero(JsonObject a) => ((JsonObject)a["hero"]).First().Key;

    // Blood battle (city building -> BloodBattleUI): a stage fought and won with a record, the run moving on to the next stage.
    [Fact]
    public void BloodBattleStageIsWonWithARecordAndTheRunMovesOn()
    {
        using (var run = new GameRun())
        {
            var a = Player(run, 10);
            string o = Play(run, "click /zhucheng_logic/blood_battle", "wait 2", "click /Desktop/BloodBattleUI/UI/LevelListArea/LevelList/2", "screen",
                "click /Desktop/BloodBattleUI/UI/GoNext", "wait 1", "click /Desktop/AdjustTeamUI/UI/heros_panel/MyHeroList/0/vb", "click /Desktop/AdjustTeamUI/UI/GoNext",
                "wait 20", "click /Desktop/BloodBattleSuccessBoxUI/UI/Box", "wait 2", "screen", "click /Desktop/MessageBox/UI/btnList/0",
                "click /Desktop/BloodBattleSuccessUI/UI/Close", "wait 5", "click /Desktop/BloodBattleUI/UI/LevelListArea/LevelList/0", "wait 1", "screen");
            Assert.Contains("/Desktop/AutoHiddenMessageUI/UI/Label: Opens at level 20.", o);
            Assert.Contains("/Desktop/BloodBattleSuccessUI/UI/money: 240 X 2", o);
            Assert.Contains("/Desktop/BloodBattleSuccessUI/UI/b_score: 10 + [00FF00]10", o);
            Assert.Contains("/Desktop/MessageBox/UI/Message: A new record! The money reward is multiplied by 2.", o);
            string back = o.Substring(o.LastIndexOf("/Desktop/BloodBattleUI/UI/LevelListArea"));
            Assert.Contains("/Desktop/BloodBattleUI/UI/topScoreCount: Record rewards: 1/3", back);
            Assert.Contains("/Desktop/BloodBattleUI/UI/TopScoreActorArea/ActorName: player(Lv.10)", back);
            Assert.Equal(10480, GameServer.Player.GetInt(a, "money"));
            Assert.Equal(20, GameServer.Player.GetInt(a, "b_score"));
            Assert.Equal(2, GameServer.Player.GetInt(a, "blood_battle.current_challenge_level"));
            Assert.True(GameServer.Player.IsTrue(GameServer.Player.GetPath(a, "blood_battle.levels.1.pass")));
            Assert.True(GameServer.Player.GetInt(a, "blood_battle.hero_state." + Hero(a) + ".hp") > 0);
        }
    }

    // The ogre chief kills the team: the hero stays dead, the goblin and the boss keep their hp until the run is reset; the one free reset
    // starts the run over, and at VIP 0 no more can be bought.
    [Fact]
    public void BloodBattleLossIsKeptUntilAResetAndResetsRunOut()
    {
        using (var run = new GameRun())
        {
            var a = Player(run, 10, "blood_battle.current_challenge_level=2", "blood_battle.levels.1={\"activate\":true,\"pass\":true,\"min_use_time\":9.4}");
            string o = Play(run, "click /zhucheng_logic/blood_battle", "wait 2", "click /Desktop/BloodBattleUI/UI/GoNext", "wait 1",
                "click /Desktop/AdjustTeamUI/UI/heros_panel/MyHeroList/0/vb", "click /Desktop/AdjustTeamUI/UI/GoNext", "wait 30", "screen");
            Assert.Contains("/Desktop/LevelCombatFailUI/UI/Result/Label: Defeat", o);
            Assert.True(GameServer.Player.IsTrue(GameServer.Player.GetPath(a, "blood_battle.hero_state." + Hero(a) + ".death")));
            Assert.Empty((JsonObject)GameServer.Player.GetPath(a, "blood_battle.team"));
            Assert.Equal(20000, GameServer.Player.GetInt(a, "blood_battle.levels.2.boss_state.hp"));
            var goblin = (JsonObject)GameServer.Player.GetPath(a, "blood_battle.levels.2.match.army_1.player1_state");
            Assert.True(GameServer.Player.IsTrue(goblin["death"]) || GameServer.Player.GetInt(goblin, "hp") is > 0 and < 200, goblin.ToJsonString());
            o = Play(run, "click /zhucheng_logic/blood_battle", "wait 2", "click /Desktop/BloodBattleUI/UI/Reset/ResetBtn", "wait 1",
                "click /Desktop/MessageBox/UI/btnList/0", "wait 1", "screen", "click /Desktop/BloodBattleUI/UI/Reset/ResetBtn", "wait 1", "screen");
            Assert.Contains("/Desktop/AutoHiddenMessageUI/UI/Label: The blood battle starts over.", o);
            Assert.Contains("/Desktop/AutoHiddenMessageUI/UI/Label: No resets left today.", o);
            Assert.Equal(0, GameServer.Player.GetInt(a, "blood_battle.reset_times"));
            Assert.Equal(1, GameServer.Player.GetInt(a, "blood_battle.current_challenge_level"));
            Assert.Empty((JsonObject)GameServer.Player.GetPath(a, "blood_battle.hero_state"));
            Assert.Null(GameServer.Player.GetPath(a, "blood_battle.levels.1.pass"));
            Assert.Equal(9.4, (double)GameServer.Player.GetPath(a, "blood_battle.levels.1.min_use_time"));
        }
    }

    // At VIP 1 the stages cleared before are swept at once for their plain rewards, and a reset is bought for diamonds.
    [Fact]
    public void BloodBattleSweepsRecordedStagesAndBuysAReset()
    {
        using (var run = new GameRun())
        {
            var a = Player(run, 10, "vip_level=1", "blood_battle.reset_times=0", "blood_battle.levels.1={\"activate\":true,\"min_use_time\":9.4}",
                "blood_battle.levels.2={\"activate\":true,\"min_use_time\":20.5}");
            string o = Play(run, "click /zhucheng_logic/blood_battle", "wait 2", "click /Desktop/BloodBattleUI/UI/Sweeps/SweepsBtn", "wait 1", "screen",
                "click /Desktop/BloodBattleSweepsUI/UI/Close", "click /Desktop/BloodBattleUI/UI/Reset/ResetBtn", "wait 1", "screen", "click /Desktop/MessageBox/UI/btnList/0", "wait 1", "screen");
            Assert.Contains("/Desktop/BloodBattleSweepsUI/UI/money: 520 X 1", o);
            Assert.Contains("/Desktop/MessageBox/UI/Message: Buy a reset for 100 diamonds? (bought today: 0)", o);
            Assert.Contains("/Desktop/AutoHiddenMessageUI/UI/Label: Bought.", o);
            Assert.Equal(10520, GameServer.Player.GetInt(a, "money"));
            Assert.Equal(30, GameServer.Player.GetInt(a, "b_score"));
            Assert.Equal(3, GameServer.Player.GetInt(a, "blood_battle.current_challenge_level"));
            Assert.Equal(400, GameServer.Player.GetInt(a, "diamond"));
            Assert.Equal(1, GameServer.Player.GetInt(a, "blood_battle.reset_times"));
        }
    }

    // Cave (city building -> CaveUI -> CaveLevelInfoUI): an open level fought and won for its stamina and a cave scroll.
    [Fact]
    public void CaveLevelIsWonForItsStaminaAndScroll()
    {
        using (var run = new GameRun())
        {
            var a = Player(run, 12, "items.9001={\"uid\":\"9001\",\"id\":\"7301\",\"count\":3}");
            string o = Play(run, "click /zhucheng_logic/cave", "wait 2", "screen", "click /Desktop/CaveUI/UI/Scroll/SubPanel/CaveList/0/Battle", "wait 1",
                "click /Desktop/CaveLevelInfoUI/UI/StageLevelList/0", "wait 1", "click /Desktop/AdjustTeamUI/UI/heros_panel/MyHeroList/0/vb",
                "click /Desktop/AdjustTeamUI/UI/GoNext", "wait 45", "screen");
            Assert.Contains("/Desktop/CaveUI/UI/Scroll/SubPanel/CaveList/0/BattleInfo/ScrollNeedNum: 3/10", o);
            Assert.Contains("/Desktop/LevelCombatSuccessUI/UI/Result/SuccessWithStarLevel: Victory!", o);
            Assert.Contains("/Desktop/LevelCombatSuccessUI/UI/Content/ExpAndMoney/MoneyValue: + 150", o);
            Assert.Contains("/Desktop/LevelCombatSuccessUI/UI/Content/ItemListScrollView/ItemList/0/vb: [button]", o);
            Assert.Equal(10150, GameServer.Player.GetInt(a, "money"));
            Assert.Equal(94, GameServer.Player.GetInt(a, "stamina"));
            Assert.Equal(2, GameServer.Player.GetInt(a, "items.9001.count"));
            Assert.Equal(1, GameServer.Player.GetInt(a, "cave.caves.1.levels.101.pass_count"));
            Assert.Equal(20, GameServer.Player.GetInt(a, "hero." + Hero(a) + ".exp"));
        }
    }

    // A cave level refused for stamina is entered once stamina is bought from the prompt it shows.
    [Fact]
    public void CaveLevelIsEnteredAfterBuyingStamina()
    {
        using (var run = new GameRun())
        {
            var a = Player(run, 12, "stamina=0", "items.9001={\"uid\":\"9001\",\"id\":\"7301\",\"count\":3}");
            string o = Play(run, "click /zhucheng_logic/cave", "wait 2", "click /Desktop/CaveUI/UI/Scroll/SubPanel/CaveList/0/Battle", "wait 1",
                "click /Desktop/CaveLevelInfoUI/UI/StageLevelList/0", "wait 1", "click /Desktop/MessageBox/UI/btnList/0", "wait 1",
                "click /Desktop/MessageBox/UI/btnList/0", "wait 1", "click /Desktop/CaveLevelInfoUI/UI/StageLevelList/0", "wait 1", "screen");
            Assert.True(GameServer.Player.GetInt(a, "stamina") > 0);
            Assert.Contains("/Desktop/AdjustTeamUI/", o);
        }
    }

    // A cave level above the actor's level tells when it opens; an open one without a cave scroll is refused.
    [Fact]
    public void CaveLevelNeedsItsLevelAndAScroll()
    {
        using (var run = new GameRun())
        {
            var a = Player(run, 12);
            string o = Play(run, "click /zhucheng_logic/cave", "wait 2", "screen", "click /Desktop/CaveUI/UI/Scroll/SubPanel/CaveList/0/Battle", "wait 1",
                "click /Desktop/CaveLevelInfoUI/UI/StageLevelList/1", "screen", "click /Desktop/CaveLevelInfoUI/UI/StageLevelList/0", "wait 1", "screen");
            Assert.Contains("/Desktop/CaveUI/UI/Scroll/SubPanel/CaveList/0/BattleInfo/ScrollNeedNum: 0/10", o);
            Assert.Contains("/Desktop/AutoHiddenMessageUI/UI/Label: Opens at level 15.", o);
            Assert.Contains("/Desktop/AutoHiddenMessageUI/UI/Label: Not enough cave scrolls.", o);
            Assert.DoesNotContain("AdjustTeamUI", o);
            Assert.Equal(100, GameServer.Player.GetInt(a, "stamina"));
        }
    }

    // Explore (city building -> state Explore, scene tansuo -> ExploreUI): a run finds an item in chests that open by
    // themselves (the medals count up with the exp), the next is a treasure chest opened by a click; the medals won place the actor in the week's ranking,
    // the day's findings and the medal record show on their screens.
    [Fact]
    public void ExploreFindsItemsThenATreasureChestAndRanks()
    {
        using (var run = new GameRun())
        {
            var a = Player(run, 8, "explore.grade.1={\"times\":1}");
            string o = Play(run, "click /zhucheng_logic/explore", "wait 4", "click /Desktop/ExploreUI/UI/Explore", "wait 4", "screen",
                "click /Desktop/ExploreUI/UI/Explore", "wait 4", "click /SceneRoot/chest_big", "wait 2", "screen",
                "click /Desktop/BoxRewardUI/UI/FuncBtn/OK", "click /Desktop/ExploreUI/UI/Rank", "wait 1", "screen", "click /Desktop/ExploreRankUI/UI/Close",
                "click /Desktop/ExploreUI/UI/Items", "wait 1", "screen", "click /Desktop/ExploreTodayGetItems/UI/Close", "click /Desktop/ExploreUI/UI/Rule", "wait 1", "screen");
            Assert.Contains("/Desktop/ExploreUI/UI/Items/Label: 1", o);
            Assert.Contains("/Desktop/ExploreUI/UI/ActorExp/Label: 5/800(Lv.8)", o);
            Assert.Contains("/Desktop/ExploreUI/UI/Medal/Value: 10", o);
            Assert.Contains("/Desktop/BoxRewardUI/UI/Title: Treasure Chest", o);
            Assert.Contains("/Desktop/BoxRewardUI/UI/ResourceReward/AddMedal/Value: + 20", o);
            Assert.Contains("/Desktop/ExploreRankUI/UI/Scroll/RankList/0/name: player", o);
            Assert.Contains("/Desktop/ExploreRankUI/UI/Scroll/RankList/0/Medal: X 30", o);
            Assert.Contains("/Desktop/ExploreTodayGetItems/UI/Items/ItemList/List/1: [button]", o);
            Assert.Contains("/Desktop/ExploreRuleUI/UI/HistoryMaxEMedal/Value: X 30", o);
            Assert.Equal(40, GameServer.Player.GetInt(a, "energy"));
            Assert.Equal(30, GameServer.Player.GetInt(a, "e_medal"));
            Assert.Equal(10, GameServer.Player.GetInt(a, "exp"));
            Assert.Equal(1, GameServer.Player.GetInt(a, "explore.today_get_items.5001"));
            Assert.Equal(1, GameServer.Player.GetInt(a, "explore.today_get_items.5004"));
            Assert.Equal(1, GameServer.Player.GetInt(a, "explore.rank"));
        }
    }

    // Explore x5 runs misc.multi_explore_times explores for their energy at once; ExploreRewardUI adds up their medals and
    // items, and ExploreUI catches up when it closes.
    [Fact]
    public void MultiExploreShowsTheRunsRewardsAddedUp()
    {
        using (var run = new GameRun())
        {
            var a = Player(run, 8);
            string o = Play(run, "click /zhucheng_logic/explore", "wait 4", "click /Desktop/ExploreUI/UI/MultiExplore", "wait 1", "screen",
                "click /Desktop/ExploreRewardUI/UI/Close", "wait 1", "screen");
            Assert.Contains("/Desktop/ExploreRewardUI/UI/AddMedal/Value: + 60", o);
            Assert.Contains("/Desktop/ExploreRewardUI/UI/ItemList/1/vb/Text/RbLbl: 2", o);
            Assert.Contains("/Desktop/ExploreUI/UI/Medal/Value: 60", o.Substring(o.LastIndexOf("/Desktop/ExploreRewardUI/")));
            Assert.Equal(25, GameServer.Player.GetInt(a, "energy"));
            Assert.Equal(5, GameServer.Player.GetInt(a, "explore.grade.1.times"));
        }
    }

    // Explore runs again after a mainline fight has loaded its own level (tansuo's markers come back with the cached level).
    [Fact]
    public void ExploreRunsAgainAfterAMainlineFight()
    {
        using (var run = new GameRun())
        {
            var a = Player(run, 8);
            GameServer.Player.SetPath(a, "mainline.team." + Hero(a), new JsonObject());
            string o = Play(run, "click /zhucheng_logic/explore", "wait 4", "click /Desktop/SystemBar/UI/back", "wait 4", "click /zhucheng_logic/mainline", "wait 2",
                "click /Desktop/MainlineUI/UI/Scroll/SubPanel/AreaList/0/1", "wait 1", "click /Desktop/LevelInfoUI/UI/Combat", "wait 45",
                "click /Desktop/LevelCombatSuccessUI/UI/Content/FuncBtns/Back", "wait 6", "click /zhucheng_logic/explore", "wait 4", "click /Desktop/ExploreUI/UI/Explore", "wait 4", "screen");
            Assert.Contains("/Desktop/ExploreUI/UI/Items/Label: 1", o);
            Assert.Equal(1, GameServer.Player.GetInt(a, "explore.grade.1.times"));
        }
    }

    // A grade above the actor's level is refused, and so is a run without its energy, until energy is bought for diamonds.
    [Fact]
    public void ExploreNeedsAnOpenGradeAndEnergyWhichCanBeBought()
    {
        using (var run = new GameRun())
        {
            var a = Player(run, 8, "energy=3");
            string o = Play(run, "click /zhucheng_logic/explore", "wait 4", "click /Desktop/ExploreUI/UI/SelectGrade/2", "screen",
                "click /Desktop/ExploreUI/UI/Explore", "wait 1", "screen", "click /Desktop/SystemBar/UI/ResourceBar/EnergyBar", "wait 1",
                "click /Desktop/MessageBox/UI/btnList/0", "wait 1", "click /Desktop/ExploreUI/UI/Explore", "wait 4", "screen");
            Assert.Contains("/Desktop/AutoHiddenMessageUI/UI/Label: Haunted Ruins opens at level 20.", o);
            Assert.Contains("/Desktop/AutoHiddenMessageUI/UI/Label: Not enough energy.", o);
            Assert.Contains("/Desktop/ExploreUI/UI/Items/Label: 1", o);
            Assert.Equal(450, GameServer.Player.GetInt(a, "diamond"));
            Assert.Equal(58, GameServer.Player.GetInt(a, "energy"));
            Assert.Equal(10, GameServer.Player.GetInt(a, "e_medal"));
        }
    }
}
