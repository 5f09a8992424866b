// Stand-in for UnityEngine.Shader (Unity engine): one named instance per shader name.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
        int m_renderQueue;

        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            Shader s;
            if (!s_shaders.TryGetValue(name, out s) || s == null)
            {
                // Blended shaders draw in the Transparent queue (3000), others in Geometry (2000).
                bool transparent = name.Contains("Transparent") || name.Contains("Particles") || name.Contains("Additive")
                    || name.Contains("Premultiplied") || name.Contains("Fade") || name.Contains("Mask");
                s = new Shader { name = name, m_renderQueue = transparent ? 3000 : 2000 };
                s_shaders[name] = s;
            }
            return s;
        }

        public int renderQueue => m_renderQueue;
        public bool isSupported => true;
    }
}
