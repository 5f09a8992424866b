/*
 * A modal screen that only sets its modal type when constructed.
 */
using UnityEngine;

public class UINetworkLoading : XUI
{
    UINetworkLoading()
    {
        modal = MODAL_TYPE.MODAL;
    }
}
