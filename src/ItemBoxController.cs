/*
 * Box that opens itself m_keepTime (1.5 seconds) after Init, or earlier on click; the state guard
 * turns a second call into a no-op. The callback runs only if an FCMain on this object was closed
 * and gets opened, and the box is freed to the pool 3 seconds later either way.
 */
using UnityEngine;

public class ItemBoxController : BoxController
{
	private enum STATE
	{
		IDLE,
		OPEN
	}

	private STATE m_state;

	private JsonTree m_item;

	private EventDelegate.Callback m_cb;

	public void Init(JsonTree item, EventDelegate.Callback cb)
	{
		m_item = item;
		m_cb = cb;
		m_state = STATE.IDLE;
		Invoke("OpenBox", m_keepTime);
	}

	private void OnDestroyObject()
	{
		FCMain component = GetComponent<FCMain>();
		if (component != null)
		{
			component.Close();
		}
	}

	public void SetOpenBoxCB(EventDelegate.Callback cb)
	{
		m_cb = cb;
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
			FCMain component = GetComponent<FCMain>();
			if (component != null && component.IsClosed())
			{
				component.ToggleOpen();
				if (m_cb != null)
				{
					m_cb();
				}
			}
			ResourceObjectPool.instance.Free(base.gameObject, 3f);
		}
	}

	private void OnTriggerEnter(Collider col)
	{
	}
}
