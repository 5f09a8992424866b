// Stand-in for UnityEngine.TextMesh (Unity engine): 3D text state (not drawn).
namespace UnityEngine
{
    public class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
        public int fontSize;
    }
}
