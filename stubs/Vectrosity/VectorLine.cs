// Stand-in for the Vectrosity line library (VectorLine): nothing is drawn; a line keeps its points, material, width and visibility, and MakeSpline computes its points for real.
using UnityEngine;

namespace Vectrosity
{
    public enum LineType { Continuous }

    public enum Joins { Weld }

    public class VectorLine
    {
        static Camera s_camera3D;

        readonly string name;
        readonly Vector3[] points3;
        readonly Material material;
        readonly float lineWidth;
        readonly LineType lineType;
        readonly Joins joins;
        float textureScale = 1f;

        /// <summary>Whether the line is shown.</summary>
        public bool active = true;

        public VectorLine(string name, Vector3[] points, Material material, float width, LineType lineType, Joins joins)
        {
            this.name = name;
            points3 = points;
            this.material = material;
            lineWidth = width;
            this.lineType = lineType;
            this.joins = joins;
        }

        /// <summary>The camera 3D lines are drawn for.</summary>
        public static void SetCamera3D(Camera camera) { s_camera3D = camera; }

        /// <summary>Fills the line's points, evenly spaced in the curve's parameter, with a Catmull-Rom spline through the control points.</summary>
        public void MakeSpline(Vector3[] splinePoints)
        {
            int n = splinePoints.Length, count = points3.Length;
            if (n == 0 || count == 0) return;
            int segments = n - 1;
            for (int i = 0; i < count; i++)
            {
                float t = count == 1 || segments == 0 ? 0f : (float)i / (count - 1) * segments;
                int s = Mathf.Min((int)t, Mathf.Max(segments - 1, 0));
                float u = t - s;
                Vector3 p1 = splinePoints[s];
                if (segments == 0) { points3[i] = p1; continue; }
                Vector3 p0 = splinePoints[Mathf.Max(s - 1, 0)];
                Vector3 p2 = splinePoints[s + 1];
                Vector3 p3 = splinePoints[Mathf.Min(s + 2, n - 1)];
                float u2 = u * u, u3 = u2 * u;
                points3[i] = 0.5f * (2f * p1 + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * u2 + (3f * p1 - p0 - 3f * p2 + p3) * u3);
            }
        }

        public void SetTextureScale(float scale) { textureScale = scale; }

        public void Draw3D() { }
    }
}
