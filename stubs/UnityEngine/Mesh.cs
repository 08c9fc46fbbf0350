// Stand-in for the Unity engine's meshes (Mesh, MeshFilter): vertex positions and colours are kept and read
// back; nothing is uploaded or drawn.
using System;

namespace UnityEngine
{
    public sealed partial class Mesh : Object
    {
        [SerializeField] Vector3[] m_vertices = new Vector3[0];
        [SerializeField] Color[] m_colors = new Color[0];
        Bounds m_bounds;

        public Mesh() { }

        public int vertexCount { get { return m_vertices.Length; } }

        /// <summary>A copy of the positions; assigning them also recomputes the bounds.</summary>
        public Vector3[] vertices
        {
            get { return (Vector3[])m_vertices.Clone(); }
            set
            {
                m_vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0];
                if (m_colors.Length != 0 && m_colors.Length != m_vertices.Length) m_colors = new Color[0];
                RecalculateBounds();
            }
        }

        /// <summary>A copy of the per-vertex colours (empty when none were set).</summary>
        public Color[] colors
        {
            get { return (Color[])m_colors.Clone(); }
            set
            {
                if (value != null && value.Length != 0 && value.Length != m_vertices.Length)
                {
                    Debug.LogError("Mesh.colors is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
                    return;
                }
                m_colors = value != null ? (Color[])value.Clone() : new Color[0];
            }
        }

        public Bounds bounds { get { return m_bounds; } set { m_bounds = value; } }

        public void RecalculateBounds()
        {
            if (m_vertices.Length == 0) { m_bounds = default(Bounds); return; }
            var b = new Bounds(m_vertices[0], Vector3.zero);
            foreach (Vector3 v in m_vertices) b.Encapsulate(v);
            m_bounds = b;
        }

        internal Mesh Copy()
        {
            var copy = new Mesh { name = name + " Instance" };
            copy.m_vertices = (Vector3[])m_vertices.Clone();
            copy.m_colors = (Color[])m_colors.Clone();
            copy.m_bounds = m_bounds;
            return copy;
        }
    }

    public partial class MeshFilter : Component
    {
        [SerializeField] Mesh m_sharedMesh;
        bool m_instanced;

        public Mesh sharedMesh { get { return m_sharedMesh; } set { m_sharedMesh = value; m_instanced = false; } }

        /// <summary>This filter's own mesh: the first read copies the shared mesh (or makes an empty one), so
        /// changes stay with this filter.</summary>
        public Mesh mesh
        {
            get
            {
                if (!m_instanced || m_sharedMesh == null)
                {
                    m_sharedMesh = m_sharedMesh != null ? m_sharedMesh.Copy() : new Mesh();
                    m_instanced = true;
                }
                return m_sharedMesh;
            }
            set { m_sharedMesh = value; m_instanced = true; }
        }
    }
}
