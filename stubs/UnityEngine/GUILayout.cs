// Stand-in for UnityEngine.GUILayout (Unity engine): immediate-mode GUI; shows nothing, buttons are never pressed.
namespace UnityEngine
{
    public static class GUILayout
    {
        public static void Label(string text) { }
        public static bool Button(string text) => false;
    }
}
