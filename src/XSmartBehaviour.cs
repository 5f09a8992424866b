using UnityEngine;
using System.Collections;

// Base of the game's behaviours. Start runs TimeInit then OnStart; OnFrameUpdate runs every frame,
// SmartUpdate every m_waitInterval seconds once StartSmartUpdate was called, and not while paused.
// GetTime is this behaviour's own clock: seconds since TimeInit, without the time spent paused.
public class XSmartBehaviour : MonoBehaviour
{
	// Seconds between two SmartUpdate calls; by default about a frame. UIAutoHiddenMessage and
	// UIBossAppearPrompt count their time down by it, so it is never 0.
	protected float m_waitInterval = 0.03f;

	private bool m_isStarted = false;
	private bool m_smartUpdate = false;
	private bool m_resumeSmartUpdate = false;
	private float m_nextSmartTime = 0f;

	private bool m_paused = false;
	private bool m_scaledTime = true;
	private float m_startTime = 0f;
	private float m_pauseTime = 0f;
	private float m_pausedTotal = 0f;

	public bool isStarted
	{
		get { return m_isStarted; }
	}

	protected void Start()
	{
		TimeInit();
		OnStart();
		m_isStarted = true;
	}

	protected virtual void OnStart()
	{
	}

	protected void Update()
	{
		if (m_smartUpdate && !m_paused && Time.time >= m_nextSmartTime)
		{
			m_nextSmartTime = Time.time + m_waitInterval;
			SmartUpdate();
		}
		OnFrameUpdate();
	}

	// Subclasses may hide Start or Update; LateUpdate always comes after Start, so it marks the start.
	void LateUpdate()
	{
		m_isStarted = true;
	}

	protected virtual void SmartUpdate()
	{
	}

	protected virtual void OnFrameUpdate()
	{
	}

	public void StartSmartUpdate()
	{
		m_smartUpdate = true;
		m_nextSmartTime = 0f;
	}

	public void StopSmartUpdate()
	{
		m_smartUpdate = false;
		m_resumeSmartUpdate = false;
	}

	// A disabled behaviour stops its smart update; enabling it again picks it up where it was.
	protected void OnEnable()
	{
		if (m_resumeSmartUpdate)
		{
			m_resumeSmartUpdate = false;
			m_smartUpdate = true;
		}
	}

	protected void OnDisable()
	{
		if (m_smartUpdate)
		{
			m_smartUpdate = false;
			m_resumeSmartUpdate = true;
		}
	}

	#region time
	public virtual void TimeInit()
	{
		TimeInit(true);
	}

	// Restarts the clock at 0. scaledTime follows Time.timeScale (combat speed-up); otherwise the
	// clock runs on real time.
	public void TimeInit(bool scaledTime)
	{
		m_scaledTime = scaledTime;
		m_startTime = __Now();
		m_pausedTotal = 0f;
		m_pauseTime = m_startTime;
	}

	public float GetTime()
	{
		float now = m_paused ? m_pauseTime : __Now();
		return now - m_startTime - m_pausedTotal;
	}

	public virtual void Pause()
	{
		if (m_paused)
		{
			return;
		}
		m_paused = true;
		m_pauseTime = __Now();
	}

	public virtual void Resume()
	{
		if (!m_paused)
		{
			return;
		}
		m_paused = false;
		m_pausedTotal += __Now() - m_pauseTime;
	}

	public bool IsPaused()
	{
		return m_paused;
	}

	private float __Now()
	{
		return m_scaledTime ? Time.time : Time.realtimeSinceStartup;
	}
	#endregion

	#region calls
	public void DelayCall(float t, CsCallbackFunc cb)
	{
		StartCoroutine(__DelayCall(t, cb));
	}

	public void NextFrame(CsCallbackFunc cb)
	{
		StartCoroutine(__DelayCall(-1f, cb));
	}

	private IEnumerator __DelayCall(float t, CsCallbackFunc cb)
	{
		if (t < 0f)
		{
			yield return null;
		}
		else
		{
			yield return new WaitForSeconds(t);
		}
		cb(XEvent.Empty);
	}

	// Runs a coroutine whose result is its first yielded value of type T (see Coroutine<T>).
	public Coroutine<T> StartCoroutine<T>(IEnumerator coroutine) where T : class
	{
		return MonoBehaviorExt.StartCoroutine<T>(this, coroutine);
	}
	#endregion

	// Hides this behaviour's object.
	public void HideEx()
	{
		gameObject.SetActive(false);
	}

	public virtual IEnumerator Test()
	{
		yield break;
	}

	public static void Assert(bool cond)
	{
		if (!cond)
		{
			Debug.LogError("assert failed");
		}
	}
}
