/*
 * Money box built from three child stages; OnStart shows the born and ground models and hides the
 * open one. OpenBox runs on click or 1.5 seconds after Init, and only once: it shows the open
 * model, hides the ground one, calls the callback and frees the box to the pool after 3 seconds.
 */
using UnityEngine;

public class MoneyBoxController : BoxController
{
	private enum STATE
	{
		IDLE,
		OPEN
	}

	private STATE m_state;

	private GameObject m_box_born;

	private GameObject m_box_ground;

	private GameObject m_box_open;

	private int m_count;

	private EventDelegate.Callback m_cb;

	public void Init(int count, EventDelegate.Callback cb)
	{
		m_count = count;
		m_cb = cb;
		Invoke("OpenBox", m_keepTime);
		m_state = STATE.IDLE;
	}

	protected override void OnStart()
	{
		OnCreateObject();
	}

	private void OnCreateObject()
	{
		m_box_born = base.gameObject.FindSubObject("money_box_1");
		m_box_ground = base.gameObject.FindSubObject("money_box_2");
		m_box_open = base.gameObject.FindSubObject("money_box_3");
		m_box_born.SetActive(true);
		m_box_ground.SetActive(true);
		m_box_open.SetActive(false);
		m_state = STATE.IDLE;
	}

	private void OnDestroyObject()
	{
		// Guarded on the born child, which is looked up only in OnStart.
		if ((bool)m_box_born)
		{
			m_box_born.SetActive(false);
			m_box_ground.SetActive(false);
			m_box_open.SetActive(false);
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
			m_box_open.SetActive(true);
			m_box_ground.SetActive(false);
			if (m_cb != null)
			{
				m_cb();
			}
			ResourceObjectPool.instance.Free(base.gameObject, 3f);
		}
	}

	private void OnTriggerEnter(Collider col)
	{
	}
}
