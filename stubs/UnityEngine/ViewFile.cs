// Stand-in only (replaces Unity's serialized prefabs/scenes): builds GameObjects from a JSON view file
// {"name","active","tag","layer","position":[x,y,z],"rotation":[euler x,y,z],"scale":[x,y,z],"components":[{"type":"UILabel",...}],"children":[...]}.
// Component keys set the field/property of that name; {"ref":"Child/Grand"} is an object of the view ("" = its root), {"asset":"UI/X"} a Resources asset.
// A level marker Levels/<scene>.prefab holds one such object or an array of them: they become the scene's root objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    internal static class ViewFile
    {
        static readonly Dictionary<string, GameObject> s_assets = new Dictionary<string, GameObject>();
        static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();
        const BindingFlags Inst = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        internal static GameObject LoadAsset(string file)
        {
            if (s_assets.TryGetValue(file, out var go) && go) return go;
            using (var doc = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }))
                go = Build(doc.RootElement, true, Path.GetFileNameWithoutExtension(file));
            s_assets[file] = go;
            return go;
        }

        internal static void LoadLevelMarker(string level)
        {
            var file = Path.Combine(Engine.ResourcesRoot, "Levels", level + ".prefab");
            if (!File.Exists(file)) return;
            using (var doc = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }))
            {
                if (doc.RootElement.ValueKind == JsonValueKind.Array) foreach (var e in doc.RootElement.EnumerateArray()) Build(e, false, level);
                else Build(doc.RootElement, false, level);
            }
        }

        // asset: not in the scene (a prefab); otherwise built in the scene and woken up when complete.
        internal static GameObject Build(JsonElement root, bool asset, string defaultName)
        {
            var pending = new List<KeyValuePair<Component, JsonElement>>();
            if (asset) Engine.s_buildingAsset++; else Engine.s_suspend++;
            GameObject go;
            try
            {
                go = Create(root, null, asset, defaultName, pending);
                foreach (var kv in pending)
                    foreach (var p in kv.Value.EnumerateObject())
                        if (p.Name != "type")
                            try { SetMember(kv.Key, p.Name, p.Value, go); }
                            catch (Exception e) { Debug.LogWarning("view " + go.name + ": " + kv.Key.GetType().Name + "." + p.Name + ": " + e.Message); }
            }
            finally { if (asset) Engine.s_buildingAsset--; else Engine.s_suspend--; }
            if (!asset) Engine.RefreshHierarchy(go);
            return go;
        }

        static GameObject Create(JsonElement e, Transform parent, bool asset, string defaultName, List<KeyValuePair<Component, JsonElement>> pending)
        {
            var go = new GameObject(Str(e, "name") ?? defaultName ?? "GameObject", asset);
            if (e.TryGetProperty("active", out var a) && a.ValueKind == JsonValueKind.False) go.m_activeSelf = false;
            if (Str(e, "tag") != null) go.tag = Str(e, "tag");
            if (e.TryGetProperty("layer", out var l) && l.ValueKind == JsonValueKind.Number) go.layer = l.GetInt32();
            var t = go.transform;
            if (parent != null) { t.m_parent = parent; parent.m_children.Add(t); }
            if (e.TryGetProperty("position", out var pos)) t.localPosition = (Vector3)Convert(pos, typeof(Vector3), null);
            if (e.TryGetProperty("rotation", out var rot)) t.localRotation = Quaternion.Euler((Vector3)Convert(rot, typeof(Vector3), null));
            if (e.TryGetProperty("scale", out var sc)) t.localScale = (Vector3)Convert(sc, typeof(Vector3), null);
            if (e.TryGetProperty("components", out var comps))
                foreach (var c in comps.EnumerateArray())
                {
                    var type = FindType(Str(c, "type"));
                    if (type == null) { Debug.LogWarning("view " + go.name + ": unknown component type " + Str(c, "type")); continue; }
                    var comp = type == typeof(Transform) ? go.transform : go.GetComponent(type) ?? go.AddComponent(type);
                    if (comp != null) pending.Add(new KeyValuePair<Component, JsonElement>(comp, c));
                }
            if (e.TryGetProperty("children", out var children))
                foreach (var ch in children.EnumerateArray()) Create(ch, t, asset, null, pending);
            return go;
        }

        static string Str(JsonElement e, string key) { return e.ValueKind == JsonValueKind.Object && e.TryGetProperty(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null; }

        internal static Type FindType(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (s_types.TryGetValue(name, out var t) && t != null) return t;
            t = AppDomain.CurrentDomain.GetAssemblies().SelectMany(SafeTypes)
                .Where(x => (x.Name == name || x.FullName == name) && typeof(Component).IsAssignableFrom(x) && !x.IsAbstract)
                .OrderBy(x => x.Assembly == typeof(Object).Assembly ? 1 : 0).FirstOrDefault();
            s_types[name] = t;
            return t;
        }
        static IEnumerable<Type> SafeTypes(Assembly a)
        {
            try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null); }
        }

        static void SetMember(object target, string name, JsonElement v, GameObject root)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(name, Inst | BindingFlags.DeclaredOnly);
                if (f != null) { f.SetValue(target, Convert(v, f.FieldType, root)); return; }
                var p = t.GetProperty(name, Inst | BindingFlags.DeclaredOnly);
                if (p != null && p.CanWrite) { p.SetValue(target, Convert(v, p.PropertyType, root)); return; }
            }
            Debug.LogWarning("view: " + target.GetType().Name + " has no member " + name);
        }

        static float F(JsonElement a, int i) { return i < a.GetArrayLength() ? a[i].GetSingle() : 0f; }

        internal static object Convert(JsonElement v, Type t, GameObject root)
        {
            t = Nullable.GetUnderlyingType(t) ?? t;
            switch (v.ValueKind)
            {
                case JsonValueKind.Null: case JsonValueKind.Undefined:
                    return t.IsValueType ? Activator.CreateInstance(t) : null;
                case JsonValueKind.True: case JsonValueKind.False:
                    return t == typeof(string) ? (object)(v.GetBoolean() ? "true" : "false") : t == typeof(object) || t == typeof(bool) ? v.GetBoolean() : System.Convert.ChangeType(v.GetBoolean(), t);
                case JsonValueKind.String:
                    if (t.IsEnum) return Enum.Parse(t, v.GetString(), true);
                    if (t == typeof(string) || t == typeof(object)) return v.GetString();
                    return System.Convert.ChangeType(v.GetString(), t, CultureInfo.InvariantCulture);
                case JsonValueKind.Number:
                    if (t.IsEnum) return Enum.ToObject(t, v.GetInt64());
                    if (t == typeof(string)) return v.GetRawText();
                    if (t == typeof(object)) return v.GetDouble();
                    return System.Convert.ChangeType(v.GetDouble(), t, CultureInfo.InvariantCulture);
                case JsonValueKind.Array:
                    if (t == typeof(Vector2)) return new Vector2(F(v, 0), F(v, 1));
                    if (t == typeof(Vector3)) return new Vector3(F(v, 0), F(v, 1), F(v, 2));
                    if (t == typeof(Vector4)) return new Vector4(F(v, 0), F(v, 1), F(v, 2), F(v, 3));
                    if (t == typeof(Quaternion)) return v.GetArrayLength() == 4 ? new Quaternion(F(v, 0), F(v, 1), F(v, 2), F(v, 3)) : Quaternion.Euler(F(v, 0), F(v, 1), F(v, 2));
                    if (t == typeof(Color)) return new Color(F(v, 0), F(v, 1), F(v, 2), v.GetArrayLength() > 3 ? F(v, 3) : 1f);
                    if (t == typeof(Color32)) return new Color32((byte)F(v, 0), (byte)F(v, 1), (byte)F(v, 2), v.GetArrayLength() > 3 ? (byte)F(v, 3) : (byte)255);
                    if (t == typeof(Rect)) return new Rect(F(v, 0), F(v, 1), F(v, 2), F(v, 3));
                    if (t.IsArray)
                    {
                        var arr = Array.CreateInstance(t.GetElementType(), v.GetArrayLength());
                        int i = 0;
                        foreach (var x in v.EnumerateArray()) arr.SetValue(Convert(x, t.GetElementType(), root), i++);
                        return arr;
                    }
                    if (typeof(IList).IsAssignableFrom(t) && t.IsGenericType)
                    {
                        var list = (IList)Activator.CreateInstance(t);
                        foreach (var x in v.EnumerateArray()) list.Add(Convert(x, t.GetGenericArguments()[0], root));
                        return list;
                    }
                    throw new ArgumentException("view: cannot convert an array to " + t.Name);
                default:
                    if (v.TryGetProperty("ref", out var r)) return Ref(r.GetString(), t, root);
                    if (v.TryGetProperty("asset", out var a)) return Resources.Load(a.GetString(), t);
                    if (t == typeof(string) || t == typeof(object)) return v.GetRawText();
                    var o = Activator.CreateInstance(t, true);
                    foreach (var p in v.EnumerateObject()) SetMember(o, p.Name, p.Value, root);
                    return o;
            }
        }

        static object Ref(string path, Type t, GameObject root)
        {
            if (root == null) return null;
            var tr = string.IsNullOrEmpty(path) ? root.transform : root.transform.Find(path);
            if (tr == null) { Debug.LogWarning("view " + root.name + ": no object " + path); return null; }
            if (t == typeof(GameObject)) return tr.gameObject;
            if (t == typeof(Transform)) return tr;
            if (typeof(Component).IsAssignableFrom(t)) return tr.gameObject.GetComponent(t);
            return tr.gameObject;
        }
    }
}
