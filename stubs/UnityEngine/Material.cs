// Stand-in for UnityEngine.Material (Unity engine): shader plus a property dictionary (colours, floats, vectors, textures).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly Dictionary<string, object> m_props = new Dictionary<string, object>();
        int m_renderQueue = -1;

        public Material() { }
        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            CopyPropertiesFromMaterial(source);
        }

        public Shader shader { get; set; }

        // -1 means "use the shader's queue".
        public int renderQueue
        {
            get { return m_renderQueue >= 0 ? m_renderQueue : (shader != null ? shader.renderQueue : 2000); }
            set { m_renderQueue = value; }
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

        T Get<T>(string name, T def) { object v; return m_props.TryGetValue(name, out v) && v is T t ? t : def; }

        public void SetColor(string name, Color value) { m_props[name] = value; }
        public Color GetColor(string name) => Get(name, Color.white);
        public void SetFloat(string name, float value) { m_props[name] = value; }
        public float GetFloat(string name) => Get(name, 0f);
        public void SetInt(string name, int value) { m_props[name] = (float)value; }
        public int GetInt(string name) => (int)GetFloat(name);
        public void SetVector(string name, Vector4 value) { m_props[name] = value; }
        public void SetTexture(string name, Texture value) { m_props[name] = value; }
        public Texture GetTexture(string name) => Get<Texture>(name, null);
        public void SetTextureOffset(string name, Vector2 value) { m_props[name + "_ST.offset"] = value; }
        public Vector2 GetTextureOffset(string name) => Get(name + "_ST.offset", Vector2.zero);
        public void SetTextureScale(string name, Vector2 value) { m_props[name + "_ST.scale"] = value; }
        public Vector2 GetTextureScale(string name) => Get(name + "_ST.scale", Vector2.one);

        public void CopyPropertiesFromMaterial(Material source)
        {
            foreach (var kv in source.m_props) m_props[kv.Key] = kv.Value;
            m_renderQueue = source.m_renderQueue;
        }
    }
}
