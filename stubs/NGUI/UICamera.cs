// Replacement for NGUI's UICamera: input events are messages sent by Notify ("OnPress"(bool), "OnClick"…), refused while every UICamera is disabled; raises onScreenResize.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
    public class MouseOrTouch
    {
        public Vector2 pos;
        public GameObject pressed;
    }

    public delegate void OnScreenResize();

    public static MouseOrTouch currentTouch = new MouseOrTouch();
    public static Vector3 lastWorldPosition = Vector3.zero;
    public static OnScreenResize onScreenResize;

    static readonly List<UICamera> s_enabled = new List<UICamera>();
    static int s_count = 0;

    public LayerMask eventReceiverMask = -1;
    public float rangeDistance = -1f;

    int m_width, m_height;

    void Awake()
    {
        ++s_count;
        m_width = Screen.width;
        m_height = Screen.height;
    }

    void OnDestroy() { --s_count; }
    void OnEnable() { s_enabled.Add(this); }
    void OnDisable() { s_enabled.Remove(this); }

    void Update()
    {
        if (m_width == Screen.width && m_height == Screen.height) return;
        m_width = Screen.width;
        m_height = Screen.height;
        if (onScreenResize != null) onScreenResize();
    }

    // Sends an input event to go. A press or click also records go as the pressed object and its position as the touch position.
    public static void Notify(GameObject go, string funcName, object obj)
    {
        if (go == null || !go.activeInHierarchy) return;
        if (s_count > 0 && s_enabled.Count == 0) return;
        if (funcName == "OnPress" || funcName == "OnClick")
        {
            currentTouch.pressed = go;
            lastWorldPosition = go.transform.position;
            Camera cam = s_enabled.Count > 0 ? s_enabled[0].GetComponent<Camera>() : null;
            if (cam != null) currentTouch.pos = cam.WorldToScreenPoint(lastWorldPosition);
        }
        go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
    }
}
