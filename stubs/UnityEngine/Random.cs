// Stand-in for UnityEngine.Random (Unity engine): seedable xorshift128 generator (fixed default seed so runs repeat).
using System;

namespace UnityEngine
{
    public static class Random
    {
        static uint s0, s1, s2, s3;
        static int s_seed;

        /// <summary>
        /// Starts from seed 0, so every run repeats; Unity seeds differently at startup.
        /// </summary>
        static Random() { InitState(0); }

        public static int seed { get { return s_seed; } set { InitState(value); } }

        public static void InitState(int seed)
        {
            s_seed = seed;
            s0 = (uint)seed;
            s1 = s0 * 1812433253u + 1u;
            s2 = s1 * 1812433253u + 1u;
            s3 = s2 * 1812433253u + 1u;
        }

        static uint Next()
        {
            uint t = s0 ^ (s0 << 11);
            s0 = s1; s1 = s2; s2 = s3;
            s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
            return s3;
        }

        // 0..1 inclusive, as in Unity.
        public static float value => (Next() & 0x7FFFFF) / (float)0x7FFFFF;

        public static float Range(float min, float max) => min + (max - min) * value;

        // Max exclusive; min when min == max.
        public static int Range(int min, int max)
        {
            if (min == max) return min;
            if (max < min) { int t = min; min = max + 1; max = t + 1; }
            return min + (int)(Next() % (uint)(max - min));
        }

        public static Vector2 insideUnitCircle
        {
            get { float a = Range(0f, Mathf.PI * 2f), r = Mathf.Sqrt(value); return new Vector2(Mathf.Cos(a) * r, Mathf.Sin(a) * r); }
        }

        public static Vector3 onUnitSphere
        {
            get { float z = Range(-1f, 1f), a = Range(0f, Mathf.PI * 2f), r = Mathf.Sqrt(1f - z * z); return new Vector3(Mathf.Cos(a) * r, Mathf.Sin(a) * r, z); }
        }

        public static Vector3 insideUnitSphere => onUnitSphere * (float)Math.Pow(value, 1.0 / 3.0);
    }
}
