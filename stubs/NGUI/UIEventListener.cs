// Replacement for NGUI's UIEventListener: delegates run when the object receives the OnClick/OnPress/OnHover messages.
using UnityEngine;

public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);
    public delegate void BoolDelegate(GameObject go, bool state);

    public VoidDelegate onClick;
    public BoolDelegate onPress;
    public BoolDelegate onHover;

    public static UIEventListener Get(GameObject go)
    {
        UIEventListener listener = go.GetComponent<UIEventListener>();
        if (listener == null) listener = go.AddComponent<UIEventListener>();
        return listener;
    }

    // A button switched off with isEnabled = false takes no input, as its collider would be off.
    bool Accepts()
    {
        UIButton button = GetComponent<UIButton>();
        return button == null || button.isEnabled;
    }

    void OnClick() { if (onClick != null && Accepts()) onClick(gameObject); }
    void OnPress(bool isPressed) { if (onPress != null && Accepts()) onPress(gameObject, isPressed); }
    void OnHover(bool isOver) { if (onHover != null && Accepts()) onHover(gameObject, isOver); }
}
