/*
 * Switches a box between its "normal" and "opened" child objects and turns a pulsing highlight on
 * or off. SetBoxOpen always clears the highlight first.
 */
using UnityEngine;

public class XBox : XUIBehaviour
{
    public void SetBoxOpen(bool isOpen)
    {
        SetHighlight(false);
        GameObjectEx.FindSubObject(gameObject, "normal").SetActive(!isOpen);
        GameObjectEx.FindSubObject(gameObject, "opened").SetActive(isOpen);
    }

    public void SetHighlight(bool highlight)
    {
        if (highlight)
        {
            // The scale is reset before the tween starts, so the pulse always runs from 1 to 1.1,
            // ping-ponging every 0.5 seconds.
            gameObject.transform.localScale = Vector3.one;
            TweenScale ts = TweenScale.Begin(gameObject, 0.5f, Vector3.one * 1.1f);
            ts.style = UITweener.Style.PingPong;
            GameObjectEx.FindSubObject(gameObject, "light").SetActive(true);
        }
        else
        {
            // Turning off the tween alone would leave the box mid-pulse, so the scale is also set
            // back to 1.
            TweenScale ts = gameObject.GetComponentInChildren<TweenScale>();
            if (ts != null)
            {
                ts.enabled = false;
            }
            gameObject.transform.localScale = Vector3.one;
            GameObjectEx.FindSubObject(gameObject, "light").SetActive(false);
        }
    }
}
