// The start: does Unity's part. Usage: Host [DATA_DIR [RESOURCES_DIR]]  (or env GAME_DATA_DIR); reads commands from stdin (see HostShell).
using System;
using UnityEngine;

class Program
{
    static int Main(string[] args)
    {
        HostShell.Setup(args.Length > 1 ? args[1] : null, args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("GAME_DATA_DIR"));
        var shell = new HostShell();
        shell.BuildScene();
        Engine.Step();
        string line;
        while (!shell.quit && (line = Console.ReadLine()) != null)
        {
            string r;
            try { r = shell.Execute(line); }
            catch (Exception e) { r = "error " + e.Message; }
            if (r != null) Console.WriteLine(r);
        }
        if (!shell.quit) Application.Quit();
        return 0;
    }
}
