using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using GameServer;
using UnityEngine;
using Xunit;

// Developer tools: the test panel, its server commands and test combat, the total test to its finish message.
public class DevToolsTests
{
    static readonly string[] ToTestUI = { "wait 5", "click /Desktop/NoticeUI/UI/ok", "wait 2", "click /Desktop/PlatformLoginUI/UI/enter_game", "wait 2",
        "input /Desktop/LoginUI/UI/username player", "input /Desktop/LoginUI/UI/password 123456", "click /Desktop/LoginUI/UI/Login", "wait 5",
        "click /Desktop/MainUI/UI/portrait_area", "wait 1", "click /Desktop/ActorDetailUI/UI/category/setting", "wait 1",
        "click /Desktop/ActorDetailUI/UI/setting_area/test", "wait 1" };

    // The game server's tester account, logged in as "player".
    static JsonObject Tester(GameRun run) => run.Server.Player.AddTester("player", "123456").Actor;

    [Fact]
    public void TestPanelCommandsChangeThePlayersStateOnTheServer()
    {
        using (var run = new GameRun())
        {
            Tester(run);
            string o = run.Play(ToTestUI.Concat(new[] { "screen", "click /Desktop/TestUI/UI/get_all_heros", "wait 1", "input /Desktop/TestUI/UI/level 5",
                "click /Desktop/TestUI/UI/hero_full_level", "wait 1", "input /Desktop/TestUI/UI/quality 3", "click /Desktop/TestUI/UI/hero_full_equip", "wait 1",
                "input /Desktop/TestUI/UI/item_id 6001", "input /Desktop/TestUI/UI/item_count 3",
                "click /Desktop/TestUI/UI/add_item", "wait 1", "click /Desktop/TestUI/UI/activateMainline", "wait 1",
                "click /Desktop/TestUI/UI/rebind_actor", "wait 0.2", "screen" }).ToArray());
            Assert.Contains("/Desktop/TestUI/UI/get_all_heros: [button]", o);
            var heros = ((JsonObject)run.Server.State["hero"]).Select(kv => (JsonObject)kv.Value).ToList();
            Assert.Equal(new[] { "10001", "10002", "125" }, heros.Select(h => Player.GetStr(h, "id")).OrderBy(s => s));
            Assert.All(heros, h => Assert.Equal(5, Player.GetInt(h, "level")));
            // Star level 3 asked: the client's checks find each star that the soul equips get.
            Assert.DoesNotContain("SoulEquipController", run.Errors);
            Assert.Equal(3, Player.ItemCount(run.Server.State, "6001"));
            Assert.True(Player.IsTrue(Player.GetPath(run.Server.State, "mainline.areas.1.dungeons.1.levels.1001.pass")));
            // An empty actor name is stopped before any request: the message shows and the player keeps its actor.
            var screens = o.Split("/Desktop/TestUI/UI/ok/Label: ok");
            Assert.DoesNotContain("actor name is empty", screens[0]);
            Assert.Contains("actor name is empty", screens[1]);
            Assert.Equal("player", Player.GetStr(run.Server.State, "name"));
        }
    }

    // Rebound to a generated player (Bertram), the account plays its actor.
    [Fact]
    public void RebindToAGeneratedPlayerPlaysItsActor()
    {
        using (var run = new GameRun())
        {
            Tester(run);
            string o = run.Play(ToTestUI.Concat(new[] { "input /Desktop/TestUI/UI/actor_name Bertram", "click /Desktop/TestUI/UI/rebind_actor", "wait 3" })
                .Concat(GameRun.Login.Skip(3)).Concat(new[] { "screen" }).ToArray());
            Assert.Equal("Bertram", Player.GetStr(run.Server.State, "name"));
            Assert.Contains("/Desktop/MainUI/UI/portrait_area/name: Bertram", o);
        }
    }

    [Fact]
    public void TestCombatWithAFormationFightsTheCloneAndReopensThePanel()
    {
        using (var run = new GameRun())
        {
            Tester(run);
            string o = run.Play(ToTestUI.Concat(new[] { "input /Desktop/TestUI/UI/id 10", "click /Desktop/TestUI/UI/play_with", "wait 5", "screen", "wait 25", "screen" }).ToArray());
            var screens = o.Split("/Desktop/CombatUI/UI/arena_info/b_player/actor_name: player_clone");
            Assert.Equal(2, screens.Length);
            Assert.Contains("/Desktop/TestUI/UI/ok: [button]", screens[1]);
            Assert.Contains("/Desktop/MainUI/", screens[1]);
        }
    }

    // The total test as the tester: the controllers' tests, the blood battle stages, the tasks' screens, the formation battle; the city
    // then reopens the hero list that a task opened, going back shows MainUI, and the combat test controllers run to the finish message.
    // The blood battle stages are entered once each: a stage whose config has a match calls back once.
    [Fact]
    public void TotalTestRunsEveryControllersTestToItsFinishMessage()
    {
        using (var run = new GameRun())
        {
            Tester(run);
            var routes = new List<string>();
            run.Server.Log = s => { lock (routes) routes.Add(s); };
            string o = run.Play(ToTestUI.Concat(new[] { "click /Desktop/TestUI/UI/total_test", "wait 150", "screen", "click /Desktop/SystemBar/UI/back",
                "wait 60", "screen" }).ToArray());
            var screens = o.Split("/Desktop/HeroListUI/UI/hero_count");
            Assert.Equal(2, screens.Length);
            Assert.Contains("/Desktop/MessageBox/UI/Message: total test finish, result: NullReferenceException", screens[1]);
            Assert.Contains("combat blood battle result:success", run.Errors);
            int enters = routes.Count(s => s.StartsWith("POST /blood_battle/enter ")), leaves = routes.Count(s => s.StartsWith("POST /blood_battle/leave "));
            Assert.True(leaves > 0);
            Assert.Equal(leaves, enters);
            // After the blood battle no exception but those of the monsters' AttackController freeze listener, as written.
            string after = run.Errors.Substring(run.Errors.IndexOf("blood battle end"));
            Assert.All(after.Split("[Exception]").Skip(1), e => Assert.Contains("at AttackController.<OnStart>", e));
            Assert.Contains("test findxobject finish", after);
            Assert.Contains("test wrap ref pos finish.", after);
        }
    }

    // The host's menu runs UIPlayground's context menu item "Show" on the view's prefab: PlaygroundUI opens, play counts up and the checkbox grows the bar and takes it back.
    [Fact]
    public void PlaygroundOpensThroughItsContextMenuAndPlaysItsWidgets()
    {
        using (var run = new GameRun())
        {
            run.Server.Player.AddAccount("player", "123456", "sy", true);
            string o = run.Play(GameRun.Login.Concat(new[] { "menu UI/PlaygroundUI Show", "wait 0.5", "click /Desktop/PlaygroundUI/UI/play", "wait 3",
                "click /Desktop/PlaygroundUI/UI/XCheckbox", "wait 2", "screen", "click /Desktop/PlaygroundUI/UI/XCheckbox", "wait 2", "screen" }).ToArray());
            var screens = o.Split("/Desktop/PlaygroundUI/UI/play: [button]");
            Assert.Equal(3, screens.Length);
            Assert.Contains("/Desktop/PlaygroundUI/UI/counter: 1254", screens[1]);
            Assert.Contains("/Desktop/PlaygroundUI/UI/XGrowProcessBar/Label: 102/150", screens[1]);
            Assert.Contains("/Desktop/PlaygroundUI/UI/XGrowProcessBar/Label: 10/100", screens[2]);
        }
    }

    // The GG portal that the first sample opens signs a user in (the signed-in bar loads the profile picture); in the pay kit that the second
    // opens, the DLP page goes back to the menu, the coin page lists the price plan and a buy is refused by the empty wallet; no page throws.
    [Fact]
    public void GGPaySampleSignsInAndABuyIsRefusedByTheEmptyWallet()
    {
        const string GG = "/GG(Clone)/", Pages = GG + "GGPay/slider/";
        using (var run = new GameRun())
        {
            run.Play("wait 5", "add GoodGameExample", "wait 1", "input " + GG + "portal/user_name ann", "input " + GG + "portal/password secret",
                "click " + GG + "portal/sign_in", "wait 2", "add GoodGameExample2", "wait 1", "click " + Pages + "page0/more", "wait 2",
                "click " + Pages + "page2/back", "wait 1", "click " + Pages + "page0/coin", "wait 2", "click " + Pages + "page1/list/GGPayItem(Clone)", "wait 1",
                "click " + GG + "GGPay/popup/two/yes", "wait 2", "click " + GG + "GGPay/popup/single/ok", "wait 1", "click " + Pages + "page1/back", "wait 1",
                "click " + Pages + "page0/close", "wait 1");
            string log = run.Errors;
            Assert.Contains("didLoginSuccess", log);
            Assert.Contains("Load pic : Success", log);
            Assert.Contains("transaction_id : ", log);
            Assert.Contains("\"game_money_amount\":550", log);
            Assert.Contains("re json :{\"result\":\"false\",\"remark\":\"Insufficient coin balance\"}", log);
            Assert.DoesNotContain("[Exception]", log);
            Assert.DoesNotContain("no object", run.Last);
        }
    }
}

// The GG pay kit samples and the tween samples, tapped in the shared in-process game (their objects are not under /Desktop).
[Collection("InProcessGame")]
public class DevToolsSampleTests
{
    static void Tap(string path)
    {
        GameObject.Find(path).SendMessage("OnMouseDown");
        Engine.Run(1);
    }

    [Fact]
    public void SampleScriptsDoWhatTheirCodeSays()
    {
        var basics = (GameObject)Object.Instantiate(Resources.Load("Samples/Basics"));
        var seq = (GameObject)Object.Instantiate(Resources.Load("Samples/Sequences"));
        int balls = Object.FindObjectsOfType<Transform>().Count(t => t.name == "Ball(Clone)");
        Engine.Run(0.5f);
        Vector3 a = basics.transform.Find("CubeA").position, b = basics.transform.Find("CubeB").position;
        Assert.True(a.x < -3f && a.y > 0f && b.x < 3f && b.y > 0f, a + " " + b);
        Assert.Equal(10, balls);
        Engine.Run(16);
        Assert.Equal(0, Object.FindObjectsOfType<Transform>().Count(t => t.name == "Ball(Clone)"));
        Object.Destroy(basics);
        Object.Destroy(seq);
        // XieShenBodyLightFx draws its lightning from each hand to the ball; the web view cube tells the demo when it hits the target.
        var xs = (GameObject)Object.Instantiate(Resources.Load("Samples/XieShenBodyLightFx"));
        var demo = (GameObject)Object.Instantiate(Resources.Load("Samples/UniWebViewCube"));
        Engine.Run(1);
        xs.transform.Find("WuQi").position = new Vector3(0, 3, 2);
        Engine.Step();
        var line = xs.transform.Find("xieshen_body_shandian_left/line").GetComponent<LineRenderer>();
        Assert.Equal(new Vector3(-1, 1, 0), line.GetPosition(0));
        Assert.Equal(new Vector3(0, 3, 2), line.GetPosition(1));
        demo.transform.Find("Cube").SendMessage("OnCollisionEnter", new Collision(demo.transform.Find("Target").GetComponent<Collider>(), Vector3.down));
        Assert.StartsWith("First hit after 1.0", demo.GetComponent<UniWebDemo>().lastAlert);
        Object.Destroy(xs);
        Object.Destroy(demo);
        Engine.Step();
    }
}
