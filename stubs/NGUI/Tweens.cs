// Replacement for NGUI's TweenAlpha, TweenColor, TweenPosition, TweenRotation and TweenScale: UITweeners of a widget's alpha/colour or the transform.
using UnityEngine;

/// <summary>
/// Each Begin records the current value as from and the given value as to; OnUpdate(f) then writes
/// the blend back to the first UIRect's alpha, a UIWidget's colour, or the transform.
/// </summary>
public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    UIRect m_rect;

    UIRect rect { get { if (m_rect == null) m_rect = GetComponent<UIRect>() ?? GetComponentInChildren<UIRect>(); return m_rect; } }
    public float value { get { return rect != null ? rect.alpha : 1f; } set { if (rect != null) rect.alpha = value; } }

    protected override void OnUpdate(float f) { value = Mathf.Lerp(from, to, f); }

    public static TweenAlpha Begin(GameObject go, float duration, float alpha)
    {
        TweenAlpha comp = Begin<TweenAlpha>(go, duration);
        comp.from = comp.value;
        comp.to = alpha;
        comp.BeginDone();
        return comp;
    }
}

public class TweenColor : UITweener
{
    public Color from = Color.white;
    public Color to = Color.white;

    UIWidget m_widget;

    UIWidget widget { get { if (m_widget == null) m_widget = GetComponent<UIWidget>() ?? GetComponentInChildren<UIWidget>(); return m_widget; } }
    public Color value { get { return widget != null ? widget.color : Color.white; } set { if (widget != null) widget.color = value; } }

    protected override void OnUpdate(float f) { value = Color.Lerp(from, to, f); }

    public static TweenColor Begin(GameObject go, float duration, Color color)
    {
        TweenColor comp = Begin<TweenColor>(go, duration);
        comp.from = comp.value;
        comp.to = color;
        comp.BeginDone();
        return comp;
    }
}

public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;
    public bool worldSpace = false;

    public Vector3 value
    {
        get { return worldSpace ? transform.position : transform.localPosition; }
        set { if (worldSpace) transform.position = value; else transform.localPosition = value; }
    }

    protected override void OnUpdate(float f) { value = Vector3.LerpUnclamped(from, to, f); }

    public static TweenPosition Begin(GameObject go, float duration, Vector3 pos, bool worldSpace)
    {
        TweenPosition comp = Begin<TweenPosition>(go, duration);
        comp.worldSpace = worldSpace;
        comp.from = comp.value;
        comp.to = pos;
        comp.BeginDone();
        return comp;
    }
}

public class TweenRotation : UITweener
{
    // Euler angles.
    public Vector3 from;
    public Vector3 to;

    /// <summary>
    /// Always a slerp, so the tween takes the shorter way and never turns a full circle; NGUI's
    /// TweenRotation by default lerps each Euler angle instead.
    /// </summary>
    protected override void OnUpdate(float f) { transform.localRotation = Quaternion.Slerp(Quaternion.Euler(from), Quaternion.Euler(to), f); }

    public static TweenRotation Begin(GameObject go, float duration, Quaternion rot)
    {
        TweenRotation comp = Begin<TweenRotation>(go, duration);
        comp.from = go.transform.localRotation.eulerAngles;
        comp.to = rot.eulerAngles;
        comp.BeginDone();
        return comp;
    }
}

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    protected override void OnUpdate(float f) { transform.localScale = Vector3.LerpUnclamped(from, to, f); }

    public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
    {
        TweenScale comp = Begin<TweenScale>(go, duration);
        comp.from = go.transform.localScale;
        comp.to = scale;
        comp.BeginDone();
        return comp;
    }
}
