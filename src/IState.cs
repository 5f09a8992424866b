using UnityEngine;

// State of an FSM (a class despite the name). Start/End switch it between RUN and STOP, Pause and
// Resume between RUN and PAUSE. GetTime is the state's own clock: seconds since Start, stopped
// while paused, moved forward by AddSeconds.
public class IState
{
	public enum STATE
	{
		STOP,
		RUN,
		PAUSE,
	}

	private STATE m_state = STATE.STOP;
	private JsonTree m_statePs;
	private float m_startTime = 0f;
	private float m_pauseTime = 0f;
	private float m_offset = 0f;

	public string name
	{
		get;
		set;
	}

	public STATE state
	{
		get { return m_state; }
	}

	// The cfg the state was started with.
	public JsonTree state_ps
	{
		get { return m_statePs; }
	}

	public virtual string desc
	{
		get { return name; }
	}

	public virtual void Start(JsonTree cfg)
	{
		m_statePs = cfg;
		m_state = STATE.RUN;
		m_startTime = Time.time;
		m_offset = 0f;
	}

	public virtual void End()
	{
		m_state = STATE.STOP;
	}

	public virtual void Restart(JsonTree cfg)
	{
		End();
		Start(cfg);
	}

	public virtual void Update()
	{
	}

	public virtual void OnFrameUpdate()
	{
	}

	public virtual void OnEvent(JsonTree e)
	{
	}

	public virtual void OnDrawGizmos()
	{
	}

	public virtual bool CanTransferTo(string next_state, JsonTree ps)
	{
		return true;
	}

	// Only composite states merge a new state into themselves instead of being left.
	public virtual bool CanComposite(string new_state, JsonTree ps)
	{
		return false;
	}

	public virtual void AddCompatibleState(JsonTree cfg)
	{
	}

	public virtual void RemoveCompatibleState(string name)
	{
	}

	public virtual void Pause()
	{
		if (m_state == STATE.PAUSE)
		{
			return;
		}
		m_state = STATE.PAUSE;
		m_pauseTime = Time.time;
	}

	public virtual void Resume()
	{
		if (m_state != STATE.PAUSE)
		{
			return;
		}
		m_state = STATE.RUN;
		m_offset -= Time.time - m_pauseTime;
	}

	public float GetTime()
	{
		return (m_state == STATE.PAUSE ? m_pauseTime : Time.time) - m_startTime + m_offset;
	}

	public virtual void AddSeconds(float t)
	{
		m_offset += t;
	}
}
