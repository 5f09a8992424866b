// Stand-in for UnityEngine.TouchScreenKeyboard (Unity engine): on-screen keyboard state; the text is whatever code or a test sets.
namespace UnityEngine
{
    /// <summary>
    /// Always supported, unlike Unity on desktop; Open deactivates the prior keyboard, keeping only
    /// text and type.
    /// </summary>
    public class TouchScreenKeyboard
    {
        static TouchScreenKeyboard s_current;

        public static bool hideInput { get; set; }
        public static bool isSupported => true;
        public static bool visible => s_current != null && s_current.active;

        public string text { get; set; }
        public bool active { get; set; }
        public bool done { get; set; }
        public TouchScreenKeyboardType type { get; private set; }

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default, bool autocorrection = true,
            bool multiline = false, bool secure = false, bool alert = false, string textPlaceholder = "")
        {
            if (s_current != null) s_current.active = false;
            s_current = new TouchScreenKeyboard { text = text ?? "", active = true, type = keyboardType };
            return s_current;
        }
    }
}
