// Stand-in for UnityEngine.Rigidbody (Unity engine): body settings; nothing is simulated.
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public bool isKinematic;
        public bool useGravity = true;

        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }
    }
}
