// Stand-in for UnityEngine.LightProbes (Unity engine): baked light probe asset (no data).
namespace UnityEngine
{
    public class LightProbes : Object
    {
        public int count => 0;
    }
}
