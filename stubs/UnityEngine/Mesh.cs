// Stand-in for UnityEngine.Mesh (Unity engine): vertex/triangle arrays and their bounds.
namespace UnityEngine
{
    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public int[] triangles = new int[0];
        public Vector2[] uv = new Vector2[0];
        public Color32[] colors32 = new Color32[0];
        public Bounds bounds;

        public void Clear() { vertices = new Vector3[0]; triangles = new int[0]; uv = new Vector2[0]; colors32 = new Color32[0]; bounds = new Bounds(); }
    }
}
