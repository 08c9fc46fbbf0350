// Stand-in for the Unity engine's line renderer (UnityEngine.LineRenderer): the vertices and widths are kept;
// nothing is drawn.
using System;

namespace UnityEngine
{
    public partial class LineRenderer : Renderer
    {
        [SerializeField] Vector3[] m_positions = new Vector3[0];
        public bool useWorldSpace = true;
        public float startWidth = 1f, endWidth = 1f;

        public void SetVertexCount(int count) { Array.Resize(ref m_positions, Math.Max(0, count)); }
        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_positions.Length) { Debug.LogError("LineRenderer.SetPosition index out of bounds!"); return; }
            m_positions[index] = position;
        }
        public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
    }
}
