using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

// The game components' rules that jobs rest on: camera state changes and animation events.
public class ComponentTests
{
    /// <summary>
    /// Wraps JSON text as a JsonTree, the form the camera states take their "to" pose in.
    /// </summary>
    static JsonTree Pose(string json)
    {
        var t = new JsonTree();
        t.SetJsonString(json);
        return t;
    }

    /// <summary>
    /// An offset from the target of (0,5,-10), 30 degrees down about x, blended over 0.5 s: a
    /// target at (10,0,0) gives a camera at (10,5,-10).
    /// </summary>
    static readonly string Back = "{\"position\":[0,5,-10],\"rotation\":[30,0,0],\"time\":0.5}";

    static void AssertNear(Vector3 expected, Vector3 actual)
    {
        // Blended positions are floats, so they are compared within a millimetre, not exactly.
        Assert.True(Vector3.Distance(expected, actual) < 1e-3f, expected + " != " + actual);
    }

    static void Destroy(params GameObject[] gos)
    {
        foreach (var g in gos) Object.Destroy(g);
        // One frame is stepped after the destroy calls, since Object.Destroy takes effect only
        // when the frame ends.
        Engine.Step();
    }

    // As GuideManager pans to an object: the camera blends to the target plus the "to" pose, completes once, then follows.
    [Fact]
    public void CameraFollowStateBlendsToItsTargetCompletesAndFollows()
    {
        var cam = new GameObject("cam");
        var cc = cam.AddComponent<CameraController>();
        var target = new GameObject("target");
        target.transform.position = new Vector3(10, 0, 0);
        int done = 0;
        var ps = JsonTree.Create("target", target, "not_reset_look_at", false, "to", Pose(Back));
        ps.SetEventCallback("on_complete", e => done++);
        cc.GotoState("FollowObject", true, false, ps);
        Engine.Run(0.2f);
        Assert.Equal(0, done);
        // The camera starts at the origin. After 0.2 s of the 0.5 s blend it must be between the
        // origin and the target's x of 10.
        Assert.InRange(cam.transform.position.x, 0.5f, 9.5f);
        Engine.Run(0.4f);
        Assert.Equal(1, done);
        AssertNear(new Vector3(10, 5, -10), cam.transform.position);
        Assert.True(Quaternion.Angle(Quaternion.Euler(30, 0, 0), cam.transform.rotation) < 0.1f);
        target.transform.position = new Vector3(20, 0, 0);
        // A single frame after the target moves carries the camera along: it follows at once, and
        // on_complete does not fire again.
        Engine.Step();
        AssertNear(new Vector3(20, 5, -10), cam.transform.position);
        Assert.Equal(1, done);
        Destroy(cam, target);
    }

    // As FormationController's close-up: "can_transfer" false refuses other states until complete; Idle and a forced change still go.
    [Fact]
    public void CameraStateThatRefusesTransferHoldsUntilCompleteUnlessIdleOrForced()
    {
        var cam = new GameObject("cam");
        var cc = cam.AddComponent<CameraController>();
        var hero = new GameObject("hero");
        var far = new GameObject("far");
        far.transform.position = new Vector3(100, 0, 0);
        int closeups = 0;
        // This state gets its completion callback as a CsCallbackFunc entry in the parameters, not
        // through SetEventCallback.
        JsonTree Closeup() => JsonTree.Create("target", hero, "can_transfer", false, "on_complete", (CsCallbackFunc)(e => closeups++));
        JsonTree FollowFar() => JsonTree.Create("target", far, "to", Pose(Back));

        cc.GotoState("Closeup", Closeup());
        // Refused because Closeup set can_transfer false. After 1.5 s the camera is at the
        // close-up pose (0,1.5,3) from the hero at the origin, not at far.
        cc.GotoState("FollowObject", FollowFar());
        Engine.Run(1.5f);
        AssertNear(new Vector3(0, 1.5f, 3), cam.transform.position);
        Assert.Equal(0, closeups);
        Engine.Run(0.6f);
        Assert.Equal(1, closeups);
        // Once the close-up has completed, the same request goes through, and 0.6 s covers the 0.5
        // s blend.
        cc.GotoState("FollowObject", FollowFar());
        Engine.Run(0.6f);
        AssertNear(new Vector3(100, 5, -10), cam.transform.position);

        cc.GotoState("Closeup", Closeup());
        Engine.Run(0.2f);
        // Idle is accepted mid close-up, and the camera then stays put even though the hero moves
        // 50 units.
        cc.GotoState("Idle");
        Vector3 held = cam.transform.position;
        hero.transform.position = new Vector3(0, 0, 50);
        Engine.Run(1f);
        AssertNear(held, cam.transform.position);

        cc.GotoState("Closeup", Closeup());
        Engine.Run(0.2f);
        // The true, false form forces the change past the refusing state. The interrupted
        // close-ups never complete, so closeups stays 1.
        cc.GotoState("FollowObject", true, false, FollowFar());
        Engine.Run(0.6f);
        AssertNear(new Vector3(100, 5, -10), cam.transform.position);
        Assert.Equal(1, closeups);
        Destroy(cam, hero, far);
    }

    // As the skill states time their hits: each event fires once at its time after it was added, in time order.
    [Fact]
    public void AnimationEventsFireAtTheirTimeInOrder()
    {
        var unit = new GameObject("unit");
        var ac = unit.AddComponent<AnimationController>();
        var fired = new List<KeyValuePair<string, float>>();
        // Firing times are measured from when the events were added.
        float t0 = Time.time;
        void Add(float at, string name) => ac.AddAnimationEvent(at, e => fired.Add(new KeyValuePair<string, float>(name, Time.time - t0)));
        Add(0.5f, "b");
        Add(0.2f, "a");
        Add(0.5f, "c");
        // This callback adds an event 0.3 s after it fires itself, so "chained" is due at 0.6,
        // after a, b and c.
        ac.AddAnimationEvent(0.3f, e => Add(0.3f, "chained"));
        Engine.Run(0.1f);
        Assert.Empty(fired);
        Engine.Run(1f);
        // b and c share 0.5 s and fire in the order they were added.
        Assert.Equal(new[] { "a", "b", "c", "chained" }, fired.ConvertAll(kv => kv.Key));
        float[] due = { 0.2f, 0.5f, 0.5f, 0.6f };
        // Events fire on frame boundaries, so each may land up to two frames after its due time
        // but never before it.
        for (int i = 0; i < due.Length; i++) Assert.InRange(fired[i].Value, due[i] - 1e-3f, due[i] + 2 * Engine.FrameTime + 1e-3f);
        Destroy(unit);
    }

    [Fact]
    public void AnimationEventsWaitWhilePausedAndClearDropsThem()
    {
        var unit = new GameObject("unit");
        var ac = unit.AddComponent<AnimationController>();
        var fired = new List<string>();
        Engine.Step();
        ac.AddAnimationEvent(0.3f, e => fired.Add("hit"));
        ac.Pause();
        Engine.Run(1f);
        Assert.Empty(fired);
        // While paused for a second the 0.3 s delay does not run down. After resuming, 0.2 s is
        // too little and 0.4 s is enough.
        ac.Resume();
        Engine.Run(0.2f);
        Assert.Empty(fired);
        Engine.Run(0.2f);
        Assert.Equal(new[] { "hit" }, fired);
        ac.AddAnimationEvent(0.1f, e => fired.Add("cleared"));
        // Clearing drops the pending event, so it never fires.
        ac.ClearAnimationEvent();
        Engine.Run(0.5f);
        Assert.Equal(new[] { "hit" }, fired);
        Destroy(unit);
    }
}

// Screens for the record test: full-screen pages and a pop-up that take part in going back.
public class RecordTestPage : XUI
{
    public static Dictionary<string, JsonTree> shown = new Dictionary<string, JsonTree>();
    public RecordTestPage() { uiType = UI_TYPE.FULL_SCREEN; isNeedGoBack = true; }
    /// <summary>
    /// Keeps the parameters a page was shown with, so the test can check the restore passes them
    /// back.
    /// </summary>
    protected override void OnShow(XEvent e) { base.OnShow(e); shown[gameObject.name] = e.ps; }
}

public class RecordTestPopup : XUI
{
    public RecordTestPopup() { isNeedGoBack = true; }
}

// UIOpenRecordMgr's last-screen rule, in the booted game: after the screens are torn down (a scene change), ShowLastUIAsync shows the last page with its parameters and its pop-ups; MainUI when none.
[Collection("InProcessGame")]
public class ComponentTestsInGame
{
    /// <summary>
    /// The shared booted game. Its Resources folder is where the test prefabs are written.
    /// </summary>
    readonly InProcessGame m_game;

    public ComponentTestsInGame(InProcessGame game) { m_game = game; }

    void ShowLast()
    {
        // ShowLastUIAsync is a coroutine. It is started on GlobalManager, and 60 frames are
        // stepped so it can finish before the checks.
        GlobalManager.instance.StartCoroutine(UIOpenRecordMgr.instance.ShowLastUIAsync());
        for (int i = 0; i < 60; i++) Engine.Step();
    }

    [Fact]
    public void ShowLastUIAsyncShowsTheLastRecordedPageOrMainUI()
    {
        foreach (var n in new[] { "RecordPageA", "RecordPageB" })
            File.WriteAllText(Path.Combine(m_game.Resources, "UI", n + ".prefab"), "{\"name\":\"" + n + "\",\"components\":[{\"type\":\"RecordTestPage\"},{\"type\":\"UIPanel\"}]}");
        File.WriteAllText(Path.Combine(m_game.Resources, "UI", "RecordPopup.prefab"), "{\"name\":\"RecordPopup\",\"components\":[{\"type\":\"RecordTestPopup\"},{\"type\":\"UIPanel\"}]}");
        var ui = UIMgr.instance;
        // Starts from an empty record, so screens shown by earlier tests do not count.
        UIOpenRecordMgr.instance.Init();
        ui.ShowUI("RecordPageA", JsonTree.Create("tab", "a"));
        ui.ShowUI("RecordPopup");
        ui.ShowUI("RecordPageB", JsonTree.Create("tab", "b"));
        Engine.Step();
        // Tears down every screen as a scene change would, leaving only the record to restore
        // from.
        ui.ResetAllUI();
        Engine.Step();
        RecordTestPage.shown.Clear();
        ShowLast();
        Assert.True(ui.IsUIActive("RecordPageB"));
        Assert.False(ui.IsUIActive("RecordPageA") || ui.IsUIActive("RecordPopup"));
        Assert.Equal("b", RecordTestPage.shown["RecordPageB"].GetString("tab"));

        // Closing B removes it from the record, so A and the pop-up shown over it become the last
        // screens.
        ui.CloseUI("RecordPageB");
        ui.ResetAllUI();
        Engine.Step();
        ShowLast();
        Assert.True(ui.IsUIActive("RecordPageA") && ui.IsUIActive("RecordPopup"));
        Assert.False(ui.IsUIActive("RecordPageB"));
        Assert.Equal("a", RecordTestPage.shown["RecordPageA"].GetString("tab"));

        // With an empty record, the restore falls back to MainUI.
        UIOpenRecordMgr.instance.Init();
        ui.ResetAllUI();
        Engine.Step();
        ShowLast();
        Assert.True(ui.IsUIActive("MainUI"));
        Assert.False(ui.IsUIActive("RecordPageA"));
        // Empties the record and the screens again, so later tests in the shared game start clean.
        UIOpenRecordMgr.instance.Init();
        ui.ResetAllUI();
        Engine.Step();
    }
}
