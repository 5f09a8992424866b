/*
 * Number picker with Add, Reduce and optional Max buttons. SetSelectNumWidget stores the range,
 * starting value, step and callback, then renders. Start wires the buttons, and each one moves the
 * value, clamps it to the range and renders again. Every render writes "value/max" with max in
 * yellow and passes {"num": value} to the callback.
 */
using System.Collections.Generic;
using UnityEngine;
using JsonDict = System.Collections.Generic.SortedDictionary<string, object>;

public class XSelectNumWidget : XUIBehaviour
{
	public void Start()
	{
		GameObject max = gameObject.FindSubObject("MaxBtn");

		// The Max button is wired only if it is active when Start runs; activating it later leaves
		// it without a listener.
		if (max.activeSelf)
		{
			NGUIEx.SetListener (max.GetComponent<UIButton>(), delegate(){
				                                                                                      m_num = m_maxNum;
				                                                                                      UpdateUI();
			                                                                                      });
		}

		NGUIEx.SetListener (xButton("ReduceBtn"), delegate(){
															// A step past a bound snaps to that bound: with min
															// 1, value 3 and step 5, the result is -2, which
															// becomes 1.
															m_num -= m_interval;

															if (m_num < m_minNum)
															{
																m_num = m_minNum;
															}

															UpdateUI();
		                                                   });

		NGUIEx.SetListener (xButton("AddBtn"), delegate(){
															m_num += m_interval;

															if (m_num > m_maxNum)
															{
																m_num = m_maxNum;
															}
															UpdateUI();
		                                                  });
	}

	private void UpdateUI()
	{
		xWidget<UILabel>("Label").text = m_num.ToString() + "/[ffff00]" + m_maxNum.ToString();

		if (m_cb != null)
		{
			m_cb(JsonTree.Create("num", m_num));
		}
	}

	public void SetSelectNumWidget(int min, int max, UIEventCallback cb)
	{
		// The short form starts at min with a step of 1.
		SetSelectNumWidget(min, max, min, 1, cb);
	}

	public void SetSelectNumWidget(int min, int max, int defaultNum, int interval, UIEventCallback cb)
	{
		m_minNum = min;
		m_maxNum = max;
		// The starting value is stored as given and is not clamped to min..max.
		m_num = defaultNum;
		m_interval = interval;
		m_cb = cb;
		UpdateUI();
	}

	public int GetNum()
	{
		return m_num;
	}

	private ItemController	m_itemCtrl;
	private int				m_minNum;
	private int 			m_maxNum;
	private int				m_num;
	private int				m_interval = 1;
	private UIEventCallback m_cb;
}
