// Stand-in for UnityEngine.Physics (Unity engine): ray casts and overlap tests against the enabled colliders' shapes (no simulation).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        static IEnumerable<Collider> Colliders(int layerMask) =>
            Object.FindObjectsOfType<Collider>().Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0);

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit>();
            foreach (var c in Colliders(layerMask))
            {
                RaycastHit h;
                if (c.Raycast(ray, out h, maxDistance)) hits.Add(h);
            }
            // Hits are sorted nearest first here, while Unity's RaycastAll returns them in no
            // guaranteed order.
            return hits.OrderBy(h => h.distance).ToArray();
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = RaycastAll(ray, maxDistance, layerMask);
            hitInfo = hits.Length > 0 ? hits[0] : new RaycastHit();
            return hits.Length > 0;
        }
        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) => RaycastAll(ray, maxDistance, layerMask).Length > 0;
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
        {
            return Colliders(layerMask).Where(c =>
            {
                var s = c as SphereCollider;
                if (s != null) return (s.WorldCenter - position).sqrMagnitude <= (s.WorldRadius + radius) * (s.WorldRadius + radius);
                return (c.ClosestPointOnBounds(position) - position).sqrMagnitude <= radius * radius;
            }).ToArray();
        }
    }
}
