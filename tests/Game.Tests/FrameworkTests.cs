/*
 * Exercises the framework pieces in process, without the host: EventController listener rules,
 * XSmartBehaviour interval ticks on a clock that can be paused, and XRandom seeding. Engine.Step
 * and Engine.Run advance frames, so destruction and timed updates take effect only inside one of
 * them.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The game framework's rules that jobs rest on: events, SmartUpdate timing, seeded random.
public class FrameworkTests
{
    public class Owner : MonoBehaviour { }

    /// <summary>
    /// Sets a 0.5-second interval in OnStart and records the component's own clock at each tick, so
    /// gaps and counts can be checked.
    /// </summary>
    public class Ticker : XSmartBehaviour
    {
        public List<float> ticks = new List<float>();
        protected override void OnStart() { m_waitInterval = 0.5f; StartSmartUpdate(); }
        protected override void SmartUpdate() { ticks.Add(GetTime()); }
    }

    /// <summary>
    /// Unity's Object.Destroy is deferred, so a frame step follows to complete it.
    /// </summary>
    static void Destroy(params GameObject[] gos)
    {
        foreach (var g in gos) Object.Destroy(g);
        Engine.Step();
    }

    [Fact]
    public void EventsReachListenersInOrderAndSettingAgainReplaces()
    {
        var go = new GameObject("events");
        var ec = go.AddComponent<EventController>();
        var o1 = go.AddComponent<Owner>();
        var o2 = go.AddComponent<Owner>();
        var log = new List<string>();
        ec.SetEventListener("hit", o2, e => log.Add("o2:" + e.ps.GetInt("n")));
        for (int i = 0; i < 2; i++)
        {
            // k copies i so each lambda keeps its own value instead of sharing the loop variable.
            int k = i;
            ec.SetEventListener("hit", o1, e => log.Add("o1#" + k + ":" + e.ps.GetInt("n")));
        }
        ec.SetEventListener("other", o1, e => log.Add("other"));
        ec.FireEvent("hit", JsonTree.Create("n", 5));
        // o1's second SetEventListener replaced its first (k = 1 survives), o2 set first is called
        // first, and "other" is never fired.
        Assert.Equal(new[] { "o2:5", "o1#1:5" }, log);
        Destroy(go);
    }

    [Fact]
    public void RemovedListenersAndThoseOfDestroyedOwnersAreNotCalled()
    {
        var go = new GameObject("events");
        var ec = go.AddComponent<EventController>();
        var a = go.AddComponent<Owner>();
        var gone = new GameObject("gone").AddComponent<Owner>();
        var log = new List<string>();
        CsCallbackFunc late = e => log.Add("late");
        CsCallbackFunc second = e => log.Add("second");
        CsCallbackFunc removed = e => log.Add("removed");
        // This listener edits the list mid-fire: a null owner still removes second (set with owner
        // a) in this very fire, while late is added only from the next fire.
        ec.SetEventListener("hit", a, e =>
        {
            log.Add("first");
            ec.RemoveEventListener("hit", null, second);
            ec.SetEventListener("hit", null, late);
        });
        ec.SetEventListener("hit", a, second);
        ec.SetEventListener("hit", a, removed);
        ec.SetEventListener("hit", gone, e => log.Add("gone"));
        ec.RemoveEventListener("hit", a, removed);
        Destroy(gone.gameObject);
        ec.FireEvent("hit", JsonTree.Empty);
        Assert.Equal(new[] { "first" }, log);
        log.Clear();
        ec.FireEvent("hit", JsonTree.Empty);
        Assert.Equal(new[] { "first", "late" }, log);
        Destroy(go);
    }

    [Fact]
    public void SmartUpdateRunsAtItsIntervalOnItsOwnClockAndNotWhilePaused()
    {
        var go = new GameObject("ticker");
        var t = go.AddComponent<Ticker>();
        // Five ticks in 2.05 seconds at 0.5-second intervals means the first tick comes at the
        // start.
        Engine.Run(2.05f);
        Assert.Equal(5, t.ticks.Count);
        // Each gap may exceed 0.5 seconds by at most one frame, since ticks fall on frame
        // boundaries.
        for (int i = 1; i < t.ticks.Count; i++) Assert.InRange(t.ticks[i] - t.ticks[i - 1], 0.5f - 1e-3f, 0.5f + Engine.FrameTime + 1e-3f);
        t.Pause();
        float at = t.GetTime();
        Engine.Run(1f);
        Assert.Equal(5, t.ticks.Count);
        // While paused the component's clock stands still, even though the engine ran a full
        // second.
        Assert.Equal(at, t.GetTime());
        t.Resume();
        Engine.Run(0.4f);
        Assert.Equal(6, t.ticks.Count);
        // After Resume the clock advances only by the 0.4 seconds run, starting from where it
        // stopped.
        Assert.InRange(t.GetTime(), at + 0.4f - 1e-3f, at + 0.4f + 1e-3f);
        t.StopSmartUpdate();
        Engine.Run(1f);
        Assert.Equal(6, t.ticks.Count);
        Destroy(go);
    }

    [Fact]
    public void SeededRandomRepeatsItsSequence()
    {
        var a = XRandom.NewXRandom();
        uint seed = a.InitSeed();
        var first = new List<float>();
        for (int i = 0; i < 200; i++) first.Add(a.value);
        var b = new XRandom();
        b.SetSeed(seed);
        for (int i = 0; i < 200; i++) Assert.Equal(first[i], b.value);
        // 0.99999994f is the largest float below 1, so every value lies in [0, 1).
        Assert.All(first, v => Assert.InRange(v, 0f, 0.99999994f));
        b.SetSeed(seed + 1);
        Assert.NotEqual(first[0], b.value);
        b.SetSeed(seed);
        Assert.InRange(b.Range(3f, 5f), 3f, 5f);
    }
}
