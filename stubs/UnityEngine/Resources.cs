// Stand-in for UnityEngine.Resources (Unity engine): loads from the folder Engine.ResourcesRoot. TextAsset from <path>.json/.txt/.bytes
// (or the plain file), GameObject from the view file <path>.prefab (see ViewFile.cs); missing art is a blank placeholder of the asked type.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();
        static readonly string[] s_textExts = { ".json", ".txt", ".bytes", ".xml", ".csv", "" };

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path, Type type)
        {
            if (string.IsNullOrEmpty(path)) return null;
            path = path.Replace('\\', '/').Trim('/');
            type = type ?? typeof(Object);
            string key = path + "|" + type.FullName;
            if (s_cache.TryGetValue(key, out var cached) && cached) return cached;
            var asset = LoadUncached(path, type);
            if (!ReferenceEquals(asset, null)) s_cache[key] = asset;
            return asset;
        }

        static string FilePath(string path) { return Path.Combine(Engine.ResourcesRoot, path); }

        static Object LoadUncached(string path, Type type)
        {
            string shortName = path.Substring(path.LastIndexOf('/') + 1);
            bool wantsGo = type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type);
            if (wantsGo)
            {
                var prefab = FilePath(path) + ".prefab";
                GameObject go = null;
                if (File.Exists(prefab))
                    try { go = ViewFile.LoadAsset(prefab); }
                    catch (Exception e) { Debug.LogError("Resources: bad view file " + prefab + ": " + e.Message); }
                if (go == null && type == typeof(Object))
                {
                    var text = LoadText(path, shortName);
                    if (text != null) return text;
                }
                if (go == null)
                {
                    go = new GameObject(shortName, true);
                    if (typeof(Component).IsAssignableFrom(type) && type != typeof(Transform) && !type.IsAbstract) go.AddComponent(type);
                }
                return typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : go;
            }
            if (type.IsAssignableFrom(typeof(TextAsset))) return LoadText(path, shortName);
            if (!typeof(Object).IsAssignableFrom(type) || type.IsAbstract) return null;
            try
            {
                var o = (Object)Activator.CreateInstance(type, true);
                o.name = shortName;
                return o;
            }
            catch (MissingMethodException) { return null; }
        }

        static TextAsset LoadText(string path, string shortName)
        {
            foreach (var ext in s_textExts)
            {
                var f = FilePath(path) + ext;
                if (File.Exists(f)) return new TextAsset(shortName, File.ReadAllBytes(f));
            }
            return null;
        }

        public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }
        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            // The request is already finished when it is returned. In Unity a ResourceRequest can
            // take several frames, so loops that wait on isDone here never wait.
            var r = new ResourceRequest { m_asset = Load(path, type) };
            r.Done();
            return r;
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            foreach (var k in s_cache.Where(kv => ReferenceEquals(kv.Value, assetToUnload)).Select(kv => kv.Key).ToList()) s_cache.Remove(k);
        }
        public static AsyncOperation UnloadUnusedAssets()
        {
            // Nothing is unloaded and the operation is already done. Unity's UnloadUnusedAssets
            // actually frees assets that nothing references.
            var op = new AsyncOperation();
            op.Done();
            return op;
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object { return FindObjectsOfTypeAll(typeof(T)).Cast<T>().ToArray(); }
        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            // Covers only scene objects and assets loaded through this class. Unity's version also
            // returns every other loaded object, including hidden and internal assets.
            var all = new List<Object>();
            foreach (var go in Engine.SceneObjects())
            {
                all.Add(go);
                all.AddRange(go.m_components);
            }
            foreach (var a in s_cache.Values)
            {
                if (a is GameObject g) foreach (var x in g.SelfAndDescendants()) { all.Add(x); all.AddRange(x.m_components); }
                else all.Add(a);
            }
            return all.Where(o => o && type.IsInstanceOfType(o)).Distinct().ToArray();
        }
    }
}
