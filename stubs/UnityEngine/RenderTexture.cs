// Stand-in for UnityEngine.RenderTexture (Unity engine): render target state (created/released, active); holds no pixels.
namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        bool m_created;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            m_width = width; m_height = height; this.depth = depth; this.format = format;
        }

        public static RenderTexture active { get; set; }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }

        /// <summary>
        /// Always succeeds here; Unity's Create can fail and return false.
        /// </summary>
        public bool Create() { m_created = true; return true; }
        public bool IsCreated() => m_created;
        public void Release() { m_created = false; }
    }
}
