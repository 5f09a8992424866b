// Stand-in for UnityEngine.Collider2D (Unity engine): 2D collider state; a box given by bounds (empty unless a subclass sets a shape).
namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;

        public virtual Bounds bounds => new Bounds(transform.TransformPoint(offset), Vector3.zero);

        public virtual bool OverlapPoint(Vector2 point)
        {
            Bounds b = bounds;
            return point.x >= b.min.x && point.x <= b.max.x && point.y >= b.min.y && point.y <= b.max.y;
        }
    }
}
