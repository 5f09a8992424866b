/*
 * Keeps a table of named states, one current state, an optional default and a stack of paused
 * states. GotoState is the main entry point. It may restart or refuse a same-named current state,
 * and it asks the current state whether to allow or merge the change. It then ends or
 * pauses-and-pushes the current state and starts the target with a cfg carrying its name.
 * ResumeLastState pops back to a paused state or falls back to the default. Update, OnFrameUpdate
 * and OnEvent go to the current state only; the first two are skipped while it is paused.
 */
using System.Linq;

public class FSM<T> : System.Collections.IEnumerable, System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, T>> where T : IState {
	private T m_curState;

	private T m_defState;

	private T m_nextState;

	private System.Collections.Generic.Dictionary<string, T> m_stateTable = new System.Collections.Generic.Dictionary<string, T>();

	private System.Collections.Generic.Stack<T> m_stateStack = new System.Collections.Generic.Stack<T>();

	public static readonly JsonTree NULL_CFG = new JsonTree();

	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}

	public void AddState(T state)
	{
		// Dictionary.Add throws if two states share a name.
		m_stateTable.Add(state.name, state);
	}

	public void SetDefaultState(string name)
	{
		// An unknown name is ignored, and any earlier default stays in place.
		if (m_stateTable.ContainsKey(name))
		{
			m_defState = m_stateTable[name];
		}
	}

	public bool GotoState(string name)
	{
		return GotoState(name, false, false, null);
	}

	public bool GotoState(string name, bool restartSame, bool pauseCurrent)
	{
		return GotoState(name, restartSame, pauseCurrent, null);
	}

	public bool GotoState(string name, bool restartSame, bool pauseCurrent, JsonTree cfg)
	{
		if (cfg == null)
		{
			// With no cfg, a fresh tree marked auto_free is made. A cfg that is passed in is
			// changed in place by the name write below.
			cfg = JsonTree.Create("auto_free", true);
		}
		cfg.SetString("name", name);
		if (m_curState != null && m_curState.name == name)
		{
			if (restartSame)
			{
				m_curState.Restart(cfg);
				return true;
			}
			return false;
		}
		T value = null;
		if (m_stateTable.TryGetValue(name, out value))
		{
			// nextState is set before any refusal, so it can name a state that never becomes
			// current.
			m_nextState = value;
			if (m_curState != null)
			{
				if (pauseCurrent)
				{
					PushCurrentState();
				}
				else
				{
					// A current state that refuses the change still gives way when cfg has force
					// set to true.
					if (!m_curState.CanTransferTo(name, cfg) && !cfg.GetBool("force"))
					{
						return false;
					}
					// A compatible state is merged into the current one instead of replacing it,
					// and the call still returns true.
					if (m_curState.CanComposite(name, cfg))
					{
						m_curState.AddCompatibleState(cfg);
						return true;
					}
					m_curState.End();
				}
			}
			__State_Transition(value);
			m_curState.Start(cfg);
			return true;
		}
		if (m_defState != null)
		{
			// An unknown name falls back to the default state, using default flags and a new cfg.
			// The failure is logged only when there is no default.
			return GotoState(m_defState.name);
		}
		GlobalManager.LogException(new System.Exception("fail to find state " + name));
		return false;
	}

	public void ResumeLastState()
	{
		if (m_stateStack.Any())
		{
			T state = m_stateStack.Pop();
			if (m_curState != null)
			{
				// The current state is ended, and the popped state is resumed rather than
				// restarted, since it was paused when pushed.
				m_curState.End();
			}
			__State_Transition(state);
			m_curState.Resume();
		}
		else if (m_defState != null)
		{
			if (m_curState != null)
			{
				m_curState.End();
			}
			__State_Transition(m_defState);
			// The default state is started with the shared static NULL_CFG, not with a tree made
			// per call.
			m_defState.Start(NULL_CFG);
		}
	}

	public void PauseCurrentState()
	{
		if ((object)m_curState == null)
		{
			return;
		}
		if (m_curState.state == IState.STATE.PAUSE)
		{
			return;
		}
		((IState)(object)m_curState).Pause();
	}

	public void ResumeCurrentState()
	{
		if ((object)m_curState == null)
		{
			return;
		}
		if (m_curState.state != IState.STATE.PAUSE)
		{
			return;
		}
		((IState)(object)m_curState).Resume();
	}

	public void PushCurrentState()
	{
		if (m_curState != null)
		{
			((IState)(object)m_curState).Pause();
			m_stateStack.Push(m_curState);
		}
	}

	public string GetLastState()
	{
		if (m_stateStack.Any())
		{
			// A Stack enumerates from the top, so this is the most recently pushed state, read
			// without popping it.
			T elem = m_stateStack.First();
			return elem.name;
		}
		if (m_defState != null)
		{
			return m_defState.name;
		}
		return string.Empty;
	}

	private void __State_Transition(T _new)
	{
		m_curState = _new;
	}

	public void Update()
	{
		if (m_curState != null && m_curState.state != IState.STATE.PAUSE)
		{
			m_curState.Update();
		}
	}

	public void OnFrameUpdate()
	{
		if (m_curState != null && m_curState.state != IState.STATE.PAUSE)
		{
			m_curState.OnFrameUpdate();
		}
	}

	public bool IsCurrentState(string name)
	{
		return m_curState != null && m_curState.name == name;
	}

	public T current
	{
		get
		{
			return m_curState;
		}
	}

	public T nextState
	{
		get
		{
			return m_nextState;
		}
	}

	public void OnEvent(JsonTree e)
	{
		if (m_curState != null)
		{
			m_curState.OnEvent(e);
		}
	}

	public System.Collections.Generic.IEnumerator<System.Collections.Generic.KeyValuePair<string, T>> GetEnumerator()
	{
		return m_stateTable.GetEnumerator();
	}

	public bool HaveState(string name)
	{
		return m_stateTable.ContainsKey(name);
	}

	public T GetState(string name)
	{
		T value = null;
		if (m_stateTable.TryGetValue(name, out value))
		{
			return value;
		}
		return null;
	}
}
