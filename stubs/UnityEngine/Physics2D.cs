// Stand-in for UnityEngine.Physics2D (Unity engine): point overlap against enabled 2D colliders.
using System.Linq;

namespace UnityEngine
{
    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public const int AllLayers = ~0;

        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask = DefaultRaycastLayers) =>
            Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && c.OverlapPoint(point)).ToArray();

        /// <summary>
        /// Returns the first match found here, not the overlapping collider with the lowest Z that
        /// Unity returns.
        /// </summary>
        public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers) => OverlapPointAll(point, layerMask).FirstOrDefault();
    }
}
