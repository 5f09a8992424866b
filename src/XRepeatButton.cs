/*
 * Repeats clicks while held. The first fires 0.8 s after pressing, then the gaps shrink. Each fire
 * passes the running count to the listener, or sends OnClick when none is set. Releasing, dragging
 * or disabling cancels the repeat.
 */
using UnityEngine;

public class XRepeatButton : XUIBehaviour
{
    public delegate void RepeatButtonCallback(int clickCount);

	bool m_isPressed = false;
	float m_nextClickTime = 0;
    int m_clickCount = 0;
    float m_interval = 0.2f;
    float m_pressDelay = 0.8f;
    float m_increaseFactor = 1.0f;

    RepeatButtonCallback m_cb = null;

	public XRepeatButton ()
    {
	}

    protected override void OnStart()
    {
        base.OnStart();
        m_waitInterval = 0.02f;
    }

	void OnPress (bool isPressed)
	{
		m_isPressed = isPressed;
        m_increaseFactor = 1.0f;
		m_clickCount = 0;
		m_nextClickTime = Time.time + m_pressDelay;
        if (isPressed)
            StartSmartUpdate();
        else
            CancelPress();
	}
	void OnDrag (Vector2 delta)
	{
		CancelPress();
	}
    protected void OnDisable()
    {
        CancelPress();
        base.OnDisable();
    }
    public void CancelPress() {
		m_isPressed = false;
        StopSmartUpdate();
	}

	/// <summary>
	/// Each fire raises the exponent by 0.25 from 1, giving gaps of 0.2^1.25 ≈ 0.134 s, then
	/// 0.2^1.5 ≈ 0.089 s, and so on. After 32 fires the exponent reaches 9 and the gap becomes 0,
	/// so it fires on every update tick.
	/// </summary>
	protected override void SmartUpdate ()
	{
        if ( m_isPressed && Time.time >= m_nextClickTime ) {
            float timeDelta = 0f;
            if (m_increaseFactor < 9.0f) {
                m_increaseFactor += 0.25f;
                timeDelta = (float)Mathf.Pow(m_interval, m_increaseFactor);
            }
            m_nextClickTime = Time.time + timeDelta;
            ++m_clickCount;
            if (m_cb != null) {
                m_cb(m_clickCount);
            } else {
				SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
			}
        }
	}

    public void SetListener(RepeatButtonCallback cb)
    {
        m_cb = cb;
    }
}
