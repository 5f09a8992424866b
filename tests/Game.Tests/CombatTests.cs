using System.Linq;
using System.Text.Json.Nodes;
using GameServer;
using Xunit;

// Mainline battles: city building -> MainlineUI -> DungeonUI/LevelInfoUI -> team -> the fight on the
// engine stand-in -> the result screen, with the server's mainline routes; and the rules the fight rests on.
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
    public void MainlineLevelIsFoughtToAWinAndTheServerRecordsItsRewards()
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
            Assert.True(GameServer.Player.IsTrue(GameServer.Player.GetPath(a, Level + "1001.pass")));
            Assert.Equal(3, GameServer.Player.GetInt(a, Level + "1001.star_level"));
            Assert.Equal(10100, GameServer.Player.GetInt(a, "money"));
            Assert.Equal(94, GameServer.Player.GetInt(a, "stamina"));
            Assert.Equal(20, GameServer.Player.GetInt((JsonObject)((JsonObject)a["hero"]).First().Value, "exp"));
        }
    }

    // Stamina restored at login goes one point per actor_grow stamina_cd seconds (800 s: 90 -> 92); a win that takes the actor's exp
    // past need_exp (95 + 10 of 100) levels it up, and the level gives stamina_recover (10) that the level-up screen shows.
    [Fact]
    public void WinPastTheNeededExpLevelsTheActorUpWithItsStamina()
    {
        using (var run = new GameRun())
        {
            var a = Player(run, true);
            a["exp"] = 95;
            a["stamina"] = 90;
            a["property_cd"] = new JsonObject { ["stamina"] = new JsonObject { ["property"] = "stamina", ["max_value"] = 100, ["cd"] = 360,
                ["restore_time"] = System.DateTime.Now.AddSeconds(-800).ToString("yyyy-MM-dd HH:mm:ss"), ["full_state"] = false } };
            string o = run.Play(Login.Concat(new[] { "click /Desktop/LevelInfoUI/UI/Combat", "wait 45", "screen" }).ToArray());
            Assert.Contains("/Desktop/LevelUpUI/UI/ActorLevel/curValue: 2", o);
            Assert.Contains("/Desktop/LevelUpUI/UI/Stamina/lastValue: 86", o);
            Assert.Contains("/Desktop/LevelUpUI/UI/Stamina/curValue: 96", o);
            Assert.Equal(2, GameServer.Player.GetInt(a, "level"));
            Assert.Equal(5, GameServer.Player.GetInt(a, "exp"));
            Assert.Equal(96, GameServer.Player.GetInt(a, "stamina"));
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
}
