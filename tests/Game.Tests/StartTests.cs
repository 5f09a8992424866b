using System.Linq;
using Xunit;

// The start: logo, update, notice, platform login, the account dialog, enter world, the city's main screen.
public class StartTests
{
    static readonly string[] ToLogin = { "wait 5", "screen", "click /Desktop/NoticeUI/UI/ok", "wait 2", "click /Desktop/PlatformLoginUI/UI/enter_game", "wait 2" };

    [Fact]
    public void ReturningPlayerLogsInAndSeesTheCityMainScreen()
    {
        using (var run = new GameRun())
        {
            run.Server.Player.AddAccount("player", "123456", "sy", true);
            string o = run.Play(ToLogin.Concat(new[] { "input /Desktop/LoginUI/UI/username player", "input /Desktop/LoginUI/UI/password 123456",
                "click /Desktop/LoginUI/UI/Login", "wait 15", "screen", "click /zhucheng_logic/arena", "wait 1", "screen" }).ToArray());
            Assert.Contains("/Desktop/UpdateUI/UI/core_version: 0.14.9", o);
            Assert.Contains("/Desktop/NoticeUI/UI/ok/Label: OK", o);
            Assert.Contains("/Desktop/MainUI/UI/portrait_area/name: player", o);
            Assert.Contains("/Desktop/MainUI/UI/portrait_area/level: Lv 1", o);
            Assert.Contains("/Desktop/MainUI/UI/ResourceBar/MoneyBar/value: " + GameServer.Player.GetInt(run.Server.State, "money"), o);
            Assert.Contains("/Desktop/MainUI/UI/ResourceBar/DiamondBar/value: " + GameServer.Player.GetInt(run.Server.State, "diamond"), o);
            Assert.Contains("/Desktop/MainUI/UI/ResourceBar/StaminaBar/value: " + GameServer.Player.GetInt(run.Server.State, "stamina") + "/", o);
            Assert.Contains("/Desktop/AutoHiddenMessageUI/UI/Label: Arena opens at level 5", o);
        }
    }

    [Fact]
    public void WrongPasswordAndEmptyUserNameShowTheMessageAndKeepTheDialog()
    {
        using (var run = new GameRun())
        {
            run.Server.Player.AddAccount("player", "123456", "sy", true);
            string o = run.Play(ToLogin.Concat(new[] { "input /Desktop/LoginUI/UI/username player", "input /Desktop/LoginUI/UI/password wrong",
                "click /Desktop/LoginUI/UI/Login", "wait 2", "screen", "input /Desktop/LoginUI/UI/username", "input /Desktop/LoginUI/UI/password 123456",
                "click /Desktop/LoginUI/UI/Login", "wait 2", "screen", "input /Desktop/LoginUI/UI/username player", "click /Desktop/LoginUI/UI/Login", "wait 15", "screen" }).ToArray());
            int wrong = o.IndexOf("/Desktop/AutoHiddenMessageUI/UI/Label: Wrong password.");
            int empty = o.IndexOf("/Desktop/AutoHiddenMessageUI/UI/Label: Please enter a user name.");
            Assert.True(wrong > 0 && empty > wrong, o);
            Assert.Contains("/Desktop/LoginUI/UI/password/Label: wrong", o.Substring(0, wrong));
            Assert.Contains("/Desktop/LoginUI/UI/Login: [button]", o.Substring(wrong, empty - wrong));
            Assert.Contains("/Desktop/MainUI/UI/portrait_area/name: player", o.Substring(empty));
        }
    }
}
