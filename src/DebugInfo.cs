/*
 * Shows the average frames per second on a UILabel, refreshed once per updateInterval, and only
 * while isShowFps is true. The component turns itself off when no UILabel is present. Start sets
 * isShowFps back to false.
 */
using UnityEngine;

/// Simple FPS counter which allows you to see e.g. iPhone framerate.
public class DebugInfo : MonoBehaviour
{
    private float updateInterval = 1.0f;
    private float accum = 0;
    private float frames = 0;
    private float timeleft;

    private UILabel m_label;
    public static bool isShowFps = false;

    void Start()
    {
        m_label = GetComponent<UILabel>();
        if (!m_label)
        {
            print("FramesPerSecond needs a GUIText component!");
            enabled = false;
            return;
        }
        timeleft = updateInterval;
        isShowFps = false;
    }

    void Update()
    {
        if (!isShowFps)
            return;
        timeleft -= Time.deltaTime;
        // Each frame adds timeScale divided by deltaTime. For example, 60 frames of 1/60 s at a
        // timeScale of 1 sum to 3600, and 3600 / 60 shows "60".
        accum += Time.timeScale / Time.deltaTime;
        ++frames;

        if (timeleft <= 0.0)
        {
            m_label.text = "" + (accum / frames).ToString("f0");
            timeleft = updateInterval;
            accum = 0.0f;
            frames = 0;
        }
    }
}
