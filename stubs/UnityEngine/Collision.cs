// Stand-in for UnityEngine.Collision (Unity engine): what OnCollisionEnter receives.
namespace UnityEngine
{
    /// <summary>
    /// Has no contact points or impulse, which Unity's Collision reports.
    /// </summary>
    public class Collision
    {
        public Collision() { }
        public Collision(Collider other, Vector3 relativeVelocity) { collider = other; this.relativeVelocity = relativeVelocity; }

        public Collider collider { get; private set; }
        public Vector3 relativeVelocity { get; private set; }
        public GameObject gameObject => collider != null ? collider.gameObject : null;
        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
    }
}
