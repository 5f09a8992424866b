using UnityEngine;

// State owned by a behaviour, which runs the state's coroutines (m_owner.StartCoroutine).
public class IStateWithCoroutine : IState
{
	protected XSmartBehaviour m_owner;

	public IStateWithCoroutine(XSmartBehaviour owner)
	{
		m_owner = owner;
	}

	public bool IsPause()
	{
		return state == STATE.PAUSE;
	}
}
