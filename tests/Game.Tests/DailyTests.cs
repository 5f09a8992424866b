/*
 * Each test starts a GameRun, with a game server in this process and the host as its own process,
 * then gives a fresh account some state and drives the host through the shared login and then its
 * own clicks, waits and "screen" dumps. It then checks both the printed screen text and the
 * server's saved state. The actor is changed before Play, so that state is in place when the
 * scripted login runs. Every run sits in a using block, so its server stops and its temp folder is
 * deleted even when an assert fails.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using GameServer;
using Xunit;

// Daily play and the player's own screens: sign-in, daily tasks, achievements, guides, handbook, settings.
public class DailyTests
{
    /// <summary>
    /// Every Play below starts with these commands, so each test's own commands begin on MainUI as
    /// "player".
    /// </summary>
    static readonly string[] Login = GameRun.Login;

    /// <summary>
    /// The name and password match what the Login commands type. The returned Actor is the live
    /// server object, and tests edit its fields directly.
    /// </summary>
    static JsonObject NewPlayer(GameRun run) => run.Server.Player.AddAccount("player", "123456", "sy", true).Actor;

    /// <summary>
    /// The host prints the output of every "screen" command into one string, in order, so a test
    /// can assert on screens from several moments of the same run.
    /// </summary>
    static string Play(GameRun run, params string[] commands) => run.Play(Login.Concat(commands).ToArray());

    /// <summary>
    /// This is worked out again on each access, in the local time zone. It becomes each task's
    /// "day", so a seeded task counts as today's.
    /// </summary>
    static string Today => DateTime.Now.ToString("yyyy-MM-dd");

    /// <summary>
    /// Seeds one task under its type key with status "open". For example, Task("1102", "110201", 1)
    /// records step 110201 with progress 1, which the daily screen then shows as ready to take.
    /// </summary>
    static JsonObject Task(string type, string task, int value) =>
        new JsonObject { ["type"] = type, ["cur_task"] = task, ["value"] = value, ["status"] = "open", ["avail_times"] = 0, ["day"] = Today };

    /// <summary>
    /// Tests pass run.Server.State, so this counts what the server holds after the host has quit.
    /// </summary>
    static int Count(JsonObject actor, string item) => Player.ItemCount(actor, item);

    [Fact]
    public void SignInTodayGivesTheDaysRewardAndASecondTapOnlyShowsTheTip()
    {
        using (var run = new GameRun())
        {
            NewPlayer(run);
            // Day 0 is tapped twice. The first tap gives the reward, and the second only shows the
            // tip. The box is tapped on the first day, so it only shows the three-days message.
            string o = Play(run, "click /Desktop/MainUI/UI/SignIn", "wait 1", "click /Desktop/SignInUI/UI/ItemList/0", "wait 1", "screen",
                "click /Desktop/SignInRewardsUI/UI/Close", "click /Desktop/SignInUI/UI/ItemList/0", "wait 1", "screen",
                "click /Desktop/SignInUI/UI/box", "wait 1", "screen");
            Assert.Contains("/Desktop/SignInRewardsUI/UI/Rewards/XLayout/signin_item_name_count/name: Stamina Potion", o);
            Assert.Contains("signin_item_name_count/value: X 2", o);
            Assert.Contains("/Desktop/SignInTipUI/UI/item/tip: Sign in on day 1 to get it", o);
            Assert.Contains("/Desktop/AutoHiddenMessageUI/UI/Label: Sign in 3 days in a row to open this box", o);
            // A count of 1 and two potions (item 2002) prove that the second tap gave nothing
            // more.
            Assert.Equal(1, Player.GetInt(run.Server.State, "signin.signin_count"));
            Assert.Equal(2, Count(run.Server.State, "2002"));
        }
    }

    [Fact]
    public void ThirdDayInARowGivesTheVipSignInAndTheConsecutiveBox()
    {
        // The sign-in calendar restarts each month: on the 1st there is no yesterday to continue from.
        if (DateTime.Now.Day == 1) return;
        using (var run = new GameRun())
        {
            var a = NewPlayer(run);
            // The last sign-in was 25 hours ago with a run of 2, so today continues the run. That
            // makes this the third day in a row, and VIP level 1 turns on the VIP rewards.
            a["vip_level"] = 1;
            a["signin"] = new JsonObject { ["signin_time"] = DateTime.Now.AddHours(-25).ToString("yyyy-MM-dd HH:mm:ss"), ["signin_count"] = 1, ["consec_signin_count"] = 2 };
            string o = Play(run, "click /Desktop/MainUI/UI/SignIn", "wait 1", "click /Desktop/SignInUI/UI/ItemList/1", "wait 1",
                "click /Desktop/SignInRewardsUI/UI/Close", "click /Desktop/SignInUI/UI/ItemList/1", "wait 1", "screen",
                "click /Desktop/SignInRewardsUI/UI/Close", "click /Desktop/SignInUI/UI/box", "wait 1", "screen");
            Assert.Contains("/Desktop/SignInRewardsUI/UI/Rewards/XLayout/label: VIP sign-in rewards", o);
            Assert.Contains("/Desktop/ConsecSignInRewardsUI/UI/Rewards/XLayout/signin_item_name_count/name: Gold Chest", o);
            Assert.Equal(2, Player.GetInt(run.Server.State, "signin.signin_count"));
            // Opening the consecutive box resets the run to 0, while the total sign-in count goes
            // on from 1 to 2.
            Assert.Equal(0, Player.GetInt(run.Server.State, "signin.consec_signin_count"));
            Assert.Equal(6, Count(run.Server.State, "2001"));
            Assert.Equal(1, Count(run.Server.State, "2003"));
        }
    }

    [Fact]
    public void DailyTaskRewardIsTakenOnceItsTargetIsReached()
    {
        using (var run = new GameRun())
        {
            // Type 1102 at step 110201 with progress 1 has reached its target. Step 110101 is
            // never seeded and stays at 0.
            NewPlayer(run)["tasks"] = new JsonObject { ["1102"] = Task("1102", "110201", 1) };
            string o = Play(run, "click /Desktop/MainUI/UI/Daily", "wait 1", "screen", "click /Desktop/DailyTaskUI/UI/task_list/110201/action", "wait 1", "screen",
                "click /Desktop/DailyTaskUI/UI/task_list/110101/action", "wait 1", "screen");
            Assert.Contains("/Desktop/DailyTaskUI/UI/task_list/110201/action/Label: Take", o);
            Assert.Contains("/Desktop/DailyTaskUI/UI/task_list/110201/action/Label: Taken", o);
            // The unfinished task only leads to where it is done.
            Assert.Contains("/Desktop/DailyTaskUI/UI/task_list/110101/counter: 0/1", o);
            Assert.Contains("/Desktop/HeroListUI/", o);
            // The handbook test below treats 500 as a new account's diamonds, so this total means
            // the task added 20.
            Assert.Equal(520, Player.GetInt(run.Server.State, "diamond"));
            Assert.Equal(1, Count(run.Server.State, "2002"));
            // "over" marks the task as taken, so its button shows "Taken" and cannot pay out
            // twice.
            Assert.Equal("over", Player.GetStr(run.Server.State, "tasks.1102.status"));
        }
    }

    [Fact]
    public void AchievementExpLevelsUpAndTheNewFeatureGuideLeadsToIt()
    {
        using (var run = new GameRun())
        {
            // Achievement 2101 at step 210101 with progress 1 is ready to take. Taking it gives
            // enough exp to reach level 2, which opens daily tasks.
            NewPlayer(run)["tasks"] = new JsonObject { ["2101"] = Task("2101", "210101", 1) };
            // The two-second waits leave time for the level-up and new-feature screens. The guide
            // dialog is then tapped on to the click guide, whose button opens DailyTaskUI.
            string o = Play(run, "click /Desktop/MainUI/UI/Target", "wait 1", "click /Desktop/AchievementUI/UI/task_list/0/action", "wait 2", "screen",
                "click /Desktop/GuideDialogUI/UI/SayArea", "wait 1", "screen", "click /Desktop/GuideClickUI/UI/Btn", "wait 2", "screen");
            Assert.Contains("/Desktop/LevelUpUI/UI/ActorLevel/curValue: 2", o);
            Assert.Contains("/Desktop/NewFunctionUI/UI/Content/XLayout/FunctionInfoPanel/Name: Daily tasks", o);
            // The locked feature that opens soonest (Friends at 3), not the last one in config order (Explore at 8).
            Assert.Contains("Next: Friends at level 3", o);
            Assert.Contains("/Desktop/GuideDialogUI/UI/SayArea/Words: Daily tasks are open now!", o);
            Assert.Contains("/Desktop/GuideClickUI/UI/SayArea/Words: Tap Daily to see today's tasks.", o);
            Assert.Contains("/Desktop/DailyTaskUI/", o);
            // The chain goes on to its next target.
            Assert.Contains("/Desktop/AchievementUI/UI/task_list/0/counter: 1/3", o);
            Assert.Equal(2, Player.GetInt(run.Server.State, "level"));
            Assert.Equal(20, Player.GetInt(run.Server.State, "exp"));
            // The guide's flag is kept on the server, so this guide does not start again.
            Assert.True(Player.IsTrue(Player.GetPath(run.Server.State, "guide.daily_task_guide")));
        }
    }

    [Fact]
    public void HandbookGuideLeadsToTheExchangeAndIsNotShownAgain()
    {
        using (var run = new GameRun())
        {
            var items = (JsonObject)NewPlayer(run)["items"];
            // Two relic kinds (3001, 3002) are seeded with two of each. Kinds are counted, not
            // pieces, so the handbook shows 2 of 3.
            items["501"] = new JsonObject { ["uid"] = "501", ["id"] = "3001", ["count"] = 2 };
            items["502"] = new JsonObject { ["uid"] = "502", ["id"] = "3002", ["count"] = 2 };
            // There is no click to open the handbook, because the guide starts by itself after
            // login. The bronze exchange is done and closed first, and then the silver box's
            // exchange is tried.
            string o = Play(run, "wait 1", "screen", "click /Desktop/GuideDialogUI/UI/SayArea", "wait 1", "click /Desktop/GuideClickUI/UI/Btn", "wait 2",
                "click /Desktop/HandbookUI/UI/reward_2/take", "wait 1", "click /Desktop/ExchangeUI/UI/exchange", "wait 1", "click /Desktop/ExchangeUI/UI/Close",
                "click /Desktop/HandbookUI/UI/reward_1/take", "wait 1", "screen", "click /Desktop/ExchangeUI/UI/exchange", "wait 1", "screen");
            Assert.Contains("/Desktop/GuideDialogUI/UI/SayArea/Words: You have found enough relics to open a handbook box!", o);
            Assert.Contains("/Desktop/HandbookUI/UI/finding_progress/Label: 2/3", o);
            Assert.Contains("/Desktop/ExchangeUI/UI/name: Bronze box", o);
            // The silver box needs three kinds: its exchange did nothing.
            Assert.Equal(10500, Player.GetInt(run.Server.State, "money"));
            Assert.Equal(0, Player.GetInt(run.Server.State, "diamond") - 500);
            // One 3001 is left, so the bronze exchange used one of the two.
            Assert.Equal(1, Count(run.Server.State, "3001"));
            Assert.True(Player.IsTrue(Player.GetPath(run.Server.State, "guide.handbook_guide")));
            // This is a second host process against the same server state. MainUI shows without
            // GuideDialogUI because the guide flag was saved.
            o = Play(run, "wait 1", "screen");
            Assert.Contains("/Desktop/MainUI/", o);
            Assert.DoesNotContain("GuideDialogUI", o);
        }
    }

    [Fact]
    public void SettingsTurnSoundOffSwitchLanguageAndAskBeforeQuitting()
    {
        using (var run = new GameRun())
        {
            NewPlayer(run);
            // The quit prompt is turned down with button 1. Language 2 is confirmed with button 0,
            // and the host then returns to PlatformLoginUI. Only the password is typed at login,
            // and the later screens check the texts in the new language.
            string o = Play(run, "click /Desktop/MainUI/UI/portrait_area", "wait 1", "screen", "click /Desktop/ActorDetailUI/UI/account_area/exit_game", "wait 1", "screen",
                "click /Desktop/MessageBox/UI/btnList/1", "click /Desktop/MainUI/UI/portrait_area", "wait 1", "click /Desktop/ActorDetailUI/UI/category/setting", "wait 1",
                "click /Desktop/ActorDetailUI/UI/setting_area/sound_toggle", "click /Desktop/ActorDetailUI/UI/setting_area/lang_list/2", "wait 1", "screen",
                "click /Desktop/MessageBox/UI/btnList/0", "wait 3", "screen", "click /Desktop/PlatformLoginUI/UI/enter_game", "wait 2", "screen",
                "input /Desktop/LoginUI/UI/password 123456", "click /Desktop/LoginUI/UI/Login", "wait 5", "click /Desktop/MainUI/UI/Hero", "wait 1", "screen");
            Assert.Contains("/Desktop/ActorDetailUI/UI/account_area/name: player", o);
            Assert.Contains("/Desktop/MessageBox/UI/Message: Do you want to quit the game?", o);
            Assert.Contains("/Desktop/MessageBox/UI/Message: Switch the language to Tiếng Việt?", o);
            Assert.Contains("/Desktop/PlatformLoginUI/UI/enter_game/Label: Vào trò chơi", o);
            Assert.Contains("/Desktop/LoginUI/UI/Login/Label: Đăng nhập", o);
            Assert.Contains("/Desktop/HeroListUI/UI/HeroName: Chiến binh", o);
            Assert.Contains("/Desktop/HeroListUI/UI/FuncTab/Equip/Label: Hồn trang", o);
            Assert.Contains("/Desktop/SoulEquipCompoundUI/UI/SEquipCompoundPanel/PropInfo/PropLayout/XLayout/XLayout/lbl_lace/label: Đặc tính", o);
            // The settings are read from the host's data folder after the run, which shows that
            // sound and language were stored there.
            string prefs = System.IO.File.ReadAllText(System.IO.Path.Combine(run.Dir, "data", "PlayerPrefs.json"));
            Assert.Contains("\"sound_off\":1", prefs);
            Assert.Contains("\"Language\":\"Vietnamese\"", prefs);
        }
    }
}
