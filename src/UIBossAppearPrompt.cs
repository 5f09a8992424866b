/*
 * Pops in by scaling its top frame from 2x down to normal over 0.2 s. It then counts down the
 * configured keep time through SmartUpdate and closes itself.
 */
using UnityEngine;

public class UIBossAppearPrompt : XUI
{
    enum STATE
    {
        HIDDEN = 0,
        SHOW
    }

    private float m_hiddenTime;
    STATE m_state;

    private UIBossAppearPrompt()
    {

    }

    protected override void OnStart()
    {
        base.OnStart();

        StartSmartUpdate();
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);

        UITweenSequence seq = topFrame.CheckAddComponent<UITweenSequence>();
        topFrame.transform.localScale = Vector3.one * 2;
        seq.Clear();
        seq.AddTweener(JsonTree.Create(
            "type", "scale",
            "duration", .2f,
            "scale", Vector3.one
            ));
        seq.Begin();

        m_hiddenTime = ConfigManager.misc.GetFloat("boss_appear_prompt_keep_time");
        m_state = STATE.SHOW;
    }

    protected override void SmartUpdate()
    {
        if (m_state == STATE.SHOW)
        {
            // Each tick subtracts m_waitInterval. With a keep time of 3 and an interval of 0.5,
            // the prompt closes on the sixth tick.
            m_hiddenTime -= m_waitInterval;
            if (m_hiddenTime <= 0)
            {
                // Switching to HIDDEN stops the countdown until the next show resets it.
                m_state = STATE.HIDDEN;
                CloseUI();
            }
        }
    }
}
