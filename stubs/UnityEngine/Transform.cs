// Stand-in for UnityEngine.Transform (Unity engine): the hierarchy and a local TRS chain giving world position/rotation/scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// World values are derived on each read by walking the parent chain, so each ancestor adds one
    /// step to every world read or write.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();
        Vector3 m_localPosition = Vector3.zero;
        Quaternion m_localRotation = Quaternion.identity;
        Vector3 m_localScale = Vector3.one;

        internal Transform() { }

        public bool hasChanged { get; set; }
        public Vector3 localPosition { get { return m_localPosition; } set { m_localPosition = value; hasChanged = true; } }
        public Quaternion localRotation { get { return m_localRotation; } set { m_localRotation = value; hasChanged = true; } }
        public Vector3 localScale { get { return m_localScale; } set { m_localScale = value; hasChanged = true; } }

        public Vector3 position
        {
            get { return m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
            set { localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
            set { localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        /// <summary>
        /// Multiplies local scales down the chain and ignores rotation, while Unity derives it from
        /// the world matrix: a child turned 90° about z under a (2,1,1) parent reads (2,1,1) here
        /// but about (1,2,1) in Unity.
        /// </summary>
        public Vector3 lossyScale { get { return m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale); } }

        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
        public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }
        public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }

        public Vector3 TransformPoint(Vector3 p)
        {
            var v = m_localPosition + m_localRotation * Vector3.Scale(m_localScale, p);
            return m_parent == null ? v : m_parent.TransformPoint(v);
        }
        public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var v = (m_parent == null ? p : m_parent.InverseTransformPoint(p)) - m_localPosition;
            v = Quaternion.Inverse(m_localRotation) * v;
            return new Vector3(Div(v.x, m_localScale.x), Div(v.y, m_localScale.y), Div(v.z, m_localScale.z));
        }
        public Vector3 InverseTransformPoint(float x, float y, float z) { return InverseTransformPoint(new Vector3(x, y, z)); }
        static float Div(float a, float b) { return b == 0f ? 0f : a / b; }
        public Vector3 TransformDirection(Vector3 d) { return rotation * d; }

        public void LookAt(Transform target) { if (target != null) LookAt(target.position, Vector3.up); }
        public void LookAt(Transform target, Vector3 worldUp) { if (target != null) LookAt(target.position, worldUp); }
        public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var d = worldPosition - position;
            if (d.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(d, worldUp);
        }
        public void Rotate(Vector3 eulerAngles) { localRotation = m_localRotation * Quaternion.Euler(eulerAngles); }
        public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z)); }
        public void Rotate(Vector3 axis, float angle) { localRotation = m_localRotation * Quaternion.AngleAxis(angle, axis); }
        public void Translate(Vector3 translation) { position = position + TransformDirection(translation); }
        public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z)); }

        public Transform parent { get { return m_parent; } set { SetParent(value, true); } }
        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, m_parent)) return;
            for (var t = p; t != null; t = t.m_parent) if (ReferenceEquals(t, this)) return;
            Vector3 pos = position, scale = lossyScale; Quaternion rot = rotation;
            m_parent?.m_children.Remove(this);
            m_parent = p;
            p?.m_children.Add(this);
            if (worldPositionStays)
            {
                position = pos; rotation = rot;
                var ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            Engine.RefreshHierarchy(m_gameObject);
        }
        public Transform root { get { var t = this; while (t.m_parent != null) t = t.m_parent; return t; } }
        public int childCount { get { return m_children.Count; } }
        public Transform GetChild(int index) { return m_children[index]; }
        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
            {
                Transform next = null;
                foreach (var c in t.m_children) if (c.m_gameObject.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        List<Transform> Siblings { get { return m_parent != null ? m_parent.m_children : null; } }
        /// <summary>
        /// A transform with no parent is left in place here, whereas Unity also reorders root
        /// objects within the scene.
        /// </summary>
        public void SetSiblingIndex(int index)
        {
            var s = Siblings; if (s == null) return;
            s.Remove(this); s.Insert(System.Math.Max(0, System.Math.Min(index, s.Count)), this);
        }

        public IEnumerator GetEnumerator() { return m_children.ToArray().GetEnumerator(); }
    }
}
