// Stand-in for UnityEngine.Collider (Unity engine): enabled/trigger state, world bounds and ray test used by Physics.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public Material sharedMaterial;

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        // Generic collider without a shape: an empty box at the object's position.
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        public Vector3 ClosestPointOnBounds(Vector3 position)
        {
            Bounds b = bounds;
            return Vector3.Max(b.min, Vector3.Min(b.max, position));
        }

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            float d;
            Vector3 n;
            if (!enabled || !Intersect(ray, out d, out n) || d > maxDistance) return false;
            hitInfo = new RaycastHit { point = ray.GetPoint(d), normal = n, distance = d, collider = this };
            return true;
        }

        protected virtual bool Intersect(Ray ray, out float distance, out Vector3 normal)
        {
            normal = -ray.direction;
            return bounds.IntersectRay(ray, out distance);
        }
    }
}
