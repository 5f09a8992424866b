/*
 * Shows a ticking countdown in the UILabel on the same object, as hours, minutes and seconds in
 * one of three layouts, with optional text before and after. StartCountdown stores the seconds,
 * mode and finish callback, sets the inherited wait interval and draws the first string. Start
 * enables the base class's smart update. Each SmartUpdate call takes one off the remainder, starts
 * a red ping-pong colour tween at five when flash is set, fires the callback once at zero, and
 * redraws the label.
 */
using UnityEngine;

/// <summary>
/// Script.
/// </summary>
public class XCountdown : XUIBehaviour
{
	public enum MODE
	{
		H_M_S,
		M_S,
		H_M,
	}

	enum STATE
	{
		RUN,
		OVER,
	}

	STATE m_state = STATE.OVER;

	MODE m_mode;
	
	int m_remainingSeconds;

	TweenColor m_lblTweenColor;
	
	UILabel m_label;
	
	EventDelegate.Callback m_cb;

	public string before_string
	{
		get;
		set;
	}

	public string after_string
	{
		get;
		set;
	}

	public bool flash
	{
		get;
		set;
	}

	void Start()
	{
		StartSmartUpdate();
	}

	public void StartCountdown(int seconds, MODE mode, EventDelegate.Callback cb)
	{
		m_remainingSeconds = seconds;
		m_mode = mode;
		m_waitInterval = 1;
		m_cb = cb;
		// The label is fetched here so the initial time is visible right away, before the first
		// tick.
		m_label = GetComponent<UILabel>();
		m_label.text = GetTimeString(m_remainingSeconds);
		m_label.color = Color.white;

		FlashLabel(false);

		m_state = STATE.RUN;
	}

	public void StartCountdown(int seconds, MODE mode)
	{
		StartCountdown(seconds,mode,null);
	}

	public void StopCountDown()
	{
		m_cb = null;
		// Stopping also wipes the before and after text, so callers must set them again before the
		// next StartCountdown.
		before_string = string.Empty;
		after_string = string.Empty;
		FlashLabel(false);
		m_state = STATE.OVER;
	}

	protected override void SmartUpdate()
	{
		if(m_state == STATE.OVER)
		{
			return;
		}

		base.SmartUpdate();
		if(m_label==null)
		{
			m_label = GetComponent<UILabel>();
		}

		int rs = GetRemainingSeconds();
		// The remainder passes through 5 only once on its way down, so the flash is started once
		// per run.
		if(flash && rs==5)
		{
			FlashLabel(true);
		}
		
		// The state ends here, but the label below is still redrawn with the final zero time.
		if(rs == 0)
		{
			m_state = STATE.OVER;
			if(m_cb!=null)
			{
				// The callback is cleared before it is invoked, so it runs only once. A new
				// callback set by a StartCountdown call inside it is kept.
				var cb = m_cb;
				m_cb = null;
				cb();
			}
		}

		m_label.text = GetTimeString(rs);
	}

	protected virtual int GetRemainingSeconds()
	{
		// Clamped at zero. Starting with 0 seconds reports 0 on the first tick and finishes
		// immediately.
		if(m_remainingSeconds>0)
		{
			m_remainingSeconds--;
		}
		
		return m_remainingSeconds;
	}

	protected void FlashLabel(bool b)
	{
		if(b)
		{
			if(m_lblTweenColor==null)
			{
				// The TweenColor component is added only once. TweenColor.Begin then restarts it
				// toward red over 0.5 s in ping-pong style.
				m_lblTweenColor = GameObjectComponentEx.CheckAddComponent<TweenColor>(m_label.gameObject);
				m_lblTweenColor.enabled = false;
			}
			m_lblTweenColor.enabled = true;

			TweenColor.Begin(m_label.gameObject,0.5f, Color.red).style = UITweener.Style.PingPong;
		}
		else if(m_lblTweenColor!=null)
		{
			m_lblTweenColor.enabled = false;
		}
	}

	private string GetTimeString(int remainingSeconds)
	{
		int hour,min,ses;
	
		GetTimeComponents(remainingSeconds, out hour, out min, out ses);

		string str = string.Empty;

		switch (m_mode)
		{
			case  MODE.H_M_S	:
				str = string.Format(before_string + "{0:D2}:{1:D2}:{2:D2}" + after_string, hour,min,ses);
				break;
			case MODE.H_M 	:
				str = string.Format(before_string + "{0:D2}:{1:D2}" + after_string, hour,min);
				break;
			case MODE.M_S 	:
				// M_S drops the hours, so 3725 seconds shows 02:05, while H_M shows 01:02.
				str = string.Format(before_string + "{0:D2}:{1:D2}" + after_string, min,ses);
				break;
		}

		return str;
	}
	
	public static void GetTimeComponents(int seconds, out int hours, out int mins, out int ses)
	{
		// Worked example: 3725 gives 1 hour, remainder 125, which is 2 minutes and 5 seconds.
		// Hours are not wrapped at 24.
		hours = (int)(seconds / 3600);
		
		int reserved = seconds % 3600;
		
		mins = (int)(reserved / 60);
		ses = reserved % 60;
	}


}
