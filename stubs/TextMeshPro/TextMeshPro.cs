// Replaces TextMeshPro (namespace TMPro) with what src sets: a TextMeshPro component keeping text, fontSize and colorGradient; no drawing.
using UnityEngine;

namespace TMPro
{
    public class TextMeshPro : MonoBehaviour
    {
        public string text = string.Empty;
        public float fontSize = 36f;
        public VertexGradient colorGradient = new VertexGradient(Color.white);
    }

    public struct VertexGradient
    {
        public Color topLeft;
        public Color topRight;
        public Color bottomLeft;
        public Color bottomRight;

        public VertexGradient(Color color)
        {
            topLeft = topRight = bottomLeft = bottomRight = color;
        }

        public VertexGradient(Color topLeft, Color topRight, Color bottomLeft, Color bottomRight)
        {
            this.topLeft = topLeft;
            this.topRight = topRight;
            this.bottomLeft = bottomLeft;
            this.bottomRight = bottomRight;
        }
    }
}
