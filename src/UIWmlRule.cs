/*
 * A dark-modal rules screen whose start and show steps only run the base XUI behavior.
 */
using UnityEngine;

public class UIWmlRule : XUI
{
    WmlController m_wmlCtrl;
    PropController m_propCtrl;
    
    UIWmlRule()
    {
        this.modal = MODAL_TYPE.MODAL_WITH_DARK;
    }
    
    protected override void OnStart()
    {
        base.OnStart();
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);
    }
}
