/*
 * Toggles a popup: a click alternates between showing and hiding it, and losing selection hides it
 * after 0.2 seconds. Show brings each target to the front and plays its TweenScale forward. Hide
 * plays the tween in reverse and sends the target back when the tween finishes.
 */
using UnityEngine;
using System.Collections.Generic;

public class XUIPopupController : XUIBehaviour
{
    public bool isRotateBaseBtn;
    private bool m_popup;
    public List<XUIBehaviour> tweenTargets = new List<XUIBehaviour>();

    public void OnSelect(bool selected)
    {
        if (selected == false)
        {
            DelayCall(0.2f, (e) => {
                Hide(); 
            });
        }
    }

    public void OnClick()
    {
        if (m_popup)
        {
            Hide();
        }
        else
        {
            Show();
        }
    }

    void Hide()
    {
        if (isRotateBaseBtn)
        {
            var t = gameObject.GetComponentInChildren<TweenRotation>();
            t.PlayReverse();
        }

        m_popup = false;
        foreach (var tweenTarget in tweenTargets)
        {
            var tw = tweenTarget.GetComponent<TweenScale>();
            tw.SetOnFinished(() =>
            {
                // Clearing inside the handler makes BringBack run once per hide, not again on
                // later tween finishes.
                tw.onFinished.Clear();
                UIMgr.instance.BringBack(tweenTarget);
            });
            tw.PlayReverse();
        }
    }

    void Show()
    {
        m_popup = true;
        if (isRotateBaseBtn)
        {
            var t = gameObject.GetComponentInChildren<TweenRotation>();
            t.PlayForward();
        }

        foreach (var tweenTarget in tweenTargets)
        {
            var tw = tweenTarget.GetComponent<TweenScale>();
            // Drops a BringBack still pending from an interrupted Hide, so a reopened target is
            // not sent back when its forward tween ends.
            tw.onFinished.Clear();
            UIMgr.instance.BringFront(tweenTarget);
            tw.PlayForward();
        }
    }
}
