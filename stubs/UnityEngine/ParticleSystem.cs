// Stand-in for UnityEngine.ParticleSystem (Unity engine, legacy API): play/stop state in simulated time; emits no particles.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public float duration = 5f;
        public bool loop = true;
        public float playbackSpeed = 1f;
        public float startDelay;
        public float startLifetime = 5f;
        public Color startColor = Color.white;
        public bool enableEmission = true;
        public bool playOnAwake = true;
        // Play state is not copied by Instantiate: a copy starts playing (playOnAwake) when made.
        [System.NonSerialized] bool m_playing, m_paused;
        [System.NonSerialized] float m_startTime, m_pausedTime;

        public ParticleSystem() { m_playing = playOnAwake; m_startTime = Time.time; }

        float Elapsed => ((m_paused ? m_pausedTime : Time.time) - m_startTime) * playbackSpeed;
        bool Emitting => m_playing && (loop || Elapsed < startDelay + duration);

        public bool isPlaying => !m_paused && Emitting;
        public float time { get { float t = Elapsed - startDelay; return t < 0f ? 0f : loop && duration > 0f ? t % duration : Mathf.Min(t, duration); } set { m_startTime = Time.time - (startDelay + value) / (playbackSpeed != 0f ? playbackSpeed : 1f); } }

        ParticleSystem[] Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        public void Play() { Play(true); }
        public void Play(bool withChildren)
        {
            foreach (var p in Systems(withChildren))
            {
                if (p.m_paused) { p.m_paused = false; p.m_startTime += Time.time - p.m_pausedTime; }
                else if (!p.Emitting) { p.m_startTime = Time.time; }
                p.m_playing = true;
            }
        }
        public void Stop() { Stop(true); }
        public void Stop(bool withChildren) { foreach (var p in Systems(withChildren)) { p.m_playing = false; p.m_paused = false; } }
        public void Pause() { Pause(true); }
        public void Pause(bool withChildren) { foreach (var p in Systems(withChildren)) if (!p.m_paused) { p.m_paused = true; p.m_pausedTime = Time.time; } }
        public void Clear() { Clear(true); }
        /// <summary>
        /// Does nothing, since this stub holds no particles, unlike Unity, which removes every live
        /// particle.
        /// </summary>
        public void Clear(bool withChildren) { }
        public void Simulate(float t) { Simulate(t, true, true); }
        public void Simulate(float t, bool withChildren) { Simulate(t, withChildren, true); }
        // Leaves the systems paused at time t (restart: from 0).
        public void Simulate(float t, bool withChildren, bool restart)
        {
            foreach (var p in Systems(withChildren))
            {
                float at = restart ? t : p.Elapsed + t;
                p.m_playing = true;
                p.m_paused = true;
                p.m_pausedTime = Time.time;
                p.m_startTime = Time.time - at / (p.playbackSpeed != 0f ? p.playbackSpeed : 1f);
            }
        }
        public bool IsAlive() => IsAlive(true);
        public bool IsAlive(bool withChildren)
        {
            foreach (var p in Systems(withChildren))
                if (p.Emitting || (p.m_playing && p.Elapsed < p.startDelay + p.duration + p.startLifetime)) return true;
            return false;
        }
    }
}
