// Stand-in for UnityEngine.LineRenderer (Unity engine): keeps the line's points, colours and widths.
using System;

namespace UnityEngine
{
    public class LineRenderer : Renderer
    {
        public bool useWorldSpace = true;
        public Color startColor = Color.white, endColor = Color.white;
        public float startWidth = 1f, endWidth = 1f;
        Vector3[] m_positions = new Vector3[2];

        public int positionCount { get { return m_positions.Length; } set { Array.Resize(ref m_positions, Math.Max(0, value)); } }
        public void SetVertexCount(int count) { positionCount = count; }
        public void SetPosition(int index, Vector3 position) { m_positions[index] = position; }
        public Vector3 GetPosition(int index) => m_positions[index];
        public void SetColors(Color start, Color end) { startColor = start; endColor = end; }

        /// <summary>
        /// The box spans only the line's points, with no room for its width, unlike Unity's bounds,
        /// which include the width.
        /// </summary>
        public override Bounds bounds
        {
            get
            {
                if (m_positions.Length == 0) return base.bounds;
                Func<Vector3, Vector3> w = p => useWorldSpace ? p : transform.TransformPoint(p);
                var b = new Bounds(w(m_positions[0]), Vector3.zero);
                foreach (Vector3 p in m_positions) b.Encapsulate(w(p));
                return b;
            }
        }
    }
}
