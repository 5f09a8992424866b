/*
 * Drives the client through scripted click, input, wait and screen commands after the shared login
 * sequence, then checks both the captured screen text and the server's player data for friends,
 * chat, mail and the nation. Each test builds a fresh GameRun and creates the account with
 * NewPlayer before playing, and finds the server's generated players by user name through Other.
 * Screen checks look for "path: text" lines, sometimes in a substring cut at a step so that a line
 * counts only after it. State checks read the actor JSON with Player helpers and dotted paths
 * keyed by uid.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using GameServer;
using Xunit;

// Friends (with the server's generated players), chat, mail and the nation screens.
public class SocialTests
{
    /// <summary>
    /// Shared login sequence from GameRun, so every test starts in the logged-in city; Play puts it
    /// before the test's own commands.
    /// </summary>
    static readonly string[] Login = GameRun.Login;
    /// <summary>
    /// Start of the transient message label's screen line; each expected message text is appended
    /// to it.
    /// </summary>
    const string Msg = "/Desktop/AutoHiddenMessageUI/UI/Label: ";

    /// <summary>
    /// Registers "player" and overwrites level and vip_level on the returned actor before Play. The
    /// defaults, level 5 and VIP 0, pass the Friends level gate (level 3 in the test below) but not
    /// the VIP 1 gate of give-all.
    /// </summary>
    static JsonObject NewPlayer(GameRun run, int level = 5, int vip = 0)
    {
        var a = run.Server.Player.AddAccount("player", "123456", "sy", true).Actor;
        a["level"] = level;
        a["vip_level"] = vip;
        return a;
    }

    /// <summary>
    /// The commands run after login in one Play call, and the whole screen output comes back as one
    /// string.
    /// </summary>
    static string Play(GameRun run, params string[] commands) => run.Play(Login.Concat(commands).ToArray());

    /// <summary>
    /// First() throws if no generated player has that user name, so a wrong name fails here rather
    /// than in an assertion.
    /// </summary>
    static JsonObject Other(GameRun run, string name) => run.Server.Others().First(a => a.UserName == name).Actor;

    /// <summary>
    /// The uid is the key of friends, refused and give_stamina_list entries in the dotted paths
    /// below.
    /// </summary>
    static string Uid(JsonObject a) => Player.GetStr(a, "uid");

    [Fact]
    public void FriendRequestsStaminaAndBrokerage()
    {
        using (var run = new GameRun())
        {
            var me = NewPlayer(run);
            int stamina = Player.GetInt(me, "stamina"), money = Player.GetInt(me, "money");
            // Accepting row 0 (Roderick) moves Bertram up to row 0, so the second click on row 0
            // refuses Bertram after the confirmation box. Stamina is then taken from and given to
            // friend row 0, the hire list is opened and closed, and the friend screen is left and
            // reopened before brokerage is taken.
            string o = Play(run, "click /Desktop/MainUI/UI/Friend", "wait 1", "click /Desktop/FriendMainUI/UI/FuncBtns/Request", "wait 1", "screen",
                "click /Desktop/FriendRequestUI/UI/RequestList/0/RequestFuncBtns/OK", "wait 1",
                "click /Desktop/FriendRequestUI/UI/RequestList/0/RequestFuncBtns/Refuse", "wait 1", "click /Desktop/MessageBox/UI/btnList/0", "wait 30",
                "click /Desktop/FriendMainUI/UI/FuncBtns/FriendList", "wait 1", "click /Desktop/FriendListUI/UI/FriendList/0/TakeStamina/Button", "wait 1",
                "click /Desktop/FriendListUI/UI/FriendList/0/GiveStamina/Button", "wait 1", "click /Desktop/FriendMainUI/UI/HireHeroList", "wait 1", "screen",
                "click /Desktop/FriendHireHeroListUI/UI/Close", "click /Desktop/FriendMainUI/UI/BackToLastUI", "wait 1", "click /Desktop/MainUI/UI/Friend", "wait 1",
                "click /Desktop/FriendMainUI/UI/TakeBrokerage", "wait 1", "screen");
            // The request list, as first shown, has Roderick in row 0 and Bertram in row 1; the
            // later friend list shows Roderick as the accepted friend.
            Assert.Contains("/Desktop/FriendRequestUI/UI/RequestList/0/ActorName: Roderick(Lv.4)", o);
            Assert.Contains("/Desktop/FriendRequestUI/UI/RequestList/1/ActorName: Bertram(Lv.16)", o);
            Assert.Contains("/Desktop/FriendListUI/UI/FriendList/0/ActorName: Roderick(Lv.4)", o);
            Assert.Contains("/Desktop/FriendHireHeroListUI/UI/HireInfo: 1/5", o);
            Assert.Contains("/Desktop/FriendHireHeroListUI/UI/HireHeroList/0/money: 20", o);
            // State serves as the logged-in player's actor, and its uid keys the entries in
            // Roderick's and Bertram's data.
            var s = run.Server.State;
            JsonObject roderick = Other(run, "Roderick"), bertram = Other(run, "Bertram");
            // The friendship is checked on both sides: each actor lists the other.
            Assert.NotNull(Player.GetPath(s, "friend.friends." + Uid(roderick)));
            Assert.NotNull(Player.GetPath(roderick, "friend.friends." + Uid(s)));
            Assert.Empty((JsonObject)Player.GetPath(s, "friend.requests"));
            // The refusal is recorded in Bertram's refused map under the player's uid, not in the
            // player's own data.
            Assert.True(Player.IsTrue(Player.GetPath(bertram, "friend.refused." + Uid(s))));
            // Taking stamina adds 2 to the player, and giving stamina stores 2 in Roderick's entry
            // for the player.
            Assert.Equal(stamina + 2, Player.GetInt(s, "stamina"));
            Assert.Equal(2, Player.GetInt(roderick, "friend.friends." + Uid(s) + ".stamina"));
            // The money gain equals the 20 shown on the hire list row, and taking brokerage resets
            // friend.brokerage to 0.
            Assert.Equal(money + 20, Player.GetInt(s, "money"));
            Assert.Equal(0, Player.GetInt(s, "friend.brokerage"));
        }
    }

    [Fact]
    public void SearchRequestCancelAndSuggestFriends()
    {
        using (var run = new GameRun())
        {
            NewPlayer(run);
            // Search with an empty name, then an unknown name, then Isolde, whose request is
            // confirmed. Refresh then shows sent requests and suggestions, the sent request is
            // cancelled and confirmed, and DelAll clears incoming requests.
            string o = Play(run, "click /Desktop/MainUI/UI/Friend", "wait 1", "click /Desktop/FriendMainUI/UI/FuncBtns/AddFriend", "wait 1",
                "click /Desktop/AddFriendUI/UI/Search", "screen", "input /Desktop/AddFriendUI/UI/FriendName Nobody", "click /Desktop/AddFriendUI/UI/Search", "wait 0.5", "screen",
                "input /Desktop/AddFriendUI/UI/FriendName Isolde", "click /Desktop/AddFriendUI/UI/Search", "wait 0.5", "click /Desktop/MessageBox/UI/btnList/0", "wait 1",
                "click /Desktop/AddFriendUI/UI/Refresh", "wait 1", "screen",
                "click /Desktop/AddFriendUI/UI/Content/RequsetFriendList/list/0/CancelFuncBtns/CancelRequset", "wait 0.5", "click /Desktop/MessageBox/UI/btnList/0", "wait 1", "screen",
                "click /Desktop/FriendMainUI/UI/FuncBtns/Request", "wait 0.5", "click /Desktop/FriendRequestUI/UI/DelAll", "wait 1", "screen");
            Assert.Contains(Msg + "Please enter a player name.", o);
            Assert.Contains(Msg + "No player named Nobody was found.", o);
            Assert.Contains("/Desktop/AddFriendUI/UI/Content/RequsetFriendList/list/0/ActorName: Isolde(Lv.8)", o);
            Assert.Contains("/Desktop/AddFriendUI/UI/Content/SuggestFriendList/2/ActorName: Osric(Lv.20)", o);
            // Cutting at the last Isolde row makes sure "No requests sent." appears after the
            // cancel, not only before the request was made.
            Assert.Contains("/Desktop/AddFriendUI/UI/Content/RequestFriendTips: No requests sent.", o.Substring(o.LastIndexOf("Isolde(Lv.8)")));
            var isolde = Other(run, "Isolde");
            // Cancelling clears both sides: the player's my_requests and Isolde's requests.
            Assert.Empty((JsonObject)Player.GetPath(run.Server.State, "friend.my_requests"));
            Assert.Empty((JsonObject)Player.GetPath(isolde, "friend.requests"));
            // Three suggested friends are stored, and the screen shows Osric as suggestion index
            // 2.
            Assert.Equal(3, ((JsonObject)Player.GetPath(run.Server.State, "friend.suggest_friend.friends")).Count);
            Assert.Contains("/Desktop/FriendRequestUI/UI/Tips: No friend requests.", o);
            Assert.Empty((JsonObject)Player.GetPath(run.Server.State, "friend.requests"));
            // DelAll refuses the pending Roderick request, so it is recorded in Roderick's refused
            // map, as an individual Refuse would be.
            Assert.True(Player.IsTrue(Player.GetPath(Other(run, "Roderick"), "friend.refused." + Uid(run.Server.State))));
        }
    }

    [Fact]
    public void FriendsNeedLevelAndVipThenTakeGiveAllAndDelete()
    {
        using (var run = new GameRun())
        {
            // Each gate runs in its own GameRun. At level 1 the Friends button shows the level
            // message and no friend screen.
            NewPlayer(run, level: 1);
            string o = Play(run, "click /Desktop/MainUI/UI/Friend", "wait 0.5", "screen");
            Assert.DoesNotContain("/Desktop/FriendMainUI", o);
            Assert.Contains(Msg + "Friends opens at level 3", o);
        }
        using (var run = new GameRun())
        {
            // With the default VIP 0, give-all is refused with the VIP message.
            NewPlayer(run);
            string o = Play(run, "click /Desktop/MainUI/UI/Friend", "wait 1", "click /Desktop/FriendListUI/UI/giveAllStamina", "wait 0.5", "screen");
            Assert.Contains(Msg + "Opens at VIP 1.", o);
        }
        using (var run = new GameRun())
        {
            var me = NewPlayer(run, vip: 1);
            var roderick = Other(run, "Roderick");
            int stamina = Player.GetInt(me, "stamina");
            // A mutual friendship is written into both actors before Play, with 2 stamina waiting
            // for the player. The player's whole friend object is replaced, while Roderick's line
            // indexes friend.friends, which must already exist in his generated data or the
            // indexer throws.
            me["friend"] = new JsonObject { ["friends"] = new JsonObject { [Uid(roderick)] = new JsonObject { ["uid"] = Uid(roderick), ["name"] = "Roderick", ["level"] = 4, ["nobility"] = 1, ["stamina"] = 2 } } };
            roderick["friend"]["friends"][Uid(me)] = new JsonObject { ["uid"] = Uid(me), ["name"] = "player", ["stamina"] = 0 };
            string o = Play(run, "click /Desktop/MainUI/UI/Friend", "wait 1", "click /Desktop/FriendListUI/UI/takeAllStamina", "wait 0.5", "screen",
                "click /Desktop/FriendListUI/UI/giveAllStamina", "wait 0.5", "screen",
                "click /Desktop/FriendListUI/UI/FriendList/0/DelFriend", "wait 0.5", "click /Desktop/MessageBox/UI/btnList/0", "wait 1", "screen");
            // Both counts are 1 because the preloaded friendship is the only one.
            Assert.Contains(Msg + "You took stamina from 1 friends.", o);
            Assert.Contains(Msg + "You gave stamina to 1 friends.", o);
            // Take-all adds exactly the 2 stamina preloaded for Roderick.
            Assert.Equal(stamina + 2, Player.GetInt(run.Server.State, "stamina"));
            // Give-all records a give_stamina_time under Roderick's uid; only its presence is
            // checked.
            Assert.NotEqual("", Player.GetStr(run.Server.State, "friend.give_stamina_list." + Uid(roderick) + ".give_stamina_time"));
            Assert.Contains("/Desktop/FriendListUI/UI/Tips: You have no friends yet.", o);
            // Deleting the friend also removes the player from Roderick's friend map.
            Assert.Null(Player.GetPath(roderick, "friend.friends." + Uid(me)));
        }
    }

    [Fact]
    public void ChatReceivesOthersAndSendsWorldNationAndPrivate()
    {
        using (var run = new GameRun())
        {
            var me = NewPlayer(run);
            // A second account with the fixed session id "ally" lets the test call server routes
            // as that player without a second client.
            var ally = run.Server.Player.AddAccount("Ally", "pw", "sy", true);
            ally.SessionID = "ally";
            // Both sides list each other as friends before play.
            me["friend"] = new JsonObject { ["friends"] = new JsonObject { [Uid(ally.Actor)] = new JsonObject { ["uid"] = Uid(ally.Actor), ["name"] = "Ally", ["level"] = 1, ["nobility"] = 1 } } };
            ally.Actor["friend"] = new JsonObject { ["friends"] = new JsonObject { [Uid(me)] = new JsonObject { ["uid"] = Uid(me), ["name"] = "player" } } };
            // Ally speaks on the nation channel before the client plays, so the message is row 0
            // of the nation list when that tab opens.
            run.Server.Dispatch("chat/speak", new JsonObject { ["session_id"] = "ally", ["channel"] = "nation", ["words"] = "Well met" });
            // An empty send is refused first. Then a world message is sent, the nation tab opened,
            // Ally's message clicked to open the target screen, and a private message sent.
            string o = Play(run, "click /Desktop/PortableChatUI/UI/chat", "wait 1", "click /Desktop/ChatMainUI/UI/send", "screen",
                "input /Desktop/ChatMainUI/UI/speak_area/words Hello realm", "click /Desktop/ChatMainUI/UI/send", "wait 1", "screen",
                "click /Desktop/ChatMainUI/UI/category/nation", "wait 0.5", "screen", "click /Desktop/ChatMainUI/UI/nation_chat_list/0", "wait 0.5", "screen",
                "click /Desktop/ChatTargetUI/UI/private_chat", "wait 1", "input /Desktop/ChatMainUI/UI/speak_area/words Just us", "click /Desktop/ChatMainUI/UI/send", "wait 1", "screen");
            Assert.Contains(Msg + "Please enter something first.", o);
            Assert.Contains("/Desktop/ChatMainUI/UI/chat_list/0/words: Hello realm", o);
            // Sending one world message leaves 2 free messages, on screen and in the server's chat
            // data.
            Assert.Contains("/Desktop/ChatMainUI/UI/worldChatFreeTimes: Free messages left: 2", o);
            Assert.Contains("/Desktop/ChatMainUI/UI/nation_chat_list/0/words: Well met", o);
            Assert.Contains("/Desktop/ChatTargetUI/UI/name: Ally", o);
            Assert.Contains("/Desktop/ChatMainUI/UI/private_target: Ally", o);
            Assert.Contains("/Desktop/ChatMainUI/UI/private_chat_list/0/words: Just us", o);
            Assert.Equal(2, Player.GetInt(run.Server.State, "chat.world_chat_free_times"));
            // A quick sync as Ally must carry the player's private and world messages, so delivery
            // is checked on the receiving session, not only on the sender's screen.
            var sync = run.Server.Dispatch("sync/quickSync", new JsonObject { ["session_id"] = "ally" });
            var got = sync["body"]["sync"]["chat"];
            Assert.Equal("Just us", got["private"][0]["words"].ToString());
            Assert.Equal("Hello realm", got["world"][0]["words"].ToString());
        }
    }

    [Fact]
    public void MailIsReadAndItsRewardsTaken()
    {
        using (var run = new GameRun())
        {
            var me = NewPlayer(run);
            int diamond = Player.GetInt(me, "diamond"), money = Player.GetInt(me, "money");
            // Opens the mail box and the first mail, then takes its rewards.
            string o = Play(run, "click /Desktop/MainUI/UI/mail_box", "wait 1", "click /Desktop/MailBoxUI/UI/mail_list/0", "wait 1", "screen",
                "click /Desktop/MailUI/UI/take", "wait 1", "screen");
            Assert.Contains("/Desktop/MailBoxUI/UI/mail_list/0/sender_name: System", o);
            Assert.Contains("/Desktop/MailUI/UI/text_text: Welcome to the realm! Here is a gift to start your journey.", o);
            // Only the end of the reward row's path is matched.
            Assert.Contains("/money_count/count:  X 1000", o);
            // After the take, neither the mail box nor the main screen's mail icon appears again.
            string after = o.Substring(o.LastIndexOf("/Desktop/MailUI/UI/take"));
            Assert.DoesNotContain("/Desktop/MailBoxUI", after);
            Assert.DoesNotContain("/Desktop/MainUI/UI/mail_box", after);
            var s = run.Server.State;
            Assert.Equal(diamond + 100, Player.GetInt(s, "diamond"));
            Assert.Equal(money + 1000, Player.GetInt(s, "money"));
            // Two of item 2001 arrive with the diamond and money.
            Assert.Equal(2, Player.ItemCount(s, "2001"));
            Assert.Equal(0, Player.GetInt(s, "mail_count"));
            // A second take of mail uid 1 through the route returns the not-exist error, so the
            // mail was removed rather than only marked.
            Assert.Equal("s_error_mail_not_exist", run.Server.Dispatch("mail/takeMail", new JsonObject { ["session_id"] = run.Server.Player.Current.SessionID, ["mail_uid"] = "1" })["errorCode"].ToString());
        }
    }

    [Fact]
    public void NationJoinsTheCorpsAndShowsItsStrength()
    {
        using (var run = new GameRun())
        {
            NewPlayer(run);
            // Clicks the nation building and confirms the join box, then passes the strength
            // screen and tries the army tab, which is not open yet. Back in the city it opens
            // nation detail from the main screen and its rules.
            string o = Play(run, "click /zhucheng_logic/nation", "wait 3", "screen", "click /Desktop/MessageBox/UI/btnList/0", "wait 1", "screen",
                "click /Desktop/NationStrengthUI/UI/NextBtn", "wait 0.5", "click /Desktop/NationMainUI/UI/FuncTab/nationArmy", "wait 1", "screen",
                "click /Desktop/NationMainUI/UI/BackToLastUI", "wait 1", "click /Desktop/MainUI/UI/nation", "wait 1", "click /Desktop/NationDetailUI/UI/ruleBtn", "wait 1", "screen");
            Assert.Contains("/Desktop/MessageBox/UI/Message: You joined the nation's corps as Recruit.", o);
            Assert.Contains("/Desktop/NationMainUI/UI/Header/nationLevel: Township", o);
            Assert.Contains("/Desktop/NationStrengthUI/UI/info/value_2: 7", o);
            Assert.Contains("label: War merit 0 - 2K", o);
            Assert.Contains(Msg + "Not open yet", o);
            Assert.Contains("/Desktop/NationDetailUI/UI/NationLevelTitle: Benefits of Township (star 1)", o);
            Assert.Contains("/Desktop/NationRuleUI/UI/exchange_rule_list/2/cost_value: X 100", o);
            // Joining as Recruit sets corps_level to 1.
            Assert.Equal(1, Player.GetInt(run.Server.State, "corps_level"));
        }
    }
}
