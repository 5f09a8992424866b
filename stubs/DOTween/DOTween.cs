// Replaces the DOTween plug-in (namespace DG.Tweening) with the members src calls: Vector3 tweens and paths on simulated time, relative moves, loops, easing, OnComplete.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease { Linear, OutQuad, OutExpo }
    public enum LoopType { Restart, Yoyo }
    public enum PathType { Linear, CatmullRom }
    public enum LogBehaviour { Default, Verbose, ErrorsOnly }
    public delegate void TweenCallback();

    public abstract class Tween
    {
        internal float m_duration;
        internal float m_elapsed;
        internal int m_loops = 1;
        internal LoopType m_loopType;
        internal Ease m_ease = Ease.OutQuad;
        internal bool m_relative;
        internal TweenCallback m_onComplete;
        internal bool m_started;
        internal bool m_hasTarget;
        internal UnityEngine.Object m_target;

        internal abstract void Startup();
        internal abstract void Apply(float eased);

        // Plays dt more seconds; returns false once the tween is over (completed or its target destroyed).
        internal bool Advance(float dt)
        {
            if (m_hasTarget && m_target == null)
                return false;
            if (!m_started)
            {
                m_started = true;
                Startup();
            }
            m_elapsed += dt;
            int loop = m_duration > 0f ? (int)(m_elapsed / m_duration) : int.MaxValue;
            if (m_loops >= 0 && loop >= m_loops)
            {
                int last = Math.Max(m_loops, 1) - 1;
                Apply(m_loopType == LoopType.Yoyo && last % 2 == 1 ? 0f : 1f);
                if (m_onComplete != null)
                    m_onComplete();
                return false;
            }
            float t = (m_elapsed - loop * m_duration) / m_duration;
            if (m_loopType == LoopType.Yoyo && loop % 2 == 1)
                t = 1f - t;
            Apply(Evaluate(m_ease, t));
            return true;
        }

        static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.OutExpo: return t >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
                default: return -t * (t - 2f);
            }
        }
    }

    public class Tweener : Tween
    {
        readonly Func<Vector3> m_getter;
        readonly Action<Vector3> m_setter;
        readonly Vector3 m_endValue;
        readonly Vector3[] m_waypoints;
        Vector3 m_from;
        Vector3 m_to;
        Vector3[] m_points;
        float[] m_lengths;

        internal Tweener(Func<Vector3> getter, Action<Vector3> setter, Vector3 endValue, Vector3[] waypoints, float duration)
        {
            m_getter = getter;
            m_setter = setter;
            m_endValue = endValue;
            m_waypoints = waypoints;
            m_duration = duration;
        }

        internal override void Startup()
        {
            m_from = m_getter();
            if (m_waypoints == null)
            {
                m_to = m_relative ? m_from + m_endValue : m_endValue;
                return;
            }
            // A path starts where the target is and goes straight through each waypoint in turn.
            m_points = new Vector3[m_waypoints.Length + 1];
            m_points[0] = m_from;
            for (int i = 0; i < m_waypoints.Length; i++)
                m_points[i + 1] = m_relative ? m_from + m_waypoints[i] : m_waypoints[i];
            m_lengths = new float[m_points.Length];
            for (int i = 1; i < m_points.Length; i++)
                m_lengths[i] = m_lengths[i - 1] + Vector3.Distance(m_points[i - 1], m_points[i]);
        }

        internal override void Apply(float eased)
        {
            if (m_points == null)
            {
                m_setter(Vector3.LerpUnclamped(m_from, m_to, eased));
                return;
            }
            float total = m_lengths[m_lengths.Length - 1];
            if (total <= 0f)
            {
                m_setter(m_points[m_points.Length - 1]);
                return;
            }
            float d = eased * total;
            int i = 1;
            while (i < m_points.Length - 1 && m_lengths[i] < d)
                i++;
            float seg = m_lengths[i] - m_lengths[i - 1];
            m_setter(Vector3.LerpUnclamped(m_points[i - 1], m_points[i], seg > 0f ? (d - m_lengths[i - 1]) / seg : 1f));
        }
    }

    public static class DOTween
    {
        static readonly List<Tween> s_tweens = new List<Tween>();
        static DOTweenRunner s_runner;

        /// <summary>
        /// All three arguments are ignored in this stub, which only creates the runner, while
        /// DOTween's Init applies its recycling, safe-mode and log settings.
        /// </summary>
        public static void Init(bool recycleAllByDefault, bool useSafeMode, LogBehaviour logBehaviour)
        {
            EnsureRunner();
        }

        public static Tweener To(Func<Vector3> getter, Action<Vector3> setter, Vector3 endValue, float duration)
        {
            return Add(new Tweener(getter, setter, endValue, null, duration));
        }

        internal static Tweener Add(Tweener t)
        {
            EnsureRunner();
            s_tweens.Add(t);
            return t;
        }

        static void EnsureRunner()
        {
            if (s_runner != null)
                return;
            GameObject go = new GameObject("[DOTween]");
            UnityEngine.Object.DontDestroyOnLoad(go);
            s_runner = go.AddComponent<DOTweenRunner>();
        }

        internal static void Step(float dt)
        {
            foreach (Tween t in s_tweens.ToArray())
                if (!t.Advance(dt))
                    s_tweens.Remove(t);
        }
    }

    // Hidden runner on a DontDestroyOnLoad object: plays every tween each frame with the scaled frame time.
    internal class DOTweenRunner : MonoBehaviour
    {
        void Update()
        {
            DOTween.Step(Time.deltaTime);
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return Target(new Tweener(() => target.position, v => target.position = v, endValue, null, duration), target);
        }

        /// <summary>
        /// pathType is ignored here, so even CatmullRom moves in straight segments between the
        /// waypoints, whereas DOTween draws a curved path through them for CatmullRom.
        /// </summary>
        public static Tweener DOPath(this Transform target, Vector3[] path, float duration, PathType pathType)
        {
            return Target(new Tweener(() => target.position, v => target.position = v, Vector3.zero, (Vector3[])path.Clone(), duration), target);
        }

        static Tweener Target(Tweener t, UnityEngine.Object target)
        {
            t.m_target = target;
            t.m_hasTarget = true;
            return DOTween.Add(t);
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.m_ease = ease;
            return t;
        }

        // loops -1 plays forever.
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.m_loops = loops;
            t.m_loopType = loopType;
            return t;
        }

        public static T SetRelative<T>(this T t) where T : Tween
        {
            t.m_relative = true;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.m_onComplete = action;
            return t;
        }
    }
}
