/*
 * A test panel that hooks its Left and Right buttons to move the centered item of a child
 * UICenterXListOnScrollView back or forward. Its Test button has an empty handler. UpdateUI runs
 * once on Start, and any exception thrown while binding the buttons is logged.
 */
using System;
using UnityEngine;

public class TestScrollView : XUI
{
	public float m_detla = 0f;
	public float x = 0f;
	public float y = 0f;
	public Vector3 m_relative = new Vector3(0f, 0f, 0f);
	public Vector3 m_absolute = new Vector3(0f, 0f, 0f);

	private TestScrollView()
	{
	}
	
	public void Start()
	{
		base.Start();
		this.UpdateUI();
	}

	protected override void OnShow(XEvent e)
    {
        base.OnShow(e);
    }

	private void UpdateUI()
	{
		try
		{
			// Looked up once, and the button handlers keep this reference.
			UICenterXListOnScrollView componentInChildren = base.gameObject.GetComponentInChildren<UICenterXListOnScrollView>();
			NGUIEx.SetListener(this.xWidget<UIButton>("Left"), delegate
			{
				componentInChildren.CenterPre();
				return;
			});
			NGUIEx.SetListener(this.xWidget<UIButton>("Right"), delegate
			{
					componentInChildren.CenterNext();
				return;
			});
			NGUIEx.SetListener(this.xWidget<UIButton>("Test"), delegate {
			});

		}
		catch (Exception ex)
		{Debug.LogError(ex);
		}
	}
}
