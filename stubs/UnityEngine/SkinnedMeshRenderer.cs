// Stand-in for UnityEngine.SkinnedMeshRenderer (Unity engine): a Renderer with a mesh reference.
namespace UnityEngine
{
    public class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones = new Transform[0];
    }
}
