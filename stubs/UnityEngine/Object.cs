// Stand-in for UnityEngine.Object (Unity engine): identity, name, destroy (end of frame), Instantiate (deep copy), == null for destroyed objects.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        static int s_nextId;
        internal int m_id = ++s_nextId;
        internal bool m_destroyed;
        internal bool m_destroyQueued;
        internal bool m_dying;
        string m_name = "";

        public virtual string name { get { return m_name; } set { m_name = value ?? ""; } }
        internal Object ShallowCopy() { var o = (Object)MemberwiseClone(); o.m_id = ++s_nextId; o.m_destroyed = o.m_destroyQueued = false; return o; }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }
        public override int GetHashCode() { return m_id; }
        public override bool Equals(object o) { return o is Object other ? this == other : (o == null && !this); }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_destroyed; }
        public static implicit operator bool(Object o) { return !IsNull(o); }
        public static bool operator ==(Object a, Object b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (ReferenceEquals(a, null)) return b.m_destroyed;
            if (ReferenceEquals(b, null)) return a.m_destroyed;
            return false;
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj) || obj.m_destroyQueued) return;
            if (t <= 0f) obj.m_destroyQueued = true;
            Engine.QueueDestroy(obj, Time.time + t);
        }
        public static void DestroyObject(Object obj) { Destroy(obj); }
        public static void DestroyObject(Object obj, float t) { Destroy(obj, t); }
        public static void DestroyImmediate(Object obj) { Engine.DestroyNow(obj); }
        /// <summary>
        /// allowDestroyingAssets is ignored in this stub, unlike Unity, which refuses to destroy an
        /// asset unless it is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { Engine.DestroyNow(obj); }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (!IsNull(go)) go.transform.root.gameObject.m_dontDestroy = true;
        }

        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
        public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }
        public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
        public static Object[] FindObjectsOfType(Type type)
        {
            var list = new List<Object>();
            foreach (var go in Engine.SceneObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) list.Add(go);
                foreach (var c in go.m_components)
                    if (type.IsInstanceOfType(c)) list.Add(c);
            }
            return list.ToArray();
        }

        public static Object Instantiate(Object original) { return Cloner.Clone(original, null, false, default, default); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Cloner.Clone(original, null, true, position, rotation); }
        public static Object Instantiate(Object original, Transform parent) { return Cloner.Clone(original, parent, false, default, default); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Clone(original, null, false, default, default); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Cloner.Clone(original, null, true, position, rotation); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Cloner.Clone(original, parent, false, default, default); }
    }
}
