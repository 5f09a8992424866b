/*
 * Pooled timed callback: Init stores an absolute fire time and handler, IsInRange reports once
 * that time is reached, and Reset clears it for reuse.
 */
using UnityEngine;

public class AttackEvent : IResetable 
{
	float ntime;
	public CsCallbackFunc handler;
	public bool triggered {get;set;}

	public AttackEvent Init(float ntime , CsCallbackFunc handler)
	{
		this.ntime = ntime;
		this.handler = handler;
		this.triggered = false;
		return this;
	}

	public bool IsInRange(float now)
	{
		return now >= ntime;
	}

	public void Reset()
	{
		ntime = 0;
		handler = null;
		triggered = false;
	}

	public void OnCall(XEvent e)
	{
		if( handler != null)
		{
			handler.Invoke(e);
		}
	}

}
