// Stand-in for UnityEngine.AssetBundle and AssetBundleRequest (Unity engine). A bundle file is a JSON object {"assetName": value, ...}:
// a string value is a TextAsset's text; an object value is a view (see ViewFile.cs) giving a GameObject, or its JSON text for a TextAsset.
// Names match exactly, case-insensitively, or by file name without folder and extension. The first entry is mainAsset.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        readonly Dictionary<string, JsonElement> m_entries = new Dictionary<string, JsonElement>();
        readonly List<string> m_order = new List<string>();
        readonly Dictionary<string, Object> m_loaded = new Dictionary<string, Object>();

        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            try
            {
                var doc = JsonDocument.Parse(binary, new JsonDocumentOptions { AllowTrailingCommas = true });
                if (doc.RootElement.ValueKind != JsonValueKind.Object) return null;
                var b = new AssetBundle();
                foreach (var p in doc.RootElement.EnumerateObject()) { b.m_entries[p.Name] = p.Value.Clone(); b.m_order.Add(p.Name); }
                return b;
            }
            catch (JsonException e) { Debug.LogError("AssetBundle: not a bundle (" + e.Message + ")"); return null; }
        }

        static string Short(string n)
        {
            n = n.Substring(n.Replace('\\', '/').LastIndexOf('/') + 1);
            int dot = n.LastIndexOf('.');
            return dot > 0 ? n.Substring(0, dot) : n;
        }
        string Resolve(string name)
        {
            if (name == null) return null;
            if (m_entries.ContainsKey(name)) return name;
            return m_order.FirstOrDefault(k => string.Equals(k, name, StringComparison.OrdinalIgnoreCase))
                ?? m_order.FirstOrDefault(k => string.Equals(Short(k), Short(name), StringComparison.OrdinalIgnoreCase));
        }

        public bool Contains(string name) { return Resolve(name) != null; }
        public Object mainAsset { get { return m_order.Count == 0 ? null : Load(m_order[0]); } }
        public Object Load(string name) { return Load(name, typeof(Object)); }
        public Object Load(string name, Type type)
        {
            var key = Resolve(name);
            if (key == null) return null;
            type = type ?? typeof(Object);
            var v = m_entries[key];
            bool wantsGo = v.ValueKind == JsonValueKind.Object && (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type));
            var cacheKey = key + (wantsGo ? "|go" : "|text");
            if (!m_loaded.TryGetValue(cacheKey, out var asset))
            {
                if (wantsGo) asset = ViewFile.Build(v, true, Short(key));
                else if (type.IsAssignableFrom(typeof(TextAsset)))
                    asset = new TextAsset(Short(key), Encoding.UTF8.GetBytes(v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText()));
                else return null;
                m_loaded[cacheKey] = asset;
            }
            if (typeof(Component).IsAssignableFrom(type)) return (asset as GameObject)?.GetComponent(type);
            return type.IsInstanceOfType(asset) ? asset : null;
        }
        public T LoadAsset<T>(string name) where T : Object { return Load(name, typeof(T)) as T; }
        public Object LoadAsset(string name, Type type) { return Load(name, type); }
        /// <summary>
        /// Finishes loading before it returns, so the request is complete at once; Unity's request
        /// completes over later frames.
        /// </summary>
        public AssetBundleRequest LoadAsync(string name, Type type)
        {
            var r = new AssetBundleRequest { m_asset = Load(name, type) };
            r.Done();
            return r;
        }
        public AssetBundleRequest LoadAssetAsync(string name, Type type) { return LoadAsync(name, type); }
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) foreach (var o in m_loaded.Values) Engine.DestroyNow(o);
            m_loaded.Clear();
            m_destroyed = true;
        }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        internal Object m_asset;
        public Object asset { get { return m_asset; } }
    }
}
