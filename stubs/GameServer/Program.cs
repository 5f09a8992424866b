// Stand-in game server entry: `dotnet run --project stubs/GameServer -- [port] [configDir] [wwwDir]` serves on 127.0.0.1 and logs each route.
using System;
using System.Threading;

namespace GameServer
{
    class Program
    {
        static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 18080;
            var server = new Server(args.Length > 1 ? args[1] : null, args.Length > 2 ? args[2] : null);
            // A returning player for manual runs (new accounts come from quavenorUserMgr/register).
            server.Player.AddAccount("player", "123456", "sy", true);
            // A tester for the test panel (ActorDetailUI -> test), whose commands open the rest of the game.
            server.Player.AddTester("tester", "123456");
            server.Start(port);
            Console.WriteLine("game server on http://127.0.0.1:" + port + "/ (accounts player and tester, password 123456)");
            var quit = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; quit.Set(); };
            quit.WaitOne();
            server.Stop();
            return 0;
        }
    }
}
