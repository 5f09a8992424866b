/*
 * Top bar whose back button closes the bar and returns to the current game state's previous UI.
 * Each show refreshes the embedded resource bar.
 */
using System;

using UnityEngine;

public class UISystemBar : XUI
{
	UISystemBar()
	{
	}

    protected override void OnStart()
	{
		base.OnStart();

		try
		{
			NGUIEx.SetListener(xButton("back"), delegate()
			{
				CloseUI();
				// Runs after CloseUI, so the bar is closed before the previous UI is restored.
				GlobalManager.instance.currentState.ReturnToLastUI();
			});
		}
		catch (Exception ex)
		{
			GlobalManager.LogException(ex);
		}
	}

	protected override void OnShow(XEvent e)
	{
		try
		{
			UpdateUI();
			base.OnShow(e);

			xWidget<XResourceBar>("ResourceBar").UpdateUI();
		}
		catch (Exception ex)
		{
			GlobalManager.LogException(ex);
		}
	}

	void UpdateUI()
	{
		try
		{
		}
		catch (System.Exception e)
		{
			GlobalManager.LogException(e);
		}
	}

	void SetName(string name)
	{
		xLabel("name").text = name;
	}

	public static void ShowSystemBar()
	{
		UIMgr.instance.ShowUI("SystemBar");
	}
}
