/*
 * Shows a countdown prompt that first sits at beginPos, then after 1.5 seconds flies toward a
 * target object while shrinking, and closes itself. Show packs the seconds and the target into the
 * show parameters. OnShow resets the countDown widget, starts the countdown with a localized
 * prefix and schedules UpdateUI. UpdateUI runs a 0.5-second world-space move and a 0.5-second
 * scale to 0.3 as one group, then closes the UI when the group finishes.
 */
using UnityEngine;

public class UICountDownPrompt : XUI
{
    int m_seconds;
    GameObject m_flyToGo;

    private UICountDownPrompt()
    {
    }

    // Use this for initialization
    protected override void OnStart()
    {
        base.OnStart();
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);
        m_seconds = e.ps.GetInt("seconds");
        m_flyToGo = e.ps.GetObject("flyToGo") as GameObject;

        Vector3 begPos = gameObject.FindSubObjectRecursive("beginPos").transform.localPosition;
        GameObject countDown = gameObject.FindSubObjectRecursive("countDown");
        // Resets the scale and position, which the previous show's tween left at 0.3 scale and at
        // the target.
        countDown.transform.localScale = Vector3.one;
        countDown.transform.localPosition = begPos;
        XBattleTimeCountDown countDownCp = countDown.GetComponentInChildren<XBattleTimeCountDown>();
        countDownCp.StartCountdown(m_seconds, XCountdown.MODE.M_S);
        countDownCp.before_string = Localization.Get("s_battle_count_down_prompt");
        // 等一会儿再播放动画
        TimeSequence seq = gameObject.CheckAddComponent<TimeSequence>();
        seq.AddDelayedAction(1.5f, null, delegate (object _ok, int _no)
        {
            UpdateUI(e.ps);
        });
        seq.Begin();
    }

    private void UpdateUI(JsonTree cfg)
    {
        // Without a target no tween runs, so the prompt stays open.
        if (m_flyToGo == null) return;
        Vector3 endPos = m_flyToGo.GetPosition();
        GameObject countDown = gameObject.FindSubObjectRecursive("countDown");

        UITweenSequence tSeq = countDown.CheckAddComponent<UITweenSequence>();
        // Cleared so only this show's tween group runs.
        tSeq.Clear();
        // 移动动画
        JsonTree positionTw = JsonTree.Create(new object[]
            {
                "type", "group",
                "value", JsonTree.Create(new object[]
                    {
                        "1", JsonTree.Create(new object[]
                            {
                                "type", "position",
                                "duration", 0.5f,
                                "position", endPos,
								"world_space", true
                            }),
						"2", JsonTree.Create(new object[]
                            {
                                "type", "scale",
                                "duration", 0.5f,
                                "scale", new Vector3(0.3f, 0.3f, 0.3f)
                            })
                    })
            });
        tSeq.AddTweener(positionTw);
        tSeq.SetOnFinished(delegate()
            {
                CloseUI();
            });
        tSeq.Begin();
    }

    public static void Show(int seconds, GameObject flyToGo)
    {
        UIMgr.instance.ShowUI("CountDownPromptUI",
            JsonTree.Create(new object[]
            {
                "seconds", seconds,
                "flyToGo", flyToGo
            }));
    }

    /// <summary>
    /// Editor context-menu entry: runs a 3-second prompt aimed at the endPos child.
    /// </summary>
    [ContextMenu("Show")]
    void Test()
    {
        Show(3, gameObject.FindSubObjectRecursive("endPos"));
    }
}
