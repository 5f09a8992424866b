// Replacement for NGUI's UIForwardEvents: passes the input messages this object receives on to target.
using UnityEngine;

/// <summary>
/// Forwards each message whose flag is set; with the flag unset or no target, the message goes
/// nowhere.
/// </summary>
public class UIForwardEvents : MonoBehaviour
{
    public GameObject target;
    public bool onHover = false;
    public bool onPress = false;
    public bool onClick = false;
    public bool onSelect = false;
    public bool onDrag = false;

    void OnHover(bool isOver) { if (onHover && target != null) target.SendMessage("OnHover", isOver, SendMessageOptions.DontRequireReceiver); }
    void OnPress(bool pressed) { if (onPress && target != null) target.SendMessage("OnPress", pressed, SendMessageOptions.DontRequireReceiver); }
    void OnClick() { if (onClick && target != null) target.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver); }
    void OnSelect(bool selected) { if (onSelect && target != null) target.SendMessage("OnSelect", selected, SendMessageOptions.DontRequireReceiver); }
    void OnDrag(Vector2 delta) { if (onDrag && target != null) target.SendMessage("OnDrag", delta, SendMessageOptions.DontRequireReceiver); }
}
