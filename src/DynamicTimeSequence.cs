using System.Collections.Generic;
using UnityEngine;

// Queue of actions at absolute times (Time.time), kept in time order; each runs once its time has
// come and then leaves the queue. this[count - 1] is the latest queued action.
public class DynamicTimeSequence : MonoBehaviour
{
	public class TimedAction
	{
		public float time;
		public object userdata;
		public System.Action<object> action;
	}

	List<TimedAction> m_actions = new List<TimedAction>();

	public int count
	{
		get { return m_actions.Count; }
	}

	public TimedAction this[int index]
	{
		get { return m_actions[index]; }
	}

	public void AddTimedAction(float time, object userdata, System.Action<object> action)
	{
		TimedAction a = new TimedAction();
		a.time = time;
		a.userdata = userdata;
		a.action = action;
		int i = m_actions.Count;
		while (i > 0 && m_actions[i - 1].time > time)
		{
			--i;
		}
		m_actions.Insert(i, a);
	}

	void Update()
	{
		while (m_actions.Count > 0 && m_actions[0].time <= Time.time)
		{
			TimedAction a = m_actions[0];
			m_actions.RemoveAt(0);
			a.action(a.userdata);
		}
	}
}
