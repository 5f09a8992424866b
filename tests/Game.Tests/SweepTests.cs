using Xunit;

// Errors the host logged on paths that work: the notice file, hidden screens' listeners, the model preview node.
public class SweepTests
{
    // No notice on the server (its file answers 404): the start goes from the update straight to platform login.
    [Fact]
    public void StartWithoutANoticeGoesStraightToPlatformLogin()
    {
        using (var run = new GameRun())
        {
            string o = run.Play("wait 5", "screen");
            Assert.Contains("/Desktop/PlatformLoginUI/UI/enter_game", o);
            Assert.DoesNotContain("NoticeUI", o);
        }
    }

    // Gold spent while the hero screens hide MainUI: its resource bar hears nothing until shown again, then shows the new sum;
    // the hero screen's model preview finds its preview node; the skill points show against the actor's maximum.
    [Fact]
    public void MainUIHiddenBehindTheHeroScreensShowsTheGoldSpentThereWhenShownAgain()
    {
        using (var run = new GameRun())
        {
            run.Server.Player.AddAccount("player", "123456", "sy", true);
            string o = run.Play("wait 5", "click /Desktop/PlatformLoginUI/UI/enter_game", "wait 2", "input /Desktop/LoginUI/UI/username player",
                "input /Desktop/LoginUI/UI/password 123456", "click /Desktop/LoginUI/UI/Login", "wait 5", "click /Desktop/MainUI/UI/Hero", "wait 1",
                "click /Desktop/HeroListUI/UI/FuncTab/Skill", "wait 1", "screen", "click /Desktop/SkillUI/UI/Scroll/skill_list/0/HadActivate/CanAdd/level_up",
                "wait 1", "click /Desktop/SystemBar/UI/back", "wait 1", "screen");
            Assert.Contains("/Desktop/SkillUI/UI/skill_points: 10/10", o);
            Assert.Contains("/Desktop/MainUI/UI/ResourceBar/MoneyBar/value: 9900", o);
            Assert.Equal(9900, GameServer.Player.GetInt(run.Server.State, "money"));
            Assert.DoesNotContain("Exception", run.Errors);
        }
    }
}
