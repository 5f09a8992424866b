// Replacement for NGUI's UIProgressBar and UISlider: a value from 0 to 1.
using UnityEngine;

public class UIProgressBar : UIWidgetContainer
{
    [SerializeField] float mValue = 1f;

    public float value { get { return mValue; } set { mValue = Mathf.Clamp01(value); } }
}

public class UISlider : UIProgressBar { }
