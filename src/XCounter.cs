/*
 * Animates an integer shown in the UILabel on the same object from a start value to a target over
 * a duration, then stops. StartCount records the end points and the start time. Update
 * interpolates linearly by elapsed time and writes either a localized format string filled with
 * the value, or the value with prefix and suffix.
 */
using UnityEngine;

public class XCounter : MonoBehaviour
{
	int m_initValue;
	int m_targetValue;

	float m_duration;
	float m_startTime;

	private string m_before_string = string.Empty;

	public string before_string
	{
		get{ return m_before_string; }
		set{ m_before_string = value; }
	}

	private string m_after_string = string.Empty;

	public string after_string
	{
		get{ return m_after_string; }
		set{ m_after_string = value; }
	}

	private string m_format_string = string.Empty;

	public string format_string
	{
		get{ return m_format_string; }
		set{ m_format_string = value; }
	}

	UILabel m_label;
	
	enum STATE
	{
		IDLE,
		RUN,
		OVER,
	}
	
	STATE m_state;

	public void StartCount(int initValue, int targetValue, float duration)
	{
		m_initValue = initValue;
		m_targetValue = targetValue;
		m_duration = duration;
		m_startTime = Time.time;
		m_label = GetComponent<UILabel>();
		m_state = STATE.RUN;
	}
	
	void Update()
	{
		if(m_state != STATE.RUN)
		{
			return;
		}

		// For example, counting 0 to 100 over 2 s: after 0.5 s percent is 0.25 and the value is
		// 25. The clamp holds the value at the target once the duration has passed.
		float percent = (Time.time - m_startTime) / m_duration;
		percent = Mathf.Clamp01 (percent);
		int idx = Mathf.RoundToInt(Mathf.Lerp(m_initValue, m_targetValue, percent));

		// format_string is a localization key, and the value fills its {0} placeholder. Prefix and
		// suffix are ignored in this case.
		if(!string.IsNullOrEmpty(format_string))
		{
			m_label.text = string.Format(Localization.Get(format_string), idx.ToString());
		}
		else
		{
			m_label.text = before_string + idx.ToString() + after_string;
		}

		// Stops only once the rounded value equals the target, which the clamp guarantees after
		// the duration.
		if( idx == m_targetValue)
		{
			m_state = STATE.OVER;
		}
	}
}
