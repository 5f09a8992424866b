// Stand-in for UnityEngine.AudioListener (Unity engine): global volume and pause state.
namespace UnityEngine
{
    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }
}
