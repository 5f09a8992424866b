// Stand-in for UnityEngine.Input (Unity engine): plain input state that a test or host sets (touches, mouse, keys, axes).
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static Touch[] s_touches = new Touch[0];
        static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();
        // Per button/key: held flag and the frames it went down/up.
        static readonly Dictionary<string, (bool held, int down, int up)> s_buttons = new Dictionary<string, (bool, int, int)>();

        public static Touch[] touches { get { return (Touch[])s_touches.Clone(); } set { s_touches = value ?? new Touch[0]; } }
        public static int touchCount => s_touches.Length;
        public static Touch GetTouch(int index) => s_touches[index];
        public static Vector3 mousePosition { get; set; }

        // Test/host API: press or release a mouse button ("mouse0".."mouse2") or a key name.
        public static void SetButton(string name, bool held)
        {
            (bool held, int down, int up) s;
            s_buttons.TryGetValue(name, out s);
            if (held && !s.held) s.down = Time.frameCount;
            if (!held && s.held) s.up = Time.frameCount;
            s.held = held;
            s_buttons[name] = s;
        }

        static (bool held, int down, int up) State(string name) { (bool, int, int) s; s_buttons.TryGetValue(name, out s); return s; }
        static bool DownNow(string name) { var s = State(name); return s.held && s.down == Time.frameCount; }

        public static bool GetMouseButtonDown(int button) => DownNow("mouse" + button);
        public static float GetAxis(string axisName) { float v; return s_axes.TryGetValue(axisName, out v) ? v : 0f; }
    }
}
