// Stand-in for UnityEngine.Animation (Unity engine, legacy): clips by name; a played clip runs for its length in simulated time (forever when looping).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animation : Behaviour, IEnumerable
    {
        public AnimationClip clip;
        public WrapMode wrapMode = WrapMode.Default;
        readonly List<AnimationState> m_states = new List<AnimationState>();

        public AnimationState this[string name] => m_states.Find(s => s.name == name);

        public void AddClip(AnimationClip clip, string newName)
        {
            RemoveClip(newName);
            m_states.Add(new AnimationState(clip, newName, wrapMode));
        }
        public void RemoveClip(string clipName) { m_states.RemoveAll(s => s.name == clipName); }

        // A name never added gets a clip of the default length, so code playing art-defined clips still runs.
        AnimationState Get(string name)
        {
            var s = this[name];
            if (s == null)
            {
                AddClip(new AnimationClip { name = name }, name);
                s = this[name];
            }
            return s;
        }

        public bool Play() => clip != null ? Play(clip.name) : (m_states.Count > 0 && Play(m_states[0].name));
        public bool Play(string animation) => Play(animation, PlayMode.StopSameLayer);
        /// <summary>
        /// Always returns true, as Get adds unknown names; Unity returns false for an animation it
        /// cannot play.
        /// </summary>
        public bool Play(string animation, PlayMode mode)
        {
            var s = Get(animation);
            foreach (var o in m_states) if (o != s && (mode == PlayMode.StopAll || o.layer == s.layer)) o.Stop();
            s.Start(0f);
            return true;
        }
        /// <summary>
        /// Switches at once, ignoring fadeLength, over which Unity blends.
        /// </summary>
        public void CrossFade(string animation) { Play(animation); }
        public void CrossFade(string animation, float fadeLength) { Play(animation); }
        public void CrossFade(string animation, float fadeLength, PlayMode mode) { Play(animation, mode); }

        public void Stop() { foreach (var s in m_states) s.Stop(); }
        public void Stop(string name) { this[name]?.Stop(); }
        public void Rewind() { foreach (var s in m_states) s.time = 0f; }
        public void Rewind(string name) { var s = this[name]; if (s != null) s.time = 0f; }
        /// <summary>
        /// Empty, unlike Unity, which applies the current animation state.
        /// </summary>
        public void Sample() { }

        public bool IsPlaying(string name) { var s = this[name]; return s != null && s.IsPlaying; }
        public bool isPlaying => m_states.Exists(s => s.IsPlaying);

        public IEnumerator GetEnumerator() => m_states.ToArray().GetEnumerator();
    }
}
