/*
 * A dark modal that slides a box in and plays its opening sprite animation, reporting through a
 * callback. ShowBoxUI passes the auto-open flag and the callback. OnShow resets the box to the
 * begin marker, attaches the callback to the animation and tweens the box to the end marker over
 * 0.2 s. When the tween ends the box pulses in scale. With autoOpenBox the animation starts 0.5 s
 * later; otherwise a screen tap starts it.
 */
using UnityEngine;

public class UIOpenBox : XUI
{
    /// <summary>
    /// Static so that animationFrameCount and the delayed action can reach it; each OnShow
    /// overwrites it, and it is only set once OnShow has run.
    /// </summary>
    private static UISpriteAnimationEx s_boxAnimation;
    private UISpriteAnimationEx.OnAnimationCallBack m_cb;
    private bool m_autoOpenBox;


	private	UIOpenBox()
	{
		modal = MODAL_TYPE.MODAL_WITH_DARK;
		m_clickThrough = true;
	}

    protected override void OnStart()
    {
        base.OnStart();
    }

    protected override void OnShow(XEvent e)
    {
        base.OnShow(e);
        m_cb = e.ps.GetObject("cb") as UISpriteAnimationEx.OnAnimationCallBack;
        m_autoOpenBox = e.ps.GetBool("autoOpenBox");

        try
        {
            GameObject begin = gameObject.FindSubObjectRecursive("begin");
            GameObject end = gameObject.FindSubObjectRecursive("end");
            GameObject box = gameObject.FindSubObjectRecursive("boxSprite");
            // Resetting position and scale on each show undoes the last move and pulse, so
            // repeated opens start from the same pose.
            box.transform.localPosition = begin.transform.localPosition;
            box.transform.localScale = Vector3.one;
            s_boxAnimation = box.GetComponentInChildren<UISpriteAnimationEx>();
            s_boxAnimation.ResetSprite();
            s_boxAnimation.SetListener(null, m_cb);

            var tween = box.CheckAddComponent<UITweenSequence>();
            tween.Clear();
            tween.AddTweener(JsonTree.Create(
                "type", "position",
                "duration", 0.2f,
                "position", end.transform.localPosition
            ));
            tween.SetOnFinished(delegate()
            {
                // Scales from the current size 1 toward 1.1 over 0.5 s; PingPong keeps it going
                // back and forth.
                TweenScale scale = TweenScale.Begin(box, 0.5f, Vector3.one*1.1f);
                scale.style = UITweener.Style.PingPong;
                if (m_autoOpenBox)
                {
                    var seq = gameObject.CheckAddComponent<TimeSequence>();
                    seq.AddDelayedAction(0.5f, null, delegate(object userdata, int instanceNo)
                    {
                        s_boxAnimation.Play();
                    });
                }
            });
            tween.Begin();
            
        }
        catch (System.Exception ex)
        {
            GlobalManager.LogException(ex);
        }
    }

    protected override void OnClickScreen()
    {
        base.OnClickScreen();
        // In auto mode a tap does not start the animation, which the delayed action already plays.
        if(!m_autoOpenBox)
        {
            s_boxAnimation.Play();
        }
    }

    public static void ShowBoxUI(bool autoOpenBox, UISpriteAnimationEx.OnAnimationCallBack cb)
    {
        UIMgr.instance.ShowUI("OpenBoxUI", JsonTree.Create("autoOpenBox", autoOpenBox, "cb", cb));
    }

    public static int animationFrameCount
    {
        get
        {
            return s_boxAnimation.frames;
        }
    }

    public static void CloseBox()
    {
        UIMgr.instance.CloseUI("OpenBoxUI");
    }


}
