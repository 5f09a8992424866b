// Stand-in for UnityEngine.Rigidbody (Unity engine): body settings; nothing is simulated.
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public bool isKinematic;
        public bool useGravity = true;
        public float mass = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public bool detectCollisions = true;

        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }
    }
}
