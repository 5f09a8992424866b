using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

// The game booted in this process as the host starts it (Resources copy whose server.json points at the game server
// stand-in on a free 127.0.0.1 port, so ResourceManager reads server_url from serverConfig as the program does),
// played until the notice screen; torn down afterwards so later tests start from an empty world.
public class InProcessGame : IDisposable
{
    public readonly GameServer.Server Server;
    public readonly string Dir, Resources;
    readonly string m_oldRoot = Engine.ResourcesRoot, m_oldData = Engine.DataPath;
    readonly bool m_oldLog = Engine.LogToConsole;

    public InProcessGame()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        Dir = Path.Combine(Path.GetTempPath(), "inproc-" + Guid.NewGuid().ToString("N"));
        Resources = Path.Combine(Dir, "Resources");
        foreach (var f in Directory.GetFiles(GameRun.Res, "*", SearchOption.AllDirectories))
        {
            var to = Path.Combine(Resources, Path.GetRelativePath(GameRun.Res, f));
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            File.Copy(f, to);
        }
        var sj = Path.Combine(Resources, "server.json");
        File.WriteAllText(sj, File.ReadAllText(sj).Replace("127.0.0.1:18080", "127.0.0.1:" + port));
        Server = new GameServer.Server(GameRun.Res) { Log = s => { }, NoticeTitle = "News" };
        Server.Start(port);
        Engine.LogToConsole = false;
        HostShell.Setup(Resources, Path.Combine(Dir, "data"));
        new HostShell().BuildScene();
        for (int i = 0; i < 3000 && !(UIMgr.instance != null && UIMgr.instance.IsUIActive("NoticeUI")); i++) Engine.Step();
        Assert.True(UIMgr.instance.IsUIActive("NoticeUI"), "the game did not boot to the notice screen");
    }

    // Runs a routine as the game's states do (m_owner.StartCoroutine<T>) until it yields its result.
    public static JsonTree Await(IEnumerator routine, Action afterFirstFrames = null)
    {
        var w = GlobalManager.instance.StartCoroutine<JsonTree>(routine);
        Engine.Step();
        Engine.Step();
        afterFirstFrames?.Invoke();
        for (int i = 0; i < 900 && w.Value == null; i++) Engine.Step();
        Assert.NotNull(w.Value);
        return w.Value;
    }

    public void Dispose()
    {
        foreach (var go in Engine.RootObjects()) UnityEngine.Object.Destroy(go);
        Engine.Step();
        Server.Stop();
        Engine.ResourcesRoot = m_oldRoot;
        Engine.DataPath = m_oldData;
        Engine.LogToConsole = m_oldLog;
        try { Directory.Delete(Dir, true); } catch (IOException) { }
    }
}

[CollectionDefinition("InProcessGame")]
public class InProcessGameCollection : ICollectionFixture<InProcessGame> { }

// Login and pay platform adapters: the quavenor adapter through SYLoginMgr against the game server stand-in, and the Ixlero adapter's unpaid purchase.
[Collection("InProcessGame")]
public class AdapterTests
{
    readonly InProcessGame m_game;

    public AdapterTests(InProcessGame game)
    {
        m_game = game;
        Run(SYLoginMgr.instance.Logout());
        UIMgr.instance.CloseUI("LoginUI");
        Engine.Step();
    }

    static void Run(IEnumerator e)
    {
        while (e.MoveNext()) { }
    }

    static void Click(string path)
    {
        var go = GameObject.Find(path);
        Assert.NotNull(go);
        UICamera.Notify(go, "OnClick", null);
    }

    static void Input(string path, string text)
    {
        GameObject.Find(path).GetComponent<UIInput>().value = text;
    }

    // As UserPlatformLoginState: the login adapter picked by login_platform runs StartLogin; dialog plays the player's part.
    static JsonTree Login(Action dialog)
    {
        var adapter = UserPlatformMgr.instance.currentLoginAdapter;
        Assert.IsType<SYPlatformAdapter>(adapter);
        return InProcessGame.Await(adapter.StartLogin(JsonTree.Create()), () =>
        {
            Assert.Equal(dialog != null, UIMgr.instance.IsUIActive("LoginUI"));
            dialog?.Invoke();
        });
    }

    [Fact]
    public void RegisteredAccountSignsInThroughTheDialog()
    {
        var account = m_game.Server.Player.AddAccount("ann", "pw-ann");
        var res = Login(() =>
        {
            Input("/Desktop/LoginUI/UI/username", "ann");
            Input("/Desktop/LoginUI/UI/password", "pw-ann");
            Click("/Desktop/LoginUI/UI/Login");
        });
        Assert.Equal("ok", res.GetString("error"));
        Assert.Equal(account.UserID, res.GetString("userID"));
        Assert.Equal(account.Token, res.GetString("token"));
        Assert.Equal("ann", PlayerPrefs.GetString("username"));
        // A player's own password is not kept on the device.
        Assert.Equal("", PlayerPrefs.GetString("password"));
        Assert.False(UIMgr.instance.IsUIActive("LoginUI"));
    }

    [Fact]
    public void GuestAccountIsStoredAndSignsInAgainWithoutTheDialog()
    {
        var first = Login(() => Click("/Desktop/LoginUI/UI/guest"));
        Assert.Equal("ok", first.GetString("error"));
        var account = m_game.Server.Player.ByUserID(first.GetString("userID"));
        Assert.Equal("guest", PlayerPrefs.GetString("login_mode"));
        Assert.Equal(account.UserName, PlayerPrefs.GetString("username"));
        Assert.Equal(account.Password, PlayerPrefs.GetString("password"));

        var again = Login(null);
        Assert.Equal("ok", again.GetString("error"));
        Assert.Equal(account.UserID, again.GetString("userID"));
        Assert.Equal(account.Token, again.GetString("token"));
        Assert.NotEqual(first.GetString("token"), again.GetString("token"));
    }

    // In the dialog a refused password shows the server's message and keeps the dialog for another try; refused stored guest credentials end the login with the error.
    [Fact]
    public void RefusedPasswordIsNotStoredAndDoesNotSignIn()
    {
        var bob = m_game.Server.Player.AddAccount("bob", "right");
        var res = Login(() =>
        {
            Input("/Desktop/LoginUI/UI/username", "bob");
            Input("/Desktop/LoginUI/UI/password", "wrong");
            Click("/Desktop/LoginUI/UI/Login");
            Engine.Run(0.5f);
            Assert.True(UIMgr.instance.IsUIActive("LoginUI"));
            Assert.Contains(Localization.Get("s_error_wrong_password"), HostShell.Screen());
            Assert.Equal("", PlayerPrefs.GetString("username"));
            Input("/Desktop/LoginUI/UI/password", "right");
            Click("/Desktop/LoginUI/UI/Login");
        });
        Assert.Equal("ok", res.GetString("error"));
        Assert.Equal(bob.UserID, res.GetString("userID"));

        PlayerPrefs.SetString("login_mode", "guest");
        PlayerPrefs.SetString("username", "bob");
        PlayerPrefs.SetString("password", "stale");
        res = Login(null);
        Assert.Equal("s_error_wrong_password", res.GetString("error"));
        Assert.Equal("", res.GetString("userID"));
    }

    // The Ixlero adapter ends a purchase unpaid (the device answers onPayFail after its login).
    [Fact]
    public void IxleroAdapterEndsAPurchaseUnpaid()
    {
        string outcome = null;
        var events = GlobalManager.instance.eventService;
        var ix = IxleroSdkAdapter.Instance;
        GlobalManager.instance.StartCoroutine(ix.StartInitLogin(JsonTree.Create()));
        Engine.Step();
        Assert.Equal("event_mode", InProcessGame.Await(ix.StartLogin(JsonTree.Create())).GetString("error"));
        Engine.Run(0.5f);
        events.SetEventListener("pay_on_success", ix, e => outcome = "paid");
        events.SetEventListener("pay_on_fail", ix, e => outcome = "unpaid:" + e.ps.GetString("error"));
        Assert.Equal("event_mode", InProcessGame.Await(ix.StartPay(JsonTree.Create("recharge_id", "1"))).GetString("error"));
        Engine.Run(0.5f);
        Assert.Equal("unpaid:unpaid", outcome);
    }
}
