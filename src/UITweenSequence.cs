using System.Collections.Generic;
using UnityEngine;

// Plays NGUI tweens on this object one after the other, then calls the finished callback.
// A tweener is {"type": "scale"|"position"|"alpha", "duration", and "scale" (Vector3),
// "position" (Vector3, "world_space") or "alpha" (float, 0 if missing)}, or {"type": "group",
// "value": {"1": tweener, "2": tweener...}} whose tweeners play together.
public class UITweenSequence : MonoBehaviour
{
	List<JsonTree> m_tweeners = new List<JsonTree>();
	EventDelegate.Callback m_onFinished;
	int m_step = 0;
	int m_generation = 0;
	bool m_stepOver = false;

	public void AddTweener(JsonTree tweener)
	{
		m_tweeners.Add(tweener);
	}

	public void SetOnFinished(EventDelegate.Callback cb)
	{
		m_onFinished = cb;
	}

	// Drops the tweeners and the finished callback; a step still playing no longer advances.
	public void Clear()
	{
		m_tweeners.Clear();
		m_onFinished = null;
		m_step = 0;
		m_stepOver = false;
		++m_generation;
	}

	public void Begin()
	{
		++m_generation;
		m_step = 0;
		m_stepOver = false;
		__Next();
	}

	void Update()
	{
		if (m_stepOver)
		{
			m_stepOver = false;
			__Next();
		}
	}

	private void __Next()
	{
		int gen = m_generation;
		while (m_step < m_tweeners.Count)
		{
			JsonTree tweener = m_tweeners[m_step++];
			if (Play(gameObject, tweener, () => { if (gen == m_generation) m_stepOver = true; }))
			{
				return;
			}
		}
		EventDelegate.Callback cb = m_onFinished;
		if (cb != null)
		{
			cb();
		}
	}

	// Starts one tweener on go. Returns false when it is already over (a duration of 0 applies at
	// once); otherwise done is called once it has finished.
	public static bool Play(GameObject go, JsonTree tweener, EventDelegate.Callback done)
	{
		string type = tweener.GetString("type");
		if (type == "group")
		{
			int waiting = 0;
			JsonTree group = tweener.GetSubJsonTree("value");
			foreach (KeyValuePair<string, object> kv in group)
			{
				if (Play(go, kv.Value as JsonTree, () => { if (--waiting == 0) done(); }))
				{
					++waiting;
				}
			}
			return waiting > 0;
		}

		float duration = tweener.GetFloat("duration");
		UITweener tw = null;
		if (type == "scale")
		{
			tw = TweenScale.Begin(go, duration, (Vector3)tweener.GetObject("scale"));
		}
		else if (type == "position")
		{
			tw = TweenPosition.Begin(go, duration, (Vector3)tweener.GetObject("position"), tweener.GetBool("world_space"));
		}
		else if (type == "alpha")
		{
			tw = TweenAlpha.Begin(go, duration, tweener.GetFloat("alpha"));
		}
		else
		{
			Debug.LogError("unknown tweener type: " + type);
		}
		if (tw == null || duration <= 0f)
		{
			return false;
		}
		tw.SetOnFinished(done);
		return true;
	}
}
