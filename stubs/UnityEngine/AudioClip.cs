// Stand-in for UnityEngine.AudioClip (Unity engine): a sound asset with a length (default 1 s for placeholder sounds).
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; set; } = 1f;
        public int frequency { get; set; } = 44100;
        public int channels { get; set; } = 2;
        public int samples => (int)(length * frequency);
    }
}
