// Stand-in for UnityEngine.AnimationClip (Unity engine): a named clip with a length (default 1 s) and wrap mode.
namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length = 1f;
        public WrapMode wrapMode = WrapMode.Default;
        public bool legacy = true;
    }
}
