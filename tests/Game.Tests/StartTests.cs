/*
 * Plays the client's start-up path from launch to the city and checks it three ways: the screens
 * shown, the server's request log and errors the client reports. ToLogin goes through logo,
 * update, notice and platform login to the login dialog, and Login extends it with credentials and
 * a long wait in the city. Each test sets up the server, accounts, notice fields, www directory or
 * client config files before Play, because the client reads them while starting. ServerLog must
 * likewise be installed before Play to capture every line.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

// The start: logo, update, notice, platform login, the account dialog, enter world, the city's main screen.
public class StartTests
{
    /// <summary>
    /// The first screen, taken after 8 s of start-up, holds the update screen's text asserted
    /// below.
    /// </summary>
    static readonly string[] ToLogin = { "wait 8", "screen", "click /Desktop/NoticeUI/UI/ok", "wait 2", "click /Desktop/PlatformLoginUI/UI/enter_game", "wait 2" };
    /// <summary>
    /// The 15 s wait after Login covers entering the world, so the final screen shows the city's
    /// main screen.
    /// </summary>
    static readonly string[] Login = ToLogin.Concat(new[] { "input /Desktop/LoginUI/UI/username player", "input /Desktop/LoginUI/UI/password 123456",
        "click /Desktop/LoginUI/UI/Login", "wait 15", "screen" }).ToArray();

    // The server's log lines (one per route answered, client logs with their text).
    static List<string> ServerLog(GameRun run)
    {
        // The handler replaces run.Server.Log and appends every line to the list. The lock guards
        // the list against calls arriving concurrently from the server.
        var l = new List<string>();
        run.Server.Log = s => { lock (l) l.Add(s); };
        return l;
    }

    // The update brings a script bundle whose feature table overrides the Resources copy (arena opens at 3, not 5); in the city the sync routes repeat.
    [Fact]
    public void ReturningPlayerLogsInAndSeesTheCityMainScreen()
    {
        using (var run = new GameRun())
        {
            run.Server.Player.AddAccount("player", "123456", "sy", true);
            run.Server.NoticeTitle = "News";
            var log = ServerLog(run);
            // Files under this www directory are served to the client; the log shows its GET of
            // the script bundle.
            run.Server.WwwDir = Path.Combine(run.Dir, "www");
            var feature = JsonNode.Parse(File.ReadAllText(Path.Combine(GameRun.Res, "feature.json")));
            // Arena's limit_level becomes [3] in the served copy only, so the arena message proves
            // the bundle overrides Resources.
            feature["ArenaEntryUI"]["limit_level"] = new JsonArray(3);
            Directory.CreateDirectory(Path.Combine(run.Dir, "www", "bundles", "script"));
            File.WriteAllText(Path.Combine(run.Dir, "www", "bundles", "script", "feature.json"), feature.ToJsonString());
            // After login, arena is clicked, then 300 s pass so the repeated sync calls can be
            // counted.
            string o = run.Play(Login.Concat(new[] { "click /zhucheng_logic/arena", "wait 1", "screen", "wait 300" }).ToArray());
            Assert.Contains("/Desktop/UpdateUI/UI/core_version: 0.14.9", o);
            Assert.Contains("/Desktop/NoticeUI/UI/ok/Label: OK", o);
            Assert.Contains("/Desktop/MainUI/UI/portrait_area/name: player", o);
            Assert.Contains("/Desktop/MainUI/UI/portrait_area/level: Lv 1", o);
            // Resource bars are compared with the server's values, so they show server data.
            Assert.Contains("/Desktop/MainUI/UI/ResourceBar/MoneyBar/value: " + GameServer.Player.GetInt(run.Server.State, "money"), o);
            Assert.Contains("/Desktop/MainUI/UI/ResourceBar/DiamondBar/value: " + GameServer.Player.GetInt(run.Server.State, "diamond"), o);
            Assert.Contains("/Desktop/MainUI/UI/ResourceBar/StaminaBar/value: " + GameServer.Player.GetInt(run.Server.State, "stamina") + "/", o);
            Assert.Contains("/Desktop/AutoHiddenMessageUI/UI/Label: Arena opens at level 3", o);
            Assert.Contains("GET /Android/bundles/script", log);
            // Over the run, quickSync must answer more than five times and slowSync exactly twice;
            // the full log is the failure message.
            Assert.True(log.Count(l => l == "POST /sync/quickSync ok") > 5 && log.Count(l => l == "POST /sync/slowSync ok") == 2, string.Join("\n", log));
        }
    }

    [Fact]
    public void WrongPasswordAndEmptyUserNameShowTheMessageAndKeepTheDialog()
    {
        using (var run = new GameRun())
        {
            run.Server.Player.AddAccount("player", "123456", "sy", true);
            // Three attempts: a wrong password, then an empty user name with the right password,
            // then the user name alone, since the password field keeps 123456 and login succeeds.
            string o = run.Play(ToLogin.Concat(new[] { "input /Desktop/LoginUI/UI/username player", "input /Desktop/LoginUI/UI/password wrong",
                "click /Desktop/LoginUI/UI/Login", "wait 2", "screen", "input /Desktop/LoginUI/UI/username", "input /Desktop/LoginUI/UI/password 123456",
                "click /Desktop/LoginUI/UI/Login", "wait 2", "screen", "input /Desktop/LoginUI/UI/username player", "click /Desktop/LoginUI/UI/Login", "wait 15", "screen" }).ToArray());
            int wrong = o.IndexOf("/Desktop/AutoHiddenMessageUI/UI/Label: Wrong password.");
            int empty = o.IndexOf("/Desktop/AutoHiddenMessageUI/UI/Label: Please enter a user name.");
            // Both messages must appear, in this order.
            Assert.True(wrong > 0 && empty > wrong, o);
            // Before the wrong-password message, the password field shows the typed text.
            Assert.Contains("/Desktop/LoginUI/UI/password/Label: wrong", o.Substring(0, wrong));
            // Between the two messages the Login button is still on screen, so the dialog stayed
            // open.
            Assert.Contains("/Desktop/LoginUI/UI/Login: [button]", o.Substring(wrong, empty - wrong));
            Assert.Contains("/Desktop/MainUI/UI/portrait_area/name: player", o.Substring(empty));
        }
    }

    // A newer version the server does not force: the update prompt, Cancel goes on; the maintenance notice offers only "Exit game", which quits.
    [Fact]
    public void OptionalUpdateCanBeSkippedAndMaintenanceNoticeStopsBeforeLogin()
    {
        using (var run = new GameRun())
        {
            // A notice version above the client's core version, with maintenance status.
            run.Server.NoticeVersion = "0.15.0";
            run.Server.NoticeStatus = "maintenance";
            run.Server.NoticeTitle = "Maintenance";
            run.Server.NoticeContent = "Back at 10:00.";
            var log = ServerLog(run);
            // btnList/1 is the update prompt's Cancel; the notice's ok then reads "Exit game".
            string o = run.Play("wait 8", "screen", "click /Desktop/MessageBox/UI/btnList/1", "wait 1", "screen", "click /Desktop/NoticeUI/UI/ok", "wait 2", "screen");
            Assert.Contains("/Desktop/MessageBox/UI/Message: A new version of the game is out. Update now?", o);
            Assert.Contains("/Desktop/NoticeUI/UI/report_title: Maintenance", o);
            Assert.Contains("/Desktop/NoticeUI/UI/report: Back at 10:00.", o);
            Assert.Contains("/Desktop/NoticeUI/UI/ok/Label: Exit game", o);
            // Exit game quits the client, which is reported in run.Errors.
            Assert.Contains("quit.", run.Errors);
            Assert.DoesNotContain("PlatformLoginUI", o);
            // No POST reaches the server, so start-up stops before login.
            Assert.DoesNotContain(log, l => l.StartsWith("POST"));
        }
    }

    // With regions in server.json the game pings each and asks for one; Select without a choice is refused, a choice goes on to login.
    [Fact]
    public void RegionSelectPingsEachRegionAndTheChosenOneLeadsToLogin()
    {
        using (var run = new GameRun())
        {
            // The run's server.json gets two regions: East points at this test server, West at
            // port 1, where the test expects no answer.
            string sj = Path.Combine(run.Dir, "Resources", "server.json"), self = "http://127.0.0.1:" + run.Server.Port;
            var cfg = JsonNode.Parse(File.ReadAllText(sj));
            cfg["regions"] = new JsonArray(new JsonObject { ["name"] = "East", ["server_url"] = self, ["down_url"] = self },
                new JsonObject { ["name"] = "West", ["server_url"] = "http://127.0.0.1:1", ["down_url"] = "http://127.0.0.1:1" });
            File.WriteAllText(sj, cfg.ToJsonString());
            var log = ServerLog(run);
            // Select without a choice is refused, then row 0 (East) is chosen and selected.
            string o = run.Play("wait 8", "click /Desktop/RegionSelectUI/UI/select", "wait 1", "screen", "click /Desktop/RegionSelectUI/UI/region_list/0",
                "click /Desktop/RegionSelectUI/UI/select", "wait 3", "click /Desktop/NoticeUI/UI/ok", "wait 2", "screen");
            Assert.Contains("/Desktop/RegionSelectUI/UI/region_list/0/ping_grade: Fast", o);
            Assert.Contains("/Desktop/RegionSelectUI/UI/region_list/1/name: West", o);
            // West's failed ping shows "---".
            Assert.Contains("/Desktop/RegionSelectUI/UI/region_list/1/ping_val: ---", o);
            Assert.Contains("/Desktop/AutoHiddenMessageUI/UI/Label: Please select a server first.", o);
            Assert.Contains("GET /ping", log);
            // After the refusal and the East choice, the platform login screen appears.
            Assert.Contains("/Desktop/PlatformLoginUI/UI/enter_game", o.Substring(o.LastIndexOf("Please select a server first.")));
        }
    }

    // An arena rank the client's nobility table lacks: MainUI's update catches the error and the client sends it to /logMgr/writeClientLog.
    [Fact]
    public void CaughtExceptionIsSentToTheServersClientLog()
    {
        using (var run = new GameRun())
        {
            // An arena nobility of 99 is absent from the client's table, which triggers the caught
            // exception.
            run.Server.Player.AddAccount("player", "123456", "sy", true).Actor["arena"]["nobility"] = 99;
            var log = ServerLog(run);
            string o = run.Play(Login);
            Assert.Contains("/Desktop/MainUI/UI/portrait_area/name: player", o);
            // Login still reaches the main screen, and the server logs the exception type with
            // UIMain.UpdateUI in the client log line.
            Assert.Contains(log, l => l.StartsWith("client log [except] System.NullReferenceException") && l.Contains("UIMain.UpdateUI"));
            Assert.Contains("POST /logMgr/writeClientLog ok", log);
        }
    }
}
