// Stand-in for UnityEngine.SphereCollider (Unity engine): a sphere (center local, radius scaled by the largest scale axis).
namespace UnityEngine
{
    /// <summary>
    /// Rays are tested analytically; one starting inside the sphere hits at distance 0, while Unity
    /// reports no hit.
    /// </summary>
    public class SphereCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;

        internal Vector3 WorldCenter => transform.TransformPoint(center);
        internal float WorldRadius
        {
            get { Vector3 s = transform.lossyScale; return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); }
        }

        public override Bounds bounds { get { float r = WorldRadius; return new Bounds(WorldCenter, new Vector3(r, r, r) * 2f); } }

        protected override bool Intersect(Ray ray, out float distance, out Vector3 normal)
        {
            Vector3 c = WorldCenter, oc = ray.origin - c;
            float r = WorldRadius, b = Vector3.Dot(oc, ray.direction), q = oc.sqrMagnitude - r * r, disc = b * b - q;
            distance = 0f;
            normal = -ray.direction;
            if (disc < 0f) return false;
            float s = Mathf.Sqrt(disc), t = -b - s;
            if (t < 0f) t = -b + s;
            if (t < 0f) return false;
            distance = q <= 0f ? 0f : t;
            normal = (ray.GetPoint(distance) - c).normalized;
            return true;
        }
    }
}
