// Stand-in for UnityEngine.AudioSource (Unity engine): play state in simulated time (a clip plays for its length, forever when looping); no sound.
namespace UnityEngine
{
    public class AudioSource : AudioBehaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool playOnAwake = true;
        public int priority = 128;
        // Play state is not copied by Instantiate.
        [System.NonSerialized] bool m_playing, m_paused;
        [System.NonSerialized] float m_startTime, m_pausedAt, m_oneShotEnd = float.NegativeInfinity;

        float ClipLength => clip != null && pitch != 0f ? clip.length / System.Math.Abs(pitch) : 0f;

        public bool isPlaying
        {
            get
            {
                if (m_paused) return false;
                if (Time.time < m_oneShotEnd) return true;
                return m_playing && clip != null && (loop || Time.time - m_startTime < ClipLength);
            }
        }

        public float time
        {
            get
            {
                if (clip == null || !m_playing) return 0f;
                float t = ((m_paused ? m_pausedAt : Time.time) - m_startTime) * pitch;
                return loop && clip.length > 0f ? t % clip.length : Mathf.Min(t, clip.length);
            }
            set { m_startTime = Time.time - (pitch != 0f ? value / pitch : 0f); }
        }

        public void Play() { m_playing = true; m_paused = false; m_startTime = Time.time; }
        public void Play(ulong delay) { Play(); m_startTime += delay / 44100f; }
        public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }
        /// <summary>
        /// volumeScale is ignored, whereas Unity scales the one-shot's volume by it; here a
        /// one-shot only keeps isPlaying true for its length over pitch.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) return;
            float end = Time.time + (pitch != 0f ? clip.length / System.Math.Abs(pitch) : 0f);
            if (end > m_oneShotEnd) m_oneShotEnd = end;
        }
        public void Stop() { m_playing = false; m_paused = false; m_oneShotEnd = float.NegativeInfinity; }
        public void Pause() { if (!m_paused) { m_paused = true; m_pausedAt = Time.time; } }
    }
}
