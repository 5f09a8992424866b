// Stand-in for UnityEngine.AudioBehaviour (Unity engine): base of audio components.
namespace UnityEngine
{
    public class AudioBehaviour : Behaviour { }
}
