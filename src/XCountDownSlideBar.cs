/*
 * Animates a UISlider from full to empty, or from empty to full, over a given number of seconds
 * and calls a finish callback when it gets there. StartCountDown sets the starting slider value,
 * the target and the speed, then switches the state to sliding. Update moves the slider each frame
 * until it is within 0.0001 of the target. While the BarInfo child is active, its label shows the
 * elapsed fraction turned back into whole seconds, either as cur/max or through a caller-supplied
 * format delegate.
 */
using UnityEngine;
using System;

/// <summary>
/// 滑动条倒数计时器。
/// </summary>
public class XCountDownSlideBar : XUIBehaviour
{
	enum STATE
	{
		START_SLIDE,
		STOP_SLIDE,
	}

	UISlider m_sliderBar = null;

	STATE m_state = STATE.STOP_SLIDE;
	float m_targetValue; // between 0 to 1
	float m_speed = 1;
	int m_seconds;

	GameObject m_barInfo;

	EventDelegate.Callback m_cb;

	public delegate string XCountDownTextFormat(int cur, int max);
	XCountDownTextFormat m_formatCb;

	UISlider slideBar
	{
		get
		{
			if(m_sliderBar==null)
			{
				// Cached on first use. GetSlideValue and SetSlideValue are virtual and are the
				// only readers of this property.
				m_sliderBar = gameObject.GetComponentInChildren<UISlider>();
			}
			return m_sliderBar;
		}
	}

	void Start()
	{
		base.Start();

		// BarInfo starts hidden, so Update only writes its text after something else activates it.
		m_barInfo = GameObjectEx.FindSubObjectRecursive(gameObject,"BarInfo");
		if(m_barInfo!=null)
		{
			m_barInfo.SetActive(false);
		}
	}

	void Update()
	{
		if(m_state == STATE.STOP_SLIDE)
		{
			return;
		}

		float curValue = GetSlideValue();

		float durationInDistance = Mathf.Abs(m_targetValue - curValue);

		// The state is set to stopped before the callback runs. That way a callback that calls
		// StartCountDown again leaves the new slide running instead of having it overwritten.
		if(durationInDistance < 0.0001f)
		{
			m_state = STATE.STOP_SLIDE;

			if(m_cb!=null)
			{
				m_cb();
			}

			return;
		}

		// Speed is a fraction of the whole bar per second, so dividing by the remaining distance
		// makes Lerp move exactly speed*deltaTime. For example, with 10 seconds speed is 0.1; at
		// 60 fps with 0.5 left, t is about 0.0033, which moves about 0.00167 of the bar. Lerp
		// clamps t to 1, so the last step lands on the target.
		float percentInDistance = m_speed * Time.deltaTime / durationInDistance;
		float value = Mathf.Lerp(curValue, m_targetValue, percentInDistance);
		SetSlideValue(value);

		if(m_barInfo!=null && m_barInfo.activeSelf)
		{
			if(m_formatCb!=null)
			{
				// Seconds are scaled by the current slider value. For example, 30 seconds at value
				// 0.5 shows 15/30, so a countdown from 1 to 0 counts the label down.
				m_barInfo.GetComponentInChildren<UILabel>().text = m_formatCb(Convert.ToInt32(m_seconds*value),m_seconds);
			}
			else
			{
				m_barInfo.GetComponentInChildren<UILabel>().text = Convert.ToInt32(m_seconds*value) + "/" + m_seconds;
			}
		}
	}

	protected virtual void SetSlideValue(float value)
	{
		slideBar.value = value;
	}

	protected virtual float GetSlideValue()
	{
		return slideBar.value;
	}
	
	public void StartCountDown(int seconds)
	{
		StartCountDown(seconds,true);
	}
	
	/// <summary>
	/// Starts the count down.
	/// </summary>
	/// <param name="seconds">Seconds.</param>
	/// <param name="isCountDown">倒数</param>
	public void StartCountDown(int seconds, bool isCountDown)
	{
		// Seconds must be positive because the speed below divides by it.
		GlobalManager.Assert(seconds>0);
		if(isCountDown)
		{
			SetSlideValue(1);
			m_targetValue  = 0;
		}
		else
		{
			SetSlideValue(0);
			m_targetValue  = 1;
		}

		m_seconds = seconds;

		// A full bar is a distance of 1, so 1/seconds is the fraction of the bar covered per
		// second.
		m_speed   = 1.0f/seconds;
		m_state   = STATE.START_SLIDE;
	}

	/// <summary>
	/// Sets the on finish.
	/// </summary>
	/// <param name="cb">Cb.</param>
	public void SetOnFinish(EventDelegate.Callback cb)
	{
		m_cb = cb;
	}

	public void FormatBarInfoText(XCountDownTextFormat cb)
	{
		m_formatCb = cb;
	}
}
