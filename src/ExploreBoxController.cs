/*
 * Box that flies to the BoxSpawnPointEnd object and opens on click or, if Init asked for it, on
 * arrival. It opens once: the callback gets an exploreBox event carrying the box only when a
 * closed FCMain child was opened. The box is freed to the pool 3 seconds after opening either way.
 */
using UnityEngine;

public class ExploreBoxController : BoxController
{
	private enum STATE
	{
		IDLE,
		OPEN
	}

	private STATE m_state;

	private bool m_isAutoOpen;

	private CsCallbackFunc m_cb;

	public void Init(bool isAutoOpen, CsCallbackFunc cb)
	{
		m_isAutoOpen = isAutoOpen;
		m_cb = cb;
		m_state = STATE.IDLE;
		Vector3 position = base.gameObject.GetPosition();
		Vector3 position2 = GameObject.Find("BoxSpawnPointEnd").GetPosition();
		// A random z shift between -4 and 4 spreads the boxes along the end point.
		position2.z += GetEndPosZOffset();
		// iTween calls OnFlyFinish by name when the move completes.
		iTween.MoveTo(base.gameObject, iTween.Hash("position", position2, "speed", 20f, "oncomplete", "OnFlyFinish", "orienttopath", false, "easetype", iTween.EaseType.linear));
	}

	private void OnDestroyObject()
	{
		FCMain componentInChildren = GetComponentInChildren<FCMain>();
		if (componentInChildren != null)
		{
			componentInChildren.Close();
		}
	}

	private void OnFlyFinish()
	{
		if (m_isAutoOpen)
		{
			OpenBox();
		}
	}

	private void OnClick()
	{
		OpenBox();
	}

	public override void OpenBox()
	{
		if (m_state != STATE.OPEN)
		{
			m_state = STATE.OPEN;
			FCMain componentInChildren = GetComponentInChildren<FCMain>();
			if (componentInChildren != null)
			{
				if (componentInChildren.IsClosed())
				{
					componentInChildren.ToggleOpen();
					if (m_cb != null)
					{
						m_cb(XEvent.Create("exploreBox", "box", base.gameObject));
					}
				}
				else
				{
					Debug.Log("not close");
				}
			}
			ResourceObjectPool.instance.Free(base.gameObject, 3f);
		}
	}

	private void OnTriggerEnter(Collider col)
	{
	}

	private static float GetEndPosZOffset()
	{
		return GlobalManager.GetRandomRange(-4f, 4f);
	}
}
