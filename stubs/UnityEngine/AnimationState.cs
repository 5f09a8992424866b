// Stand-in for UnityEngine.AnimationState (Unity engine): play state of one clip in an Animation, timed by simulated Time.time.
using System;

namespace UnityEngine
{
    [Serializable]
    public class AnimationState
    {
        [NonSerialized] internal bool m_playing;
        [NonSerialized] float m_startTime;      // Time.time when time was last 0
        [NonSerialized] float m_pausedTime;     // time while not playing

        internal AnimationState(AnimationClip clip, string name, WrapMode wrap)
        {
            this.clip = clip;
            this.name = name;
            wrapMode = clip.wrapMode != WrapMode.Default ? clip.wrapMode : wrap;
        }

        public AnimationClip clip { get; private set; }
        public string name { get; set; }
        public float length => clip.length;
        /// <summary>
        /// Changing speed mid-play rescales all elapsed time, so time jumps (2 s at speed 1 becomes
        /// 4 at speed 2); Unity only changes the rate from then on.
        /// </summary>
        public float speed { get; set; } = 1f;
        public WrapMode wrapMode { get; set; }
        public bool enabled { get { return m_playing; } set { if (value && !m_playing) Start(time); else if (!value && m_playing) { m_pausedTime = time; m_playing = false; } } }
        public float weight { get; set; } = 1f;
        public int layer { get; set; }

        bool Endless => wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong || wrapMode == WrapMode.ClampForever;

        public float time
        {
            get
            {
                if (!m_playing) return m_pausedTime;
                float t = (Time.time - m_startTime) * speed;
                return Endless ? t : Mathf.Min(t, length);
            }
            set { if (m_playing) Start(value); else m_pausedTime = value; }
        }

        internal void Start(float at) { m_playing = true; m_startTime = Time.time - (speed != 0f ? at / speed : 0f); }
        internal void Stop() { m_playing = false; m_pausedTime = 0f; }
        internal bool IsPlaying => m_playing && (Endless || (Time.time - m_startTime) * speed < length);
    }
}
