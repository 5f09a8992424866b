// Stand-in for UnityEngine.BoxCollider (Unity engine): an oriented box (center/size in local space).
namespace UnityEngine
{
    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                Vector3 e = size * 0.5f;
                var b = new Bounds(transform.TransformPoint(center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(center + new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z)));
                return b;
            }
        }

        // Slab test in the box's local space, distance measured back in world space.
        protected override bool Intersect(Ray ray, out float distance, out Vector3 normal)
        {
            // The normal points back along the ray, not out of the hit face as a Unity raycast
            // reports.
            normal = -ray.direction;
            Vector3 o = transform.InverseTransformPoint(ray.origin);
            Vector3 p = transform.InverseTransformPoint(ray.origin + ray.direction);
            Vector3 d = p - o;
            var local = new Bounds(center, size);
            float dl;
            if (d.sqrMagnitude < 1e-12f || !local.IntersectRay(new Ray(o, d), out dl)) { distance = 0f; return false; }
            Vector3 hit = transform.TransformPoint(o + d.normalized * dl);
            distance = Vector3.Distance(ray.origin, hit);
            return true;
        }
    }
}
