using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

// One game, as a player starts it: the game server stand-in in this process on a free 127.0.0.1 port,
// and the host as its own process (fresh data folder, Resources copied with server.json pointed at
// that port), driven by the host's typed commands. Server.State is the player's state on the server.
public class GameRun : IDisposable
{
    public static readonly string Res = Path.Combine(AppContext.BaseDirectory, "Resources");
    public readonly GameServer.Server Server;
    public readonly string Dir;

    // From the logo to MainUI as the account "player" (the tests add it to the server).
    public static readonly string[] Login = { "wait 5", "click /Desktop/NoticeUI/UI/ok", "wait 2", "click /Desktop/PlatformLoginUI/UI/enter_game", "wait 2",
        "input /Desktop/LoginUI/UI/username player", "input /Desktop/LoginUI/UI/password 123456", "click /Desktop/LoginUI/UI/Login", "wait 5" };

    public GameRun()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        Dir = Path.Combine(Path.GetTempPath(), "gamerun-" + Guid.NewGuid().ToString("N"));
        foreach (var f in Directory.GetFiles(Res, "*", SearchOption.AllDirectories))
        {
            var to = Path.Combine(Dir, "Resources", Path.GetRelativePath(Res, f));
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            File.Copy(f, to);
        }
        var sj = Path.Combine(Dir, "Resources", "server.json");
        File.WriteAllText(sj, File.ReadAllText(sj).Replace("127.0.0.1:18080", "127.0.0.1:" + port));
        Server = new GameServer.Server(Res);
        Server.Log = s => { };
        Server.Start(port);
    }

    // Plays the commands (then quit) in a new host process and returns what it printed.
    public string Play(params string[] commands)
    {
        var psi = new ProcessStartInfo("dotnet")
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
        };
        foreach (var a in new[] { Path.Combine(AppContext.BaseDirectory, "Host.dll"), Path.Combine(Dir, "data"), Path.Combine(Dir, "Resources") })
            psi.ArgumentList.Add(a);
        using (var p = Process.Start(psi))
        {
            Task<string> err = p.StandardError.ReadToEndAsync();
            Task<string> output = p.StandardOutput.ReadToEndAsync();
            foreach (var c in commands) p.StandardInput.WriteLine(c);
            p.StandardInput.WriteLine("quit");
            p.StandardInput.Close();
            if (!p.WaitForExit(240000)) { p.Kill(true); throw new TimeoutException(output.Result); }
            Last = output.Result;
            Errors = err.Result;
            return Last;
        }
    }

    public string Last, Errors;

    public void Dispose()
    {
        Server.Stop();
        try { Directory.Delete(Dir, true); } catch (IOException) { }
    }
}
