/*
 * Scripts a new player's first session: Register builds the command prefix that opens the client
 * and registers an account, ChooseNation the mainland and nation picks, and each test concatenates
 * these with its own steps into a single run.Play call. Play returns the captured output, whose
 * "screen" dumps are checked as text. The first test also checks server state and the device's
 * PlayerPrefs.json under run.Dir. The second seeds an existing account and a prefs file before
 * playing, to reach the skip offer and the refusal paths.
 */
using System.IO;
using System.Linq;
using GameServer;
using Xunit;

// A newly registered account: history intro, newbie battle, mainland and nation choice, actor creation, first guide.
public class NewPlayerTests
{
    /// <summary>
    /// Every registration uses the password 123456 and ends with a wait before the caller's steps
    /// begin.
    /// </summary>
    static string[] Register(string name) => new[] { "wait 5", "click /Desktop/NoticeUI/UI/ok", "wait 2", "click /Desktop/PlatformLoginUI/UI/enter_game", "wait 2",
        "click /Desktop/LoginUI/UI/Register", "wait 1", "input /Desktop/RegisterUI/UI/username " + name, "input /Desktop/RegisterUI/UI/password 123456",
        "click /Desktop/RegisterUI/UI/register", "wait 3" };

    /// <summary>
    /// Picks Mainland_1 and nation list entry 1, then confirms with the first MessageBox button;
    /// the first test expects mainland_id "1" and nation_id "2" from these picks.
    /// </summary>
    static readonly string[] ChooseNation = { "click /Desktop/SelectMainlandUI/UI/Mainland_1", "wait 1",
        "click /Desktop/SelectNationUI/UI/NationListPanel/NationList/1", "wait 1", "click /Desktop/MessageBox/UI/btnList/0", "wait 5" };

    [Fact]
    public void NewAccountPlaysIntroAndNewbieBattleThenChoosesNationAndCreatesItsActor()
    {
        using (var run = new GameRun())
        {
            // The order is registration, the historical intro, the guide dialogs around the newbie
            // battle, the nation choice, then actor creation and the first guide; each "screen"
            // appends the visible UI to the output.
            string o = run.Play(Register("rookie").Concat(new[] { "wait 3", "screen", "click /Desktop/HistoricalBackgroundUI/UI/Next", "wait 3", "screen",
                "click /Desktop/GuideDialogUI/UI/SayArea", "wait 10", "screen", "click /Desktop/GuideDialogUI/UI/SayArea", "wait 3", "screen" })
                .Concat(ChooseNation).Concat(new[] { "screen", "click /Desktop/ActorCreateUI/UI/create", "wait 3", "screen",
                "click /Desktop/ActorCreateSuccessUI/ScreenModalShade", "wait 1", "click /Desktop/GuideDialogUI/UI/SayArea", "wait 5", "screen" }).ToArray());
            Assert.Contains("/Desktop/HistoricalBackgroundUI/UI/words: The old empire has fallen.", o);
            Assert.Contains("/Desktop/GuideDialogUI/UI/SayArea/Words: Enemies ahead!", o);
            Assert.Contains("/Desktop/GuideDialogUI/UI/SayArea/Words: Victory!", o);
            Assert.Contains("/Desktop/SelectMainlandUI/UI/Mainland_1/MainlandName: Eastern Mainland", o);
            Assert.Contains("/Desktop/ActorCreateUI/UI/envoyWords: Welcome, traveller. Kingdom of Ash needs you.", o);
            // No name is typed before create is clicked, so the expected text uses the name the
            // server stored.
            string name = Player.GetStr(run.Server.State, "name");
            Assert.Contains("/Desktop/ActorCreateSuccessUI/UI/words: " + name + ", welcome to Kingdom of Ash!", o);
            Assert.Contains("/Desktop/MainUI/UI/portrait_area/name: " + name, o);
            Assert.Equal("2", Player.GetStr(run.Server.State, "nation_id"));
            Assert.Equal("1", Player.GetStr(run.Server.State, "mainland_id"));
            // After the newbie battle, the device prefs file holds play_newbie_combat = play; the
            // second test seeds exactly this.
            Assert.Contains("\"play_newbie_combat\":\"play\"", File.ReadAllText(Path.Combine(run.Dir, "data", "PlayerPrefs.json")));
        }
    }

    // After one newbie battle on this device the game offers to skip it; a closed mainland and a taken name are refused.
    [Fact]
    public void SkipOfferedAfterOneBattleThenClosedMainlandAndTakenNameAreRefused()
    {
        using (var run = new GameRun())
        {
            // Creates the account named "player", which makes that name taken when it is typed
            // later.
            run.Server.Player.AddAccount("player", "123456", "sy", true);
            Directory.CreateDirectory(Path.Combine(run.Dir, "data"));
            // Seeds the prefs as if this device had played the newbie battle once; the directory
            // is created first so the write has somewhere to go.
            File.WriteAllText(Path.Combine(run.Dir, "data", "PlayerPrefs.json"), "{\"strings\":{\"play_newbie_combat\":\"play\"}}");
            // Accepts the skip offer, tries the closed Mainland_2, then chooses a nation and tries
            // to create with the taken name "player" and then with an empty name.
            string o = run.Play(Register("rookie").Concat(new[] { "screen", "click /Desktop/MessageBox/UI/btnList/0", "wait 3",
                "click /Desktop/SelectMainlandUI/UI/Mainland_2", "wait 1", "screen" }).Concat(ChooseNation).Concat(new[] {
                "input /Desktop/ActorCreateUI/UI/name player", "click /Desktop/ActorCreateUI/UI/create", "wait 1", "screen",
                "input /Desktop/ActorCreateUI/UI/name", "click /Desktop/ActorCreateUI/UI/create", "wait 1", "screen" }).ToArray());
            Assert.Contains("/Desktop/MessageBox/UI/Message: Skip the opening battle?", o);
            // Accepting the skip means the historical intro never appears.
            Assert.DoesNotContain("HistoricalBackgroundUI", o);
            Assert.Contains("/Desktop/AutoHiddenMessageUI/UI/Label: This mainland is not open yet.", o);
            Assert.Contains("/Desktop/AutoHiddenMessageUI/UI/Label: This name is already taken.", o);
            Assert.Contains("/Desktop/AutoHiddenMessageUI/UI/Label: Please enter a name.", o);
            // After the empty-name refusal, the creation screen is still shown.
            Assert.Contains("/Desktop/ActorCreateUI/UI/create", o.Substring(o.LastIndexOf("Please enter a name.")));
            // Both create attempts were refused, so the rookie account exists without an actor.
            Assert.Null(run.Server.Player.ByName("rookie").Actor);
        }
    }
}
