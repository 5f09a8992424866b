using System.Text.RegularExpressions;
using Xunit;

// City buildings in the zhucheng marker: a click moves the camera to CityBuilding, which flies to the
// building's camera_pos and opens its screen on arrival; a locked feature shows its unlock message and stays in the city.
public class SceneTests
{
    [Fact]
    public void CityBuildingFliesTheCameraThenOpensItsScreenAndALockedOneShowsItsUnlockLevel()
    {
        using (var run = new GameRun())
        {
            run.Server.Player.AddAccount("player", "123456", "sy", true);
            string o = run.Play("wait 5", "click /Desktop/NoticeUI/UI/ok", "wait 2", "click /Desktop/PlatformLoginUI/UI/enter_game", "wait 2",
                "input /Desktop/LoginUI/UI/username player", "input /Desktop/LoginUI/UI/password 123456", "click /Desktop/LoginUI/UI/Login", "wait 5",
                "click /zhucheng_logic/blood_battle", "wait 0.5", "screen", "click /zhucheng_logic/mainline", "wait 0.3", "screen", "wait 2", "screen");
            const string city = "/Desktop/MainUI/UI/portrait_area/name: player";
            Assert.Contains("/Desktop/AutoHiddenMessageUI/UI/Label: Blood Battle opens at level 10", o);
            Assert.DoesNotContain("/Desktop/BloodBattleUI/", o);
            // MainUI in the first two screens: the camera is still flying 0.3 s after the click; MainlineUI only on arrival.
            Assert.Equal(2, Regex.Matches(o, Regex.Escape(city)).Count);
            Assert.True(o.IndexOf("/Desktop/MainlineUI/UI/Title: Whispering Vale") > o.LastIndexOf(city), o);
        }
    }
}
