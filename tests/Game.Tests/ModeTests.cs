using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using GameServer;
using Xunit;

public class ModeTests
{
    static readonly string[] Login = { "wait 5", "click /Desktop/NoticeUI/UI/ok", "wait 2", "click /Desktop/PlatformLoginUI/UI/enter_game", "wait 2",
        "input /Desktop/LoginUI/UI/username player", "input /Desktop/LoginUI/UI/password 123456", "click /Desktop/LoginUI/UI/Login", "wait 5" };

    static JsonObject Player(GameRun run, int level)
    {
        var a = run.Server.Player.AddAccount("player", "123456", "sy", true).Actor;
        a["level"] = level;
        return a;
    }

    [Fact]
    public void Probe()
    {
        using (var run = new GameRun())
        {
            var a = Player(run, 10);
            string o = run.Play(Login.Concat(File.ReadAllLines("/tmp/modes/cmds.txt")).ToArray());
            File.WriteAllText("/tmp/modes/out.txt", o + "\n----ERR\n" + run.Errors + "\n----STATE\n" + a.ToJsonString());
        }
    }
}
