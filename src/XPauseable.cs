using UnityEngine;

// Plain object with its own clock: GetTime counts seconds since Init, stops while paused, and
// AddSeconds moves it forward (tests use that to skip time).
public class XPauseable
{
	private bool m_paused = false;
	private float m_startTime = 0f;
	private float m_pauseTime = 0f;
	private float m_offset = 0f;

	public void Init()
	{
		m_startTime = Time.time;
		m_pauseTime = m_startTime;
		m_offset = 0f;
	}

	public float GetTime()
	{
		return (m_paused ? m_pauseTime : Time.time) - m_startTime + m_offset;
	}

	public void AddSeconds(float t)
	{
		m_offset += t;
	}

	public virtual bool IsPause()
	{
		return m_paused;
	}

	public virtual void Pause()
	{
		if (m_paused)
		{
			return;
		}
		m_paused = true;
		m_pauseTime = Time.time;
	}

	public virtual void Resume()
	{
		if (!m_paused)
		{
			return;
		}
		m_paused = false;
		m_offset -= Time.time - m_pauseTime;
	}
}
