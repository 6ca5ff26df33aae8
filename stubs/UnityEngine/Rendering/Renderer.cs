// Stand-in for UnityEngine.Renderer, MeshRenderer and SkinnedMeshRenderer (the engine is not available here; nothing is drawn).
using System;

namespace UnityEngine
{
    /// <summary>
    /// Holds its materials and enabled flag. Its bounds are an empty box at the transform's position.
    /// </summary>
    public class Renderer : Component
    {
        bool m_Enabled = true;
        Material[] m_Materials = new Material[0];

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        public Bounds bounds
        {
            get { return new Bounds(transform.position, Vector3.zero); }
        }

        public Material material
        {
            get { return m_Materials != null && m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                if (m_Materials == null || m_Materials.Length == 0)
                {
                    m_Materials = new Material[1];
                }
                m_Materials[0] = value;
            }
        }

        /// <summary>
        /// A copy of the array; the materials themselves are shared.
        /// </summary>
        public Material[] materials
        {
            get { return m_Materials != null ? (Material[])m_Materials.Clone() : new Material[0]; }
            set { m_Materials = value != null ? (Material[])value.Clone() : new Material[0]; }
        }

        public Material[] sharedMaterials
        {
            get { return materials; }
            set { materials = value; }
        }
    }

    /// <summary>
    /// A renderer for a static mesh.
    /// </summary>
    public class MeshRenderer : Renderer
    {
    }

    /// <summary>
    /// A renderer for a skinned mesh.
    /// </summary>
    public class SkinnedMeshRenderer : Renderer
    {
    }
}
