// Stand-in for UnityEngine.AndroidJavaClass (Unity's Android bridge): a Java class, for its static fields and methods.
namespace UnityEngine
{
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
