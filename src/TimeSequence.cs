using System.Collections.Generic;
using UnityEngine;

// Called for a delayed action with its userdata and its number (0 for the first action added
// since Clear, 1 for the next...).
public delegate void TimeSequenceCallBack(object userdata, int no);

// Runs delayed actions on a timeline that starts at Begin: each action fires once, in time order
// (actions with the same time in the order they were added). Pause stops the timeline, e.g. while
// another screen is shown; Resume continues it.
public class TimeSequence : MonoBehaviour
{
	class DelayedAction
	{
		public float time;
		public object userdata;
		public TimeSequenceCallBack cb;
		public int no;
	}

	List<DelayedAction> m_actions = new List<DelayedAction>();
	int m_count = 0;
	float m_time = 0f;
	bool m_running = false;
	bool m_paused = false;

	public void AddDelayedAction(float time, object userdata, TimeSequenceCallBack cb)
	{
		DelayedAction a = new DelayedAction();
		a.time = time;
		a.userdata = userdata;
		a.cb = cb;
		a.no = m_count++;
		m_actions.Add(a);
	}

	public void Begin()
	{
		m_time = 0f;
		m_running = true;
		m_paused = false;
	}

	public void Clear()
	{
		m_actions.Clear();
		m_count = 0;
		m_time = 0f;
		m_running = false;
		m_paused = false;
	}

	public void Pause()
	{
		m_paused = true;
	}

	public void Resume()
	{
		m_paused = false;
	}

	void Update()
	{
		if (!m_running || m_paused)
		{
			return;
		}
		m_time += Time.deltaTime;
		// An action may pause or clear the sequence, or add actions; each step looks again.
		while (m_running && !m_paused)
		{
			DelayedAction next = null;
			foreach (DelayedAction a in m_actions)
			{
				if (a.time <= m_time && (next == null || a.time < next.time))
				{
					next = a;
				}
			}
			if (next == null)
			{
				break;
			}
			m_actions.Remove(next);
			next.cb(next.userdata, next.no);
		}
	}
}
