// Stand-in for UnityEngine.AndroidJavaRunnable (Unity's Android bridge): code handed to Java to run, e.g. on the UI thread.
namespace UnityEngine
{
    public delegate void AndroidJavaRunnable();
}
