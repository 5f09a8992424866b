// Stand-in for UnityEngine.Bounds (Unity engine): axis-aligned bounding box.
using System;

namespace UnityEngine
{
    public struct Bounds : IEquatable<Bounds>
    {
        Vector3 m_center, m_extents;

        public Bounds(Vector3 center, Vector3 size) { m_center = center; m_extents = size * 0.5f; }

        public Vector3 center { get { return m_center; } set { m_center = value; } }
        public Vector3 size { get { return m_extents * 2f; } set { m_extents = value * 0.5f; } }
        public Vector3 extents { get { return m_extents; } set { m_extents = value; } }
        public Vector3 min { get { return m_center - m_extents; } set { SetMinMax(value, max); } }
        public Vector3 max { get { return m_center + m_extents; } set { SetMinMax(min, value); } }

        public void SetMinMax(Vector3 mn, Vector3 mx) { m_extents = (mx - mn) * 0.5f; m_center = mn + m_extents; }
        public void Encapsulate(Vector3 p) { SetMinMax(Vector3.Min(min, p), Vector3.Max(max, p)); }
        public void Encapsulate(Bounds b) { Encapsulate(b.m_center - b.m_extents); Encapsulate(b.m_center + b.m_extents); }
        public bool Contains(Vector3 p)
        {
            Vector3 mn = min, mx = max;
            return p.x >= mn.x && p.x <= mx.x && p.y >= mn.y && p.y <= mx.y && p.z >= mn.z && p.z <= mx.z;
        }

        // Slab test; distance along the ray to the entry point.
        public bool IntersectRay(Ray ray, out float distance)
        {
            distance = 0f;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            Vector3 mn = min, mx = max, o = ray.origin, d = ray.direction;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-8f)
                {
                    if (o[i] < mn[i] || o[i] > mx[i]) return false;
                    continue;
                }
                float t1 = (mn[i] - o[i]) / d[i], t2 = (mx[i] - o[i]) / d[i];
                if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
                tmin = Math.Max(tmin, t1);
                tmax = Math.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            if (tmax < 0f) return false;
            distance = Math.Max(0f, tmin);
            return true;
        }
        public bool IntersectRay(Ray ray) => IntersectRay(ray, out _);

        public static bool operator ==(Bounds a, Bounds b) => a.m_center == b.m_center && a.m_extents == b.m_extents;
        public static bool operator !=(Bounds a, Bounds b) => !(a == b);
        public bool Equals(Bounds o) => m_center.Equals(o.m_center) && m_extents.Equals(o.m_extents);
        public override bool Equals(object o) => o is Bounds b && Equals(b);
        public override int GetHashCode() => m_center.GetHashCode() ^ (m_extents.GetHashCode() << 2);
        public override string ToString() => "Center: " + m_center + ", Extents: " + m_extents;
    }
}
