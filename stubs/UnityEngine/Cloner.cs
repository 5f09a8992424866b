// Stand-in only (Unity's Instantiate internals): deep copy of a GameObject hierarchy with its components and their serialized fields
// (public or [SerializeField]; for stand-in types of this assembly every field except delegates), re-pointing references inside the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly object Skip = new object();

        internal static Object Clone(Object original, Transform parent, bool place, Vector3 pos, Quaternion rot)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                var copy = original.ShallowCopy();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject clone;
            Engine.s_suspend++;
            try
            {
                clone = CopyTree(srcGo, null, map, pairs);
                clone.name = srcGo.name + "(Clone)";
                foreach (var kv in pairs) CopyFields(kv.Key, kv.Value, map, 0);
                if (parent != null) clone.transform.SetParent(parent, false);
                if (place) { clone.transform.position = pos; clone.transform.rotation = rot; }
            }
            finally { Engine.s_suspend--; }
            Engine.RefreshHierarchy(clone);
            return original is Component c ? (Object)map[c] : clone;
        }

        static GameObject CopyTree(GameObject src, Transform parent, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var go = new GameObject(src.name, false) { tag = src.tag, layer = src.layer };
            go.m_activeSelf = src.m_activeSelf;
            map[src] = go;
            var t = go.transform;
            map[src.transform] = t;
            t.localPosition = src.transform.localPosition;
            t.localRotation = src.transform.localRotation;
            t.localScale = src.transform.localScale;
            if (parent != null) { t.m_parent = parent; parent.m_children.Add(t); }
            foreach (var c in src.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.m_gameObject = go;
                if (c is Behaviour b) ((Behaviour)n).m_enabled = b.m_enabled;
                go.m_components.Add(n);
                Engine.ComponentAdded(n);
                map[c] = n;
                pairs.Add(new KeyValuePair<Component, Component>(c, n));
            }
            foreach (var child in src.transform.m_children) CopyTree(child.gameObject, t, map, pairs);
            return go;
        }

        static bool IsCore(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform) || t == typeof(object);
        }

        static bool Eligible(FieldInfo f)
        {
            if (f.IsLiteral || f.IsStatic || f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), false) || f.DeclaringType.Assembly == typeof(Object).Assembly;
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            for (var t = src.GetType(); t != null && !IsCore(t); t = t.BaseType)
                foreach (var f in t.GetFields(Fields))
                {
                    if (!Eligible(f)) continue;
                    var v = CopyValue(f.GetValue(src), map, depth);
                    if (!ReferenceEquals(v, Skip)) f.SetValue(dst, v);
                }
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var t = v.GetType();
            // Structs come back as they are, so a list, or a reference to an object of the copied
            // tree, held inside a struct field is shared with the original and not pointed at the
            // copy, unlike Unity, which copies the serialized fields of a serializable struct one
            // by one.
            if (t.IsPrimitive || t.IsEnum || v is string || t.IsValueType) return v;
            if (depth > 8 || v is Delegate) return Skip;
            if (v is Array arr)
            {
                var n = Array.CreateInstance(t.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) { var x = CopyValue(arr.GetValue(i), map, depth + 1); if (!ReferenceEquals(x, Skip)) n.SetValue(x, i); }
                return n;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var n = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) { var x = CopyValue(e, map, depth + 1); if (!ReferenceEquals(x, Skip)) n.Add(x); }
                return n;
            }
            if (t.IsDefined(typeof(SerializableAttribute), false) && !(v is IEnumerable))
            {
                var n = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
                CopyFields(v, n, map, depth + 1);
                return n;
            }
            return Skip;
        }
    }
}
