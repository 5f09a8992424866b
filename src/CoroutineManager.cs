/*
 * Runs IEnumerator coroutines by hand once per frame in LateUpdate, separate from Unity's own
 * scheduler. Each frame an enumerator added through StartCoroutine is advanced, unless its current
 * yielded value is a CoroutineYieldInstruction whose IsDone is false. Enumerators that finish are
 * collected and then removed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CoroutineManager : MonoBehaviour
{
	public static CoroutineManager instance { get; private set; }

	List<IEnumerator> m_enumerators = new List<IEnumerator>();
	List<IEnumerator> m_enumeratorsBuffer = new List<IEnumerator>();

	void Awake()
	{
		if (instance == null)
			instance = this;
	}

	void LateUpdate()
	{
		for (int i = 0; i < m_enumerators.Count; i++)
		{
			if (m_enumerators[i].Current is CoroutineYieldInstruction)
			{
				CoroutineYieldInstruction yInst = m_enumerators[i].Current as CoroutineYieldInstruction;
				if (!yInst.IsDone())
					continue;
			}
			if (!m_enumerators[i].MoveNext())
				m_enumeratorsBuffer.Add(m_enumerators[i]);
		}

		// Removal waits until after the stepping pass so the loop's indexes stay valid while it
		// iterates.
		for (int i = 0; i < m_enumeratorsBuffer.Count; i++)
			m_enumerators.Remove(m_enumeratorsBuffer[i]);
		if (m_enumeratorsBuffer.Count > 0)
			m_enumeratorsBuffer.Clear();
	}

	public void StartCoroutine(IEnumerator enumerator)
	{
		m_enumerators.Add(enumerator);
	}
}


public class CoroutineYieldInstruction
{
	public virtual bool IsDone()
	{
		return true;
	}
}
