// Replacement for NGUI's UIWidgetContainer: common base of interactive UI components (buttons, toggles, bars).
using UnityEngine;

public abstract class UIWidgetContainer : MonoBehaviour { }
