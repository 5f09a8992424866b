using System.Linq;
using Xunit;
public class EconomyScratch
{
    [Fact]
    public void Scratch()
    {
        using (var run = new GameRun())
        {
            var a = run.Server.Player.AddAccount("player", "123456", "sy", true).Actor;
            a["level"] = 10; a["b_score"] = 150;
            var cmds = System.IO.File.ReadAllLines("/tmp/economy/login.txt").Concat(System.IO.File.ReadAllLines("/tmp/economy/scratch.txt")).ToArray();
            var o = run.Play(cmds);
            System.IO.File.WriteAllText("/tmp/economy/scratch-out.txt", o + "\n---ERR---\n" + run.Errors);
        }
    }
}
