/*
 * Shows a short message and closes itself once m_delayTime has run down, counted in SmartUpdate. A
 * message starting with "s_" is treated as a localization key; any other message is shown as
 * given.
 */
using UnityEngine;

public class UIAutoHiddenMessage : XUI
{
    enum STATE
    {
        HIDDEN,
        SHOW,
    }

    private float m_hiddenTime;
    private STATE m_state;

    public float m_delayTime = 3.0f;

    private UIAutoHiddenMessage()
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

        // 给Label赋值
        string msg = e.ps.GetString("msg");

        if (msg.StartsWith("s_"))
        {
            this.xWidget<UILabel>("Label").SetTextKey(msg);
        }
        else
        {
            this.xWidget<UILabel>("Label").text = msg;
        }

        m_hiddenTime = m_delayTime;
        m_state = STATE.SHOW;
    }


    protected override void SmartUpdate()
    {
        if (m_state == STATE.SHOW)
        {
            // Each tick removes m_waitInterval, so a 3.0 delay with a 0.5 interval closes on the
            // sixth tick; showing again resets the countdown.
            m_hiddenTime -= m_waitInterval;

            if (m_hiddenTime <= 0)
            {
                m_state = STATE.HIDDEN;

                this.xWidget<UILabel>("Label").text = string.Empty;
                CloseUI();
            }
        }
    }
}
