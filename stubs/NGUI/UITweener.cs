// Replacement for NGUI's UITweener: base of the Tween* components; while enabled it moves 0..1 over duration (after delay, unscaled time), and a finished Once tween disables itself and runs onFinished.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    public enum Method { Linear, EaseIn, EaseOut, EaseInOut }
    public enum Style { Once, Loop, PingPong }

    public Method method = Method.Linear;
    public Style style = Style.Once;
    public float delay = 0f;
    public float duration = 1f;
    public bool ignoreTimeScale = true;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    float m_factor = 0f;
    float m_direction = 1f;
    float m_delayLeft = 0f;
    bool m_started = false;

    // Sets the tweened value for factor f (0 = from, 1 = to).
    protected abstract void OnUpdate(float f);

    public void SetOnFinished(EventDelegate.Callback del) { EventDelegate.Set(onFinished, del); }

    // Plays from the current point towards "to".
    public void PlayForward() { Play(true); }
    // Plays from the current point back towards "from".
    public void PlayReverse() { Play(false); }

    void Play(bool forward)
    {
        m_direction = forward ? 1f : -1f;
        enabled = true;
    }

    protected void Update()
    {
        float dt = ignoreTimeScale ? RealTime.deltaTime : Time.deltaTime;
        if (!m_started)
        {
            m_started = true;
            m_delayLeft = delay;
        }
        if (m_delayLeft > 0f)
        {
            m_delayLeft -= dt;
            if (m_delayLeft > 0f) return;
            dt = -m_delayLeft;
            m_delayLeft = 0f;
        }
        float step = duration > 0f ? dt / duration : 1f;
        m_factor += step * m_direction;
        bool finished = false;
        if (style == Style.Loop)
        {
            if (m_factor > 1f) m_factor -= Mathf.Floor(m_factor);
            else if (m_factor < 0f) m_factor += Mathf.Ceil(-m_factor);
        }
        else if (style == Style.PingPong)
        {
            if (m_factor > 1f) { m_factor = 2f - m_factor; m_direction = -1f; }
            else if (m_factor < 0f) { m_factor = -m_factor; m_direction = 1f; }
        }
        else if (m_factor >= 1f || m_factor <= 0f)
        {
            m_factor = Mathf.Clamp01(m_factor);
            finished = true;
        }
        Sample(m_factor);
        if (!finished) return;
        enabled = false;
        EventDelegate.Execute(onFinished);
    }

    void Sample(float f)
    {
        if (method == Method.EaseIn) f = 1f - Mathf.Sin(0.5f * Mathf.PI * (1f - f));
        else if (method == Method.EaseOut) f = Mathf.Sin(0.5f * Mathf.PI * f);
        else if (method == Method.EaseInOut) f = 0.5f - 0.5f * Mathf.Cos(Mathf.PI * f);
        OnUpdate(f);
    }

    // Gets or adds T on go and restarts it forward over duration (a duration of 0 jumps to the end; the caller then sets from/to).
    protected static T Begin<T>(GameObject go, float duration) where T : UITweener
    {
        T comp = go.GetComponent<T>();
        if (comp == null) comp = go.AddComponent<T>();
        comp.duration = duration;
        comp.m_started = false;
        comp.m_factor = 0f;
        comp.m_direction = 1f;
        comp.enabled = true;
        return comp;
    }

    // Called by the Tween* Begin methods after from/to are set.
    protected void BeginDone()
    {
        if (duration > 0f) return;
        Sample(1f);
        enabled = false;
    }
}
