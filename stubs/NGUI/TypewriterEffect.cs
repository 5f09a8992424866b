// Replacement for NGUI's TypewriterEffect: reveals the UILabel's text charsPerSecond characters at a time, then runs onFinished.
using System.Collections.Generic;
using UnityEngine;

public class TypewriterEffect : MonoBehaviour
{
    public int charsPerSecond = 20;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    UILabel m_label;
    string m_fullText;
    float m_shown;
    bool m_started, m_done;

    // Takes the label's current text and starts revealing it from the first character.
    public void ResetToBeginning()
    {
        m_label = GetComponent<UILabel>();
        m_fullText = m_label != null ? m_label.text : "";
        m_shown = 0f;
        m_done = false;
        m_started = true;
        if (m_label != null) m_label.text = "";
    }

    void Update()
    {
        if (!m_started) ResetToBeginning();
        if (m_done || m_label == null) return;
        m_shown += Mathf.Max(1, charsPerSecond) * RealTime.deltaTime;
        int n = Mathf.Min((int)m_shown, m_fullText.Length);
        m_label.text = m_fullText.Substring(0, n);
        if (n < m_fullText.Length) return;
        m_done = true;
        EventDelegate.Execute(onFinished);
    }
}
