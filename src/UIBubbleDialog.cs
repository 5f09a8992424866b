/*
 * Full-screen modal bubble that shows the text key passed as "words" and closes on any screen
 * click.
 */
using UnityEngine;

public class UIBubbleDialog : XUI
{
	UIBubbleDialog()
	{
		uiType = UI_TYPE.FULL_SCREEN;
		m_clickThrough = true;
        modal = MODAL_TYPE.MODAL;
	}

	protected override void OnStart()
	{
		base.OnStart();
	}

	protected override void OnShow(XEvent e)
	{
		base.OnShow (e);
		xLabel ("words").SetTextKey(e.ps.GetString("words"));
	}

	protected override void OnClickScreen()
	{
		base.OnClickScreen ();
		CloseUI ();
	}
}
