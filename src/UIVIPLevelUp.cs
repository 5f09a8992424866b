/*
 * Popup announcing a VIP level change. It shows the previous and new levels from the event data,
 * and a click on the screen closes it.
 */
using UnityEngine;
using System;

public class UIVIPLevelUp : XUI
{
	private UIVIPLevelUp()
	{
		modal = MODAL_TYPE.MODAL_WITH_DARK;
        // Set together with OnClickScreen below, which closes the popup on a screen click.
        m_clickThrough = true;
	}
	
	protected override void OnStart()
	{
		base.OnStart();
	}

	protected override void OnShow(XEvent e)
	{
		base.OnShow(e);

		PropController ps = GlobalManager.main_actor.GetPropController();

		try
		{
			int lastLevel = e.ps.GetInt("lastLevel");
			int curLevel = e.ps.GetInt("curLevel");

            UILabel last = gameObject.GetWidget<UILabel>("lastVip");
            last.text = lastLevel.ToString();
            UILabel cur = gameObject.GetWidget<UILabel>("curVip");
            cur.text = curLevel.ToString();
		}
		catch (System.Exception exp )
		{
			GlobalManager.LogException(exp);
		}		
	}

    protected override void OnClickScreen()
    {
        CloseUI();
    }
}
