// Stand-in for UnityEngine.NavMeshPath (Unity engine): a path's corner list and status.
namespace UnityEngine
{
    public class NavMeshPath
    {
        public Vector3[] corners { get; internal set; } = new Vector3[0];
        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
    }
}
