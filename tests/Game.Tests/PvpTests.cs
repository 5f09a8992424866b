using System.Linq;
using System.Text.Json.Nodes;
using GameServer;
using Xunit;

// PvP modes: the arena (ArenaEntryUI -> ArenaUI -> match -> a fight in state arena -> ArenaRewardUI), WML leagues and TWM,
// with the server's pvp routes; the opponents are the other players' defense teams, fought on the engine stand-in.
public class PvpTests
{
    static readonly string[] Login = GameRun.Login;

    // A player (level 5 unless given) whose starting hero has the given level.
    static JsonObject Player(GameRun run, int heroLevel, int level = 5)
    {
        var a = run.Server.Player.AddAccount("player", "123456", "sy", true).Actor;
        a["level"] = level;
        ((JsonObject)((JsonObject)a["hero"]).First().Value)["level"] = heroLevel;
        return a;
    }

    static string[] Cmds(params string[] c) => Login.Concat(c).ToArray();

    static readonly string[] ToArena = { "click /zhucheng_logic/arena", "wait 3", "click /Desktop/ArenaEntryUI/UI/arena/join", "wait 1" };
    const string Opp = "/Desktop/ArenaUI/UI/opponent_list/";

    // Match, fight the nearest-level opponent with the starting hero, win: the reward screen, the stars, the streak, the rank and its
    // diamonds on the server, then the report and the ranking.
    [Fact]
    public void ArenaChallengeIsWonAndTheServerRecordsStarsRankAndReport()
    {
        using (var run = new GameRun())
        {
            var a = Player(run, 30);
            string o = run.Play(Cmds(ToArena.Concat(new[] { "click /Desktop/ArenaUI/UI/match", "wait 1", "screen", "click " + Opp + "0/start_area/start", "wait 1",
                "click /Desktop/AdjustTeamUI/UI/heros_panel/MyHeroList/0/vb", "click /Desktop/AdjustTeamUI/UI/GoNext", "wait 6", "screen", "wait 24", "screen",
                "click /Desktop/ArenaRankPromptUI/UI/Close", "click /Desktop/ArenaRewardUI/UI/FuncBtns/Back", "wait 5", "click /Desktop/ArenaUI/UI/report", "wait 1", "screen",
                "click /Desktop/ArenaReportUI/UI/Close", "click /Desktop/ArenaUI/UI/rank", "wait 1", "screen" }).ToArray()));
            Assert.Contains(Opp + "0/name: Roderick", o);
            Assert.Contains(Opp + "0/start_area/points:  X 1", o);
            Assert.Contains("/Desktop/CombatUI/UI/arena_info/b_player/actor_name: Roderick", o);
            Assert.Contains("/Desktop/ArenaRewardUI/UI/Result/Success: Victory!", o);
            Assert.Contains("/Desktop/ArenaRewardUI/UI/Content/Nobility/AddMedal/Value: + 1", o);
            Assert.Contains("/Desktop/ArenaRankPromptUI/UI/Diamonds: 172", o);
            Assert.Contains("/Desktop/ArenaReportUI/UI/report_list/0/name: Roderick", o);
            Assert.Contains("/Desktop/ArenaRankUI/UI/rank_list/0/name: player", o);
            Assert.Contains("/Desktop/ArenaUI/UI/rank_desc: Ahead of 85% of players", o);
            Assert.Equal(1, GameServer.Player.GetInt(a, "arena.stars"));
            Assert.Equal(1, GameServer.Player.GetInt(a, "arena.consec_wins"));
            Assert.Equal(4, GameServer.Player.GetInt(a, "arena.challenge_times"));
            Assert.Equal(1, GameServer.Player.GetInt(a, "arena.rank"));
            Assert.Equal(500 + 172, GameServer.Player.GetInt(a, "diamond"));
        }
    }

    // No free match left: a match costs arena_match_cost diamonds; no challenge left: the fight offers to buy more, which 55 - 10
    // diamonds cannot pay (the game's message, nothing bought); the rules screen lists the weekly rank rewards.
    [Fact]
    public void PaidMatchAndTooFewDiamondsToBuyChallenges()
    {
        using (var run = new GameRun())
        {
            var a = Player(run, 30);
            GameServer.Player.SetPath(a, "arena.match_times", 0);
            GameServer.Player.SetPath(a, "arena.challenge_times", 0);
            a["diamond"] = 55;
            string o = run.Play(Cmds(ToArena.Concat(new[] { "click /Desktop/ArenaUI/UI/match", "wait 1", "screen", "click /Desktop/MessageBox/UI/btnList/0", "wait 1",
                "click " + Opp + "0/start_area/start", "wait 1", "screen", "click /Desktop/MessageBox/UI/btnList/0", "wait 1", "screen",
                "click /Desktop/ArenaUI/UI/rule", "wait 1", "screen" }).ToArray()));
            Assert.Contains("/Desktop/MessageBox/UI/Message: No free matches left. Spend 10 diamonds to match?", o);
            Assert.Contains(Opp + "2/name: Tamsin", o);
            Assert.Contains("/Desktop/MessageBox/UI/Message: Spend 50 diamonds for 5 more challenges? (bought 0 times today)", o);
            Assert.Contains("/Desktop/AutoHiddenMessageUI/UI/Label: Not enough diamonds.", o);
            Assert.Contains("/Desktop/ArenaRuleUI/UI/reward_list/1/RankNo: No.2-No.10", o);
            Assert.Equal(45, GameServer.Player.GetInt(a, "diamond"));
            Assert.Equal(0, GameServer.Player.GetInt(a, "arena.challenge_times"));
            Assert.Equal(0, GameServer.Player.GetInt(a, "vip.buy_arena_times"));
        }
    }

    // WML: the contract (a shard bought for 100 gold; signing without a defense team is refused with the game's message), the main
    // screen's targets, the fight against a target's defense team in state wml, the win that takes the target's shards and a draw,
    // the draw (the second prize box: 2000 gold), the shards screen, the shard ranking (Wilhelmina's two shards are gone), the record;
    // the defense team's power on the main screen (level 30 hero: 300), then with a level 10 hero added by a team change (400).
    // With PvE offered (VIP 99), the PvE box confirmed in the dialog and then cleared again signs the contract in pvp.
    [Fact]
    public void WmlContractClearedPveBoxSignsInPvp()
    {
        using (var run = new GameRun())
        {
            var a = Player(run, 30, 20);
            a["vip_level"] = 99;
            const string C = "/Desktop/WmlContractUI/UI/";
            run.Play(Cmds("click /zhucheng_logic/arena", "wait 3", "click /Desktop/ArenaEntryUI/UI/wangming/join", "wait 1",
                "click " + C + "XScrollView/pveMode/checkBox", "wait 1", "click /Desktop/MessageBox/UI/btnList/0", "wait 1", "click " + C + "XScrollView/pveMode/checkBox",
                "click " + C + "XScrollView/fragmentsPanel/fragments/0/vb", "click " + C + "XScrollView/defense_team/setTeam", "wait 1",
                "click /Desktop/AdjustTeamUI/UI/heros_panel/MyHeroList/0/vb", "click /Desktop/AdjustTeamUI/UI/OK", "wait 1", "click " + C + "agree", "wait 1"));
            Assert.True(GameServer.Player.IsTrue(GameServer.Player.GetPath(a, "wml.is_sign")));
            Assert.Equal("pvp", GameServer.Player.GetStr(a, "wml.mode"));
        }
    }

    [Fact]
    public void WmlContractIsSignedAndAHuntedTargetsShardsAreTaken()
    {
        using (var run = new GameRun())
        {
            var a = Player(run, 30, 20);
            var h2 = run.Server.Player.NewHero("h2", "125");
            h2["level"] = 10;
            ((JsonObject)a["hero"])["h2"] = h2;
            const string C = "/Desktop/WmlContractUI/UI/", M = "/Desktop/WmlMainUI/UI/";
            string o = run.Play(Cmds("click /zhucheng_logic/arena", "wait 3", "click /Desktop/ArenaEntryUI/UI/wangming/join", "wait 1",
                "click " + C + "XScrollView/fragmentsPanel/fragments/0/vb", "click " + C + "agree", "wait 1", "screen",
                "click " + C + "XScrollView/defense_team/setTeam", "wait 1", "click /Desktop/AdjustTeamUI/UI/heros_panel/MyHeroList/0/vb", "click /Desktop/AdjustTeamUI/UI/OK", "wait 1",
                "click " + C + "agree", "wait 1", "screen", "click " + M + "traceTargets/target_1", "wait 1", "screen",
                "click /Desktop/WmlTargetDetailUI/UI/teamList/0/combat", "wait 1", "click /Desktop/AdjustTeamUI/UI/OK", "wait 30", "screen",
                "click /Desktop/WmlCombatSuccessUI/UI/Close", "wait 5", "click " + M + "doLottery", "wait 1", "screen", "click /Desktop/WmlLotteryResultUI/UI/Close",
                "click " + M + "info/fragments", "wait 1", "screen", "click /Desktop/WmlFragmentsUI/UI/Close", "click " + M + "rankBtn", "wait 1",
                "click /Desktop/WmlRankUI/UI/category/yijie_fragments", "wait 1", "screen", "click /Desktop/WmlRankUI/UI/Close", "click " + M + "reportBtn", "wait 1", "screen",
                "click /Desktop/WmlRecordUI/UI/Close", "click " + M + "defense_team/changeTeam", "wait 1", "click /Desktop/AdjustTeamUI/UI/heros_panel/MyHeroList/1/vb", "click /Desktop/AdjustTeamUI/UI/OK", "wait 1", "screen"));
            Assert.Contains(C + "XScrollView/fragmentsPanel/fragments_count: 1/3", o);
            Assert.Contains("/Desktop/AutoHiddenMessageUI/UI/Label: Choose a defense team first.", o);
            Assert.Contains(M + "info/wml_power: 100/100", o);
            Assert.Contains(M + "defense_team/combatPower: 300", o);
            Assert.Contains(M + "defense_team/combatPower: 400", o);
            Assert.Contains(M + "traceTargets/target_1/info/time: Wilhelmina(Kingdom of Dawn)(00:59:5", o);
            Assert.Contains("/Desktop/WmlTargetDetailUI/UI/teamList/0/level: 18~22", o);
            Assert.Contains("/Desktop/WmlCombatSuccessUI/UI/WmTwAdd/Label: Hunt score 0 -> 20 (+20)", o);
            Assert.Contains("/Desktop/WmlCombatSuccessUI/UI/Fragments/1", o);
            Assert.Contains("/Desktop/WmlCombatSuccessUI/UI/lotteryTimes/Label: Draws +1", o);
            Assert.Contains(M + "lottery/num_2_money: 2K(2)", o);
            Assert.Contains("/Desktop/WmlLotteryResultUI/UI/Rewards/0/lottery_no: Prize 2", o);
            Assert.Contains("/Desktop/WmlFragmentsUI/UI/Tip: 3 shards", o);
            Assert.Contains("/Desktop/WmlRankUI/UI/panel/RankList/0/fragments_count/Label:  X 3", o);
            Assert.Contains("/Desktop/WmlRankUI/UI/panel/RankList/1/name: Bertram", o);
            Assert.Contains("/Desktop/WmlRecordUI/UI/report_panel/reports/0/desc: You beat Wilhelmina (Kingdom of Dawn) and took 2 shards", o);
            Assert.Equal(10000 - 100 + 2000, GameServer.Player.GetInt(a, "money"));
            Assert.Equal(90, GameServer.Player.GetInt(a, "wml_power"));
            Assert.Equal(1 + 2, GameServer.Player.GetInt(a, "wml.fragments.8001"));
            Assert.Equal(0, GameServer.Player.GetInt(a, "wml.lottery_times"));
            Assert.Equal("in_cd", GameServer.Player.GetStr(a, "wml.targets_info.1.state"));
        }
    }

    // TWM: the entry's assess button -> AssessTwUI with the score range of the heroes' power -> assess: the score (1000: one level-100
    // hero), the rank among all players (5th, above two of the six others: 2 x twm_rank_diamond); then TwmUI, a match, and a challenge
    // won in state twm that takes a tenth of the opponent's score.
    [Fact]
    public void TwmScoreIsAssessedAndAChallengeIsWon()
    {
        using (var run = new GameRun())
        {
            var a = Player(run, 100, 15);
            GameServer.Player.SetPath(a, "arena.nobility", 2);
            string o = run.Play(Cmds("click /zhucheng_logic/arena", "wait 3", "click /Desktop/ArenaEntryUI/UI/twm/join", "wait 1", "screen",
                "click /Desktop/AssessTwUI/UI/assess", "wait 1", "screen", "click /Desktop/TwmRankPromptUI/UI/Close", "click /Desktop/ArenaEntryUI/UI/twm/join", "wait 1",
                "click /Desktop/TwmUI/UI/match", "wait 1", "screen", "click /Desktop/TwmUI/UI/opponent_list/0/challenge", "wait 1",
                "click /Desktop/AdjustTeamUI/UI/heros_panel/MyHeroList/0/vb", "click /Desktop/AdjustTeamUI/UI/GoNext", "wait 30", "screen",
                "click /Desktop/TwmRewardUI/UI/Back", "wait 5", "click /Desktop/TwmUI/UI/report", "wait 1", "screen", "click /Desktop/TwmReportUI/UI/Close",
                "click /Desktop/TwmUI/UI/rank", "wait 1", "click /Desktop/TwmRankUI/UI/rank_list/0", "wait 1", "screen"));
            Assert.Contains("/Desktop/TwmReportUI/UI/report_list/0/desc: You beat Tamsin: score 1000 -> 1.1K, rank 5 -> 5", o);
            Assert.Contains("/Desktop/TwmRankUI/UI/rank_list/4/name: player", o);
            Assert.Contains("/Desktop/SimpleHeroListUI/UI/hero_list/0/Text/RbLbl: 20", o);
            Assert.Contains("/Desktop/AssessTwUI/UI/assessed_tw: 900~1.1K", o);
            Assert.Contains("/Desktop/TwmRankPromptUI/UI/Current: 5", o);
            Assert.Contains("/Desktop/TwmRankPromptUI/UI/UpValue: 2", o);
            Assert.Contains("/Desktop/TwmRankPromptUI/UI/Diamonds: 10", o);
            Assert.Contains("/Desktop/ArenaEntryUI/UI/twm/detail_area/joined/rank/val: 5", o);
            Assert.Contains("/Desktop/TwmUI/UI/opponent_list/0/name: Tamsin", o);
            Assert.Contains("/Desktop/CombatUI/UI/arena_info/b_player/actor_name: Tamsin", o);
            Assert.Contains("/Desktop/TwmRewardUI/UI/tw_area/cur_val: 1.1K", o);
            Assert.Equal(1000 + 1200 / 10, GameServer.Player.GetInt(a, "twm.tw"));
            Assert.Equal(4, GameServer.Player.GetInt(a, "twm.challenge_times"));
            Assert.Equal(500 + 10, GameServer.Player.GetInt(a, "diamond"));
        }
    }

    // A lost TWM challenge starts a cooldown: a challenge then is refused with the game's message until the cooldown is bought
    // off for twm_reset_challenge_cd_cost diamonds. TwmUI goes back to ArenaEntryUI.
    [Fact]
    public void TwmChallengeInCooldownIsRefusedUntilTheCooldownIsBoughtOff()
    {
        using (var run = new GameRun())
        {
            var a = Player(run, 100, 15);
            GameServer.Player.SetPath(a, "arena.nobility", 2);
            GameServer.Player.SetPath(a, "twm.tw", 1000);
            GameServer.Player.SetPath(a, "twm.challenge_times", 5);
            GameServer.Player.SetPath(a, "twm.challenge_cd", System.DateTime.Now.AddMinutes(10).ToString("yyyy-MM-dd HH:mm:ss"));
            string o = run.Play(Cmds("click /zhucheng_logic/arena", "wait 3", "click /Desktop/ArenaEntryUI/UI/twm/join", "wait 1", "click /Desktop/TwmUI/UI/match", "wait 1",
                "click /Desktop/TwmUI/UI/opponent_list/0/challenge", "wait 1", "screen", "click /Desktop/TwmUI/UI/in_cd/clear_cd", "wait 1", "screen",
                "click /Desktop/MessageBox/UI/btnList/0", "wait 1", "screen", "click /Desktop/TwmUI/UI/BackToLastUI", "wait 1", "screen"));
            string back = o.Substring(o.LastIndexOf("ok\n/Desktop"));
            Assert.Contains("/Desktop/ArenaEntryUI/UI/twm/join: [button]", back);
            Assert.DoesNotContain("/Desktop/TwmUI/", back);
            Assert.Contains("/Desktop/AutoHiddenMessageUI/UI/Label: Still cooling down.", o);
            Assert.Contains("/Desktop/MessageBox/UI/Message: Spend 20 diamonds to end the cooldown?", o);
            Assert.Contains("/Desktop/AutoHiddenMessageUI/UI/Label: Cooldown cleared.", o);
            Assert.DoesNotContain("AdjustTeamUI", o);
            Assert.Equal(500 - 20, GameServer.Player.GetInt(a, "diamond"));
        }
    }

    // A hunt with too little hunting power offers to refill it, which 10 diamonds cannot pay: the game's message, no fight.
    // WmlMainUI goes back to ArenaEntryUI.
    [Fact]
    public void WmlFightWithoutHuntingPowerOffersARefillTooDearForThePlayer()
    {
        using (var run = new GameRun())
        {
            var a = Player(run, 30, 20);
            string hero = ((JsonObject)a["hero"]).First().Key;
            a["wml"] = new JsonObject { ["is_sign"] = true, ["fragments"] = new JsonObject { ["8001"] = 1 }, ["defense_team"] = new JsonObject { [hero] = new JsonObject() },
                ["team"] = new JsonObject { [hero] = new JsonObject() }, ["wm_tw_rank"] = -1, ["yj_fragment_rank"] = -1 };
            a["wml_power"] = 5;
            a["diamond"] = 10;
            string o = run.Play(Cmds("click /zhucheng_logic/arena", "wait 3", "click /Desktop/ArenaEntryUI/UI/wangming/join", "wait 1",
                "click /Desktop/WmlMainUI/UI/traceTargets/target_1", "wait 1", "click /Desktop/WmlTargetDetailUI/UI/teamList/0/combat", "wait 1",
                "click /Desktop/AdjustTeamUI/UI/OK", "wait 1", "screen", "click /Desktop/MessageBox/UI/btnList/0", "wait 1", "screen",
                "click /Desktop/WmlMainUI/UI/BackToLastUI", "wait 1", "screen"));
            string back = o.Substring(o.LastIndexOf("ok\n/Desktop"));
            Assert.Contains("/Desktop/ArenaEntryUI/UI/wangming/join: [button]", back);
            Assert.DoesNotContain("/Desktop/WmlMainUI/", back);
            Assert.Contains("/Desktop/MessageBox/UI/Message: Spend 50 diamonds to refill 95 hunting power? (bought 0 times today)", o);
            Assert.Contains("/Desktop/AutoHiddenMessageUI/UI/Label: Not enough diamonds.", o);
            Assert.DoesNotContain("CombatUI", o);
            Assert.Equal(5, GameServer.Player.GetInt(a, "wml_power"));
            Assert.Equal("normal", GameServer.Player.GetStr(a, "wml.targets_info.1.state"));
        }
    }
    // WML leagues at the first sync of a signed player: Tamsin (hunting the same target) asks to join a league, which is agreed and shows in
    // WmlLeaguesUI; Isolde beats the weak defense hero and takes the 3 shards: the record gives hunting power back and a revenge, a target
    // fought in state wml with the strong hero that takes the shards back.
    [Fact]
    public void WmlLeagueIsAgreedAndARaidIsRevenged()
    {
        using (var run = new GameRun())
        {
            var a = Player(run, 30, 20);
            var heroes = (JsonObject)a["hero"];
            string strong = heroes.First().Key, weak = run.Server.Player.NewUid();
            heroes[weak] = heroes[strong].DeepClone();
            heroes[weak]["uid"] = weak;
            heroes[weak]["level"] = 1;
            a["wml"] = new JsonObject { ["is_sign"] = true, ["fragments"] = new JsonObject { ["8001"] = 3 }, ["defense_team"] = new JsonObject { [weak] = new JsonObject() },
                ["team"] = new JsonObject { [strong] = new JsonObject() }, ["wm_tw_rank"] = -1, ["yj_fragment_rank"] = -1 };
            a["wml_power"] = 50;
            const string M = "/Desktop/WmlMainUI/UI/", R = "/Desktop/WmlRecordUI/UI/";
            string o = run.Play(Cmds("click /zhucheng_logic/arena", "wait 3", "click /Desktop/ArenaEntryUI/UI/wangming/join", "wait 1", "click " + M + "reportBtn", "wait 1", "screen",
                "click " + R + "report_panel/reports/0/wmlPower", "wait 1", "click " + R + "report_panel/reports/0/revenge", "wait 1", "screen",
                "click " + R + "category/in_league", "wait 1", "screen", "click " + R + "in_league_panel/leagues/0/agree", "wait 1", "screen", "click " + R + "Close",
                "click " + M + "defense_team/league", "wait 1", "screen", "click /Desktop/WmlLeaguesUI/UI/Close", "click " + M + "traceTargets/target_revenge_id", "wait 1",
                "click /Desktop/WmlTargetDetailUI/UI/teamList/0/combat", "wait 1", "click /Desktop/AdjustTeamUI/UI/OK", "wait 30", "screen"));
            Assert.Contains(R + "report_panel/reports/0/desc: Isolde (Kingdom of Dawn) beat you and took 3 shards", o);
            Assert.Contains("/Desktop/AutoHiddenMessageUI/UI/Label: Now hunting your attacker.", o);
            Assert.Contains(R + "in_league_panel/leagues/0/desc: Tamsin asks you to join a league", o);
            Assert.Contains("/Desktop/AutoHiddenMessageUI/UI/Label: You are in a league now.", o);
            Assert.Contains("/Desktop/WmlLeaguesUI/UI/teamList/0/name: Tamsin", o);
            Assert.Contains("/Desktop/WmlCombatSuccessUI/UI/Fragments/1", o);
            Assert.Equal(50 + 5 - 10, GameServer.Player.GetInt(a, "wml_power"));
            Assert.Equal(3, GameServer.Player.GetInt(a, "wml.fragments.8001"));
            Assert.NotNull(GameServer.Player.GetPath(a, "wml.leagues." + GameServer.Player.GetStr(run.Server.Others()[2].Actor, "uid")));
            Assert.Empty((JsonObject)GameServer.Player.GetPath(a, "wml.leagues_request"));
        }
    }
}
