/*
 * Hides a logo effect object when this component is disabled, and destroys it when the component
 * is destroyed, except while the game is quitting.
 */
using System;
using UnityEngine;

public class XLogo : XUIBehaviour
{
	public void OnStart()
	{
	}

	public void ShowFx()
	{
	}

	protected void OnDisable()
	{
		// Runs the base class's disable handling before hiding the effect.
		base.OnDisable();
		if (this.m_logoFx != null)
		{
			this.m_logoFx.SetActive(false);
		}
	}

	private void OnDestroy()
	{
		if (GlobalManager.isQuitting)
		{
			return;
		}
		if (this.m_logoFx != null)
		{
			UnityEngine.Object.Destroy(this.m_logoFx);
		}
	}

	private GameObject m_logoFx;

	private UIWidget m_uiwidget;
}
