using System.Linq;
using System.Text.Json.Nodes;
using GameServer;
using Xunit;

// Mainline battles: city building -> MainlineUI -> DungeonUI/LevelInfoUI -> team -> the fight on the
// engine stand-in -> the result screen, with the server's mainline routes; sweeps, boss attempts and area star chests; and the rules the fight rests on.
public class CombatTests
{
    static readonly string[] Login = GameRun.Login.Concat(new[] { "click /zhucheng_logic/mainline", "wait 2", "click /Desktop/MainlineUI/UI/Scroll/SubPanel/AreaList/0/1", "wait 1" }).ToArray();
    const string Level = "mainline.areas.1.dungeons.1.levels.";

    // A player whose first levels are passed, with the starting hero in the mainline team or none.
    static JsonObject Player(GameRun run, bool team, params string[] passed)
    {
        var a = run.Server.Player.AddAccount("player", "123456", "sy", true).Actor;
        foreach (var id in passed) GameServer.Player.SetPath(a, Level + id + ".pass", true);
        if (team) GameServer.Player.SetPath(a, "mainline.team." + ((JsonObject)a["hero"]).First().Key, new JsonObject());
        return a;
    }

    [Fact]
    public void MainlineLevelIsFoughtToAWinAndTheServerRecordsItsRewardsAndDrops()
    {
        using (var run = new GameRun())
        {
            var a = Player(run, false);
            string o = run.Play(Login.Concat(new[] { "click /Desktop/LevelInfoUI/UI/ChangeTeam", "wait 1",
                "click /Desktop/AdjustTeamUI/UI/heros_panel/MyHeroList/0/vb", "click /Desktop/AdjustTeamUI/UI/OK", "wait 1",
                "click /Desktop/LevelInfoUI/UI/Combat", "wait 6", "screen", "wait 45", "screen" }).ToArray());
            Assert.Contains("/Desktop/CombatUI/UI/MonsterNum: 2/2", o);
            Assert.Contains("/Desktop/hudRoot/hud-20001/name: Goblin", o);
            Assert.Contains("/Desktop/LevelCombatSuccessUI/UI/Result/SuccessWithStarLevel: Victory!", o);
            Assert.Contains("/Desktop/LevelCombatSuccessUI/UI/Content/ExpAndMoney/MoneyValue: + 100", o);
            Assert.Contains("/Desktop/LevelCombatSuccessUI/UI/Content/HeroList/0/exp/Label: 20/100", o);
            Assert.Contains("/Desktop/LevelCombatSuccessUI/UI/Content/ItemListScrollView/ItemList/0/vb: [button]", o);
            Assert.Equal(1, GameServer.Player.ItemCount(a, "7101"));
            Assert.True(GameServer.Player.IsTrue(GameServer.Player.GetPath(a, Level + "1001.pass")));
            Assert.Equal(3, GameServer.Player.GetInt(a, Level + "1001.star_level"));
            Assert.Equal(10100, GameServer.Player.GetInt(a, "money"));
            Assert.Equal(94, GameServer.Player.GetInt(a, "stamina"));
            Assert.Equal(20, GameServer.Player.GetInt((JsonObject)((JsonObject)a["hero"]).First().Value, "exp"));
        }
    }

    // A win that takes the actor's exp past need_exp (95 + 10 of 100) levels it up, and the level gives stamina_recover (10) that
    // the level-up screen shows.
    [Fact]
    public void WinPastTheNeededExpLevelsTheActorUpWithItsStamina()
    {
        using (var run = new GameRun())
        {
            var a = Player(run, true);
            a["exp"] = 95;
            a["stamina"] = 90;
            string o = run.Play(Login.Concat(new[] { "click /Desktop/LevelInfoUI/UI/Combat", "wait 45", "screen" }).ToArray());
            Assert.Contains("/Desktop/LevelUpUI/UI/ActorLevel/curValue: 2", o);
            Assert.Contains("/Desktop/LevelUpUI/UI/Stamina/lastValue: 84", o);
            Assert.Contains("/Desktop/LevelUpUI/UI/Stamina/curValue: 94", o);
            Assert.Equal(2, GameServer.Player.GetInt(a, "level"));
            Assert.Equal(5, GameServer.Player.GetInt(a, "exp"));
            Assert.Equal(94, GameServer.Player.GetInt(a, "stamina"));
        }
    }

    // Hits shown over the units are the physical damage formula (attack x depth x defence rate x 0.9..1.1, x2 on a
    // critical): the hero (attack 60) on a goblin (defence 5, level 1): 60 x (1 - 5/(5+100+1x10)) -> 51..63, 103..126 doubled
    // (critical or the depth-2 active skill); a goblin (attack 20) on the hero (defence 20) -> 15..18, 30..37 on a critical.
    [Fact]
    public void HitsDealDamageByTheFormula()
    {
        using (var run = new GameRun())
        {
            Player(run, true);
            var cmds = Login.Concat(new[] { "click /Desktop/LevelInfoUI/UI/Combat", "wait 5" }).Concat(Enumerable.Repeat(new[] { "wait 0.5", "screen" }, 16).SelectMany(c => c));
            string o = run.Play(cmds.ToArray());
            int[] Hits(string unit) => o.Split('\n').Where(l => l.StartsWith("/Desktop/hudRoot/hud-" + unit + "/flow/")).Select(l => -int.Parse(l.Substring(l.LastIndexOf(':') + 2))).ToArray();
            int[] onHero = Hits("10001"), onGoblin = Hits("20001");
            Assert.NotEmpty(onHero);
            Assert.NotEmpty(onGoblin);
            Assert.All(onHero, d => Assert.True(d >= 15 && d <= 18 || d >= 30 && d <= 37, "hit on the hero: " + d));
            Assert.All(onGoblin, d => Assert.True(d >= 51 && d <= 63 || d >= 103 && d <= 126, "hit on a goblin: " + d));
        }
    }

    // Level 1002's ogre chief kills the team; level 1003's stone giant outlasts its 10 s limit. Both are a loss.
    [Theory]
    [InlineData("1002", 40, "1001")]
    [InlineData("1003", 25, "1001", "1002")]
    public void BattleIsLostWhenTheHeroesDieOrTimeRunsOut(string level, int seconds, params string[] passed)
    {
        using (var run = new GameRun())
        {
            var a = Player(run, true, passed);
            string o = run.Play(Login.Concat(new[] { "click /Desktop/LevelInfoUI/UI/Combat", "wait " + seconds, "screen" }).ToArray());
            Assert.Contains("/Desktop/LevelCombatFailUI/UI/Result/Label: Defeat", o);
            Assert.DoesNotContain("LevelCombatSuccessUI", o);
            Assert.Null(GameServer.Player.GetPath(a, Level + level));
            Assert.Equal(10000, GameServer.Player.GetInt(a, "money"));
            Assert.Equal(100, GameServer.Player.GetInt(a, "stamina"));
        }
    }

    // The mage's stones drop in level 1002; following the item source there before 1001 is cleared is refused.
    [Fact]
    public void LockedLevelIsRefusedWithTheGamesMessage()
    {
        using (var run = new GameRun())
        {
            var a = Player(run, false);
            string o = run.Play(Login.Take(9).Concat(new[] { "click /Desktop/MainUI/UI/Hero", "wait 1",
                "click /Desktop/HeroListUI/UI/XScrollView/heroListWidget/OtherHeroList/10002/vb", "wait 1",
                "click /Desktop/HeroIntroUI/UI/gather_method", "wait 1", "click /Desktop/ItemOutputUI/UI/DropLevelList/0", "wait 1", "screen" }).ToArray());
            Assert.Contains("/Desktop/ItemOutputUI/UI/DropLevelList/0/LevelInfo: Forest Road.Ogre Den", o);
            Assert.Contains("/Desktop/AutoHiddenMessageUI/UI/Label: This level is locked. Clear the level before it first.", o);
            Assert.DoesNotContain("LevelInfoUI", o);
            Assert.Null(GameServer.Player.GetPath(a, Level + "1002"));
        }
    }

    // A 3-star level swept once for a ticket, then ten times for diamonds (no ticket left): each sweep costs the level's stamina and gives
    // its money, exp (165: a level up, with its stamina) and drops (level 1002: the mage's stone), listed sweep by sweep.
    [Fact]
    public void LevelIsSweptOnceForATicketThenTenTimesForDiamonds()
    {
        using (var run = new GameRun())
        {
            var a = Player(run, true, "1001", "1002");
            GameServer.Player.SetPath(a, Level + "1002.star_level", 3);
            GameServer.Player.SetPath(a, "items.9001", JsonNode.Parse("{\"uid\":\"9001\",\"id\":\"5001\",\"count\":1}"));
            string o = run.Play(Login.Concat(new[] { "click /Desktop/DungeonUI/UI/Scroll/LevelList/1/level", "wait 1", "click /Desktop/LevelInfoUI/UI/SweepsInfo/Sweeps", "wait 5", "screen",
                "click /Desktop/SweepsLevelRewardUI/UI/Close", "click /Desktop/LevelInfoUI/UI/SweepsInfo/MultiSweeps", "wait 1", "click /Desktop/MessageBox/UI/btnList/0", "wait 15", "screen" }).ToArray());
            string once = o.Substring(0, o.IndexOf("/Desktop/SweepsLevelRewardUI/UI/Close:"));
            Assert.Contains("/Desktop/SweepsLevelRewardUI/UI/Scroll/RewardList/0/ItemList/0/vb: [button]", once);
            Assert.DoesNotContain("RewardList/1/", once);
            Assert.Contains("/Desktop/SweepsLevelRewardUI/UI/Scroll/RewardList/9/ItemList/0/vb: [button]", o);
            Assert.Equal(0, GameServer.Player.ItemCount(a, "5001"));
            Assert.Equal(11, GameServer.Player.ItemCount(a, "6002"));
            Assert.Equal(490, GameServer.Player.GetInt(a, "diamond"));
            Assert.Equal(2, GameServer.Player.GetInt(a, "level"));
            Assert.Equal(100 - 11 * 6 + 10, GameServer.Player.GetInt(a, "stamina"));
            Assert.Equal(10000 + 11 * 150, GameServer.Player.GetInt(a, "money"));
            Assert.DoesNotContain("Exception", run.Errors);
        }
    }

    // Level 1003 is a boss level of 3 attempts a day; with them used, VIP 1 buys them back once for buy_resource's 20 diamonds.
    [Fact]
    public void BossLevelAttemptsAreBoughtBack()
    {
        using (var run = new GameRun())
        {
            var a = Player(run, true, "1001", "1002");
            a["vip_level"] = 1;
            GameServer.Player.SetPath(a, Level + "1003", new JsonObject { ["cur_times"] = 3, ["cur_times_reset_time"] = GameServer.Player.Now() });
            string o = run.Play(Login.Concat(new[] { "screen", "click /Desktop/LevelInfoUI/UI/ChallengeTimes/BuyTimes", "wait 1", "screen", "click /Desktop/MessageBox/UI/btnList/0", "wait 1", "screen" }).ToArray());
            Assert.Contains("/Desktop/LevelInfoUI/UI/ChallengeTimes/Value: 0/3", o);
            Assert.Contains("/Desktop/LevelInfoUI/UI/ChallengeTimes/Value: 3/3", o.Substring(o.IndexOf("/Desktop/MessageBox")));
            Assert.Equal(480, GameServer.Player.GetInt(a, "diamond"));
            Assert.Equal(0, GameServer.Player.GetInt(a, Level + "1003.cur_times"));
            Assert.Equal(1, GameServer.Player.GetInt(a, Level + "1003.reset_times"));
        }
    }

    // Area 1 holds 9 stars; with 5, the first chest (3 stars) opens for its rewards, the second (6) shows what it holds instead,
    // and the opened one shows its rewards again without opening twice.
    [Fact]
    public void AreaStarChestOpensOnceWhenTheAreaHasItsStars()
    {
        using (var run = new GameRun())
        {
            var a = Player(run, false, "1001", "1002");
            GameServer.Player.SetPath(a, Level + "1001.star_level", 3);
            GameServer.Player.SetPath(a, Level + "1002.star_level", 2);
            string o = run.Play(GameRun.Login.Concat(new[] { "click /zhucheng_logic/mainline", "wait 2", "click /Desktop/MainlineUI/UI/BoxList/Box0", "wait 1", "screen",
                "click /Desktop/AreaStarBoxRewardUI/ScreenModalShade", "wait 1", "click /Desktop/MainlineUI/UI/BoxList/Box1", "wait 1", "screen",
                "click /Desktop/MainlineAreaBoxRewardsUI/ScreenModalShade", "wait 1", "click /Desktop/MainlineUI/UI/BoxList/Box0", "wait 1", "screen" }).ToArray());
            Assert.Contains("/Desktop/AreaStarBoxRewardUI/UI/Layout/XLayout/XLayout/money_count/count: X 500", o);
            Assert.Contains("/Desktop/AreaStarBoxRewardUI/UI/ItemList/1: [button]", o);
            Assert.Contains("/Desktop/MainlineAreaBoxRewardsUI/UI/Money/Label: X 1000", o);
            Assert.Contains("/Desktop/MainlineAreaBoxRewardsUI/UI/Money/Label: X 500", o);
            Assert.Equal(10500, GameServer.Player.GetInt(a, "money"));
            Assert.Equal(2, GameServer.Player.ItemCount(a, "5001"));
            Assert.True(GameServer.Player.IsTrue(GameServer.Player.GetPath(a, "mainline.areas.1.open_star_box_1")));
            Assert.Null(GameServer.Player.GetPath(a, "mainline.areas.1.open_star_box_2"));
            Assert.DoesNotContain("Exception", run.Errors);
        }
    }
}
