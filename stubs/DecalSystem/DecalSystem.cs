// Stand-in for the Edelweiss decal system (DS_Decals, DecalsMesh, DecalProjector, DecalsMeshCutter, DecalsMeshRenderer): nothing is cut or drawn; a decals mesh keeps its projectors, each receiving surface gives the active projector a quad of four vertices spanning its box, and the renderer's mesh holds those vertices with one colour each.
using System.Collections.Generic;
using UnityEngine;

namespace Edelweiss.DecalSystem
{
    /// <summary>The base of DS_Decals. Callers read m_DecalsMeshRenderers by reflection, so the field keeps that name and stays on this class.</summary>
    public class DecalsBase : MonoBehaviour
    {
        private List<DecalsMeshRenderer> m_DecalsMeshRenderers = new List<DecalsMeshRenderer>();
        private Transform m_CachedTransform;

        public Transform CachedTransform
        {
            get
            {
                if (m_CachedTransform == null) m_CachedTransform = transform;
                return m_CachedTransform;
            }
        }

        /// <summary>Rebuilds the renderer from the mesh: one child renderer whose mesh gets the vertices, each coloured white.</summary>
        public void UpdateDecalsMeshes(DecalsMesh decalsMesh)
        {
            if (m_DecalsMeshRenderers.Count == 0)
            {
                GameObject child = new GameObject("Decals Mesh Renderer");
                child.transform.parent = CachedTransform;
                m_DecalsMeshRenderers.Add(child.AddComponent<DecalsMeshRenderer>());
            }

            Vector3[] vertices = decalsMesh.Vertices.ToArray();
            Color[] colors = new Color[vertices.Length];
            for (int i = 0; i < vertices.Length; i++)
            {
                vertices[i] = CachedTransform.InverseTransformPoint(vertices[i]);
                colors[i] = Color.white;
            }
            Mesh mesh = m_DecalsMeshRenderers[0].MeshFilter.mesh;
            mesh.vertices = vertices;
            mesh.colors = colors;
        }
    }

    public class DS_Decals : DecalsBase
    {
        /// <summary>The decal images of the atlas; callers cycle through them.</summary>
        public Rect[] uvRectangles = { new Rect(0f, 0f, 1f, 1f) };
    }

    public class DecalsMeshRenderer : MonoBehaviour
    {
        public MeshFilter MeshFilter
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                if (filter == null) filter = gameObject.AddComponent<MeshFilter>();
                return filter;
            }
        }
    }

    public class DecalProjector
    {
        private readonly Vector3 m_Position, m_Scale;
        private readonly Quaternion m_Rotation;
        private readonly float m_CullingAngle, m_MeshOffset;
        private readonly int m_UV1RectangleIndex, m_UV2RectangleIndex;

        public DecalProjector(Vector3 position, Quaternion rotation, Vector3 scale, float cullingAngle, float meshOffset, int uv1RectangleIndex, int uv2RectangleIndex)
        {
            m_Position = position;
            m_Rotation = rotation;
            m_Scale = scale;
            m_CullingAngle = cullingAngle;
            m_MeshOffset = meshOffset;
            m_UV1RectangleIndex = uv1RectangleIndex;
            m_UV2RectangleIndex = uv2RectangleIndex;
        }

        /// <summary>The projector's vertices in the decals mesh run from the lower to the upper index; upper is lower - 1 while it has none.</summary>
        public int DecalsMeshLowerVertexIndex { get; internal set; }
        public int DecalsMeshUpperVertexIndex { get; internal set; }

        internal int VertexCount { get { return DecalsMeshUpperVertexIndex - DecalsMeshLowerVertexIndex + 1; } }

        /// <summary>The four corners of the box's middle section across its local y axis, in world space.</summary>
        internal Vector3 Offset { get { return m_Rotation * new Vector3(0f, m_MeshOffset, 0f); } }

        internal Vector3[] Quad()
        {
            Vector3 x = m_Rotation * new Vector3(m_Scale.x * 0.5f, 0f, 0f), z = m_Rotation * new Vector3(0f, 0f, m_Scale.z * 0.5f);
            return new[] { m_Position - x - z, m_Position + x - z, m_Position + x + z, m_Position - x + z };
        }
    }

    public class DecalsMesh
    {
        private readonly DS_Decals m_Decals;
        private readonly List<DecalProjector> m_Projectors = new List<DecalProjector>();

        /// <summary>World-space vertices, each projector's in one run.</summary>
        internal readonly List<Vector3> Vertices = new List<Vector3>();

        private int VertexCount { get { return Vertices.Count; } }

        public DecalsMesh(DS_Decals decals) { m_Decals = decals; }

        /// <summary>The added projector becomes the active one, which receives the geometry added next.</summary>
        public void AddProjector(DecalProjector projector)
        {
            projector.DecalsMeshLowerVertexIndex = VertexCount;
            projector.DecalsMeshUpperVertexIndex = VertexCount - 1;
            m_Projectors.Add(projector);
        }

        /// <summary>Drops the projector's vertices; the later projectors' indices move down.</summary>
        public void RemoveProjector(DecalProjector projector)
        {
            int index = m_Projectors.IndexOf(projector);
            if (index < 0) return;
            int count = projector.VertexCount;
            m_Projectors.RemoveAt(index);
            Vertices.RemoveRange(projector.DecalsMeshLowerVertexIndex, count);
            for (int i = index; i < m_Projectors.Count; i++)
            {
                m_Projectors[i].DecalsMeshLowerVertexIndex -= count;
                m_Projectors[i].DecalsMeshUpperVertexIndex -= count;
            }
        }

        public void Add(Terrain terrain, Matrix4x4 worldToTerrainMatrix) { AddQuad(); }

        public void Add(Mesh mesh, Matrix4x4 worldToMeshMatrix, Matrix4x4 meshToWorldMatrix) { AddQuad(); }

        /// <summary>Lifts the active projector's vertices by its mesh offset along its local y axis.</summary>
        public void OffsetActiveProjectorVertices()
        {
            if (m_Projectors.Count == 0) return;
            DecalProjector active = m_Projectors[m_Projectors.Count - 1];
            for (int i = active.DecalsMeshLowerVertexIndex; i <= active.DecalsMeshUpperVertexIndex; i++) Vertices[i] += active.Offset;
        }

        private void AddQuad()
        {
            if (m_Projectors.Count == 0) return;
            DecalProjector active = m_Projectors[m_Projectors.Count - 1];
            Vertices.AddRange(active.Quad());
            active.DecalsMeshUpperVertexIndex += 4;
        }
    }

    public class DecalsMeshCutter
    {
        /// <summary>The quads already lie inside their projectors' boxes, so there is nothing to cut.</summary>
        public void CutDecalsPlanes(DecalsMesh decalsMesh) { }
    }
}
