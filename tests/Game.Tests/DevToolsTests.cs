using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using GameServer;
using Xunit;

// Developer tools and sample scripts: the test panel and its server commands, the combat test state, the GGPay kit samples, the tween samples.
public class DevToolsTests
{
    static readonly string[] Login = { "wait 5", "click /Desktop/NoticeUI/UI/ok", "wait 2", "click /Desktop/PlatformLoginUI/UI/enter_game", "wait 2",
        "input /Desktop/LoginUI/UI/username player", "input /Desktop/LoginUI/UI/password 123456", "click /Desktop/LoginUI/UI/Login", "wait 5" };

    static readonly string[] ToTestUI = { "click /Desktop/MainUI/UI/portrait_area", "wait 1", "click /Desktop/ActorDetailUI/UI/category/setting", "wait 1",
        "click /Desktop/ActorDetailUI/UI/setting_area/test", "wait 1" };

    static JsonObject Tester(GameRun run)
    {
        var a = run.Server.Player.AddAccount("player", "123456", "sy", true).Actor;
        a["is_tester"] = true;
        a["arena"]["team"] = new JsonObject { [((JsonObject)a["hero"]).First().Key] = new JsonObject() };
        return a;
    }

    [Fact]
    public void Debug()
    {
        var script = Environment.GetEnvironmentVariable("DEVTOOLS_SCRIPT");
        if (script == null) return;
        using (var run = new GameRun())
        {
            Tester(run);
            string o = run.Play(Login.Concat(File.ReadAllLines(script)).ToArray());
            File.WriteAllText("/tmp/devtools-out/out.txt", o + "\n----ERR\n" + run.Errors + "\n----STATE\n" + run.Server.State?.ToJsonString());
        }
    }
}
