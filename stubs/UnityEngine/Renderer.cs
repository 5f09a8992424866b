// Stand-in for UnityEngine.Renderer (Unity engine): enabled flag, materials (instanced on first .material access), bounds; draws nothing.
namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled = true;
        Material[] m_sharedMaterials = new Material[0];
        [System.NonSerialized] bool m_instanced;

        /// <summary>
        /// Unity reports isVisible only while some camera sees the renderer. Here it is true
        /// whenever the renderer is enabled and its object is active in the hierarchy.
        /// </summary>
        public bool isVisible => enabled && gameObject != null && gameObject.activeInHierarchy;

        // No geometry: an empty box at the renderer's position.
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        public Material sharedMaterial
        {
            get { return m_sharedMaterials.Length > 0 ? m_sharedMaterials[0] : null; }
            set { if (m_sharedMaterials.Length == 0) m_sharedMaterials = new Material[1]; m_sharedMaterials[0] = value; m_instanced = false; }
        }
        public Material[] sharedMaterials
        {
            get { return (Material[])m_sharedMaterials.Clone(); }
            set { m_sharedMaterials = value != null ? (Material[])value.Clone() : new Material[0]; m_instanced = false; }
        }
        public Material material
        {
            get { Instance(); return m_sharedMaterials[0]; }
            set { sharedMaterial = value; m_instanced = true; }
        }
        public Material[] materials
        {
            get { Instance(); return (Material[])m_sharedMaterials.Clone(); }
            set { sharedMaterials = value; m_instanced = true; }
        }

        // Reading .material gives this renderer its own copies, as Unity does.
        void Instance()
        {
            if (m_sharedMaterials.Length == 0) m_sharedMaterials = new[] { new Material(Shader.Find("Standard")) { name = "Default-Material" } };
            if (m_instanced) return;
            for (int i = 0; i < m_sharedMaterials.Length; i++)
                if (m_sharedMaterials[i] != null)
                    m_sharedMaterials[i] = new Material(m_sharedMaterials[i]) { name = m_sharedMaterials[i].name + " (Instance)" };
            m_instanced = true;
        }
    }
}
