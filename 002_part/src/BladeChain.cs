/*
 * Draws a Vectrosity spline each frame from the anchor transform to this object, bending through
 * where this object was on the previous frame, so the line trails behind its movement. Enabling or
 * disabling the component shows or hides the line.
 */
using UnityEngine;
using Vectrosity;

[System.Serializable]
public class BladeChain : MonoBehaviour
{
    public Material material;
    public float lineWidth;

    public Transform anchor;

    protected VectorLine m_kVectorLine;
    protected bool m_bRender;
    
    /// <summary>
    /// Spline control points: [0] is the anchor, [1] is this object's position one frame earlier,
    /// and [2] is its current position.
    /// </summary>
    protected Vector3[] m_kSplinePoints;
    
    public BladeChain()
    {
        lineWidth = 1.0f;
        m_kSplinePoints = new Vector3[3];
    }

    public virtual void Start()
    {
        m_kVectorLine = new VectorLine(this.GetType().ToString(), new Vector3[40], material, lineWidth, LineType.Continuous, Joins.Weld);

        // OnEnable runs before Start, while the line does not exist yet, so the flag it stored is
        // applied here.
        SetRender(m_bRender);
    }

    protected virtual void OnEnable()
    {
        SetRender(true);
    }
    
    protected virtual void OnDisable()
    {
        SetRender(false);
    }

    public virtual void SetRender(bool bRender)
    {
        m_bRender = bRender;

        if(m_kVectorLine != null)
        {
            m_kVectorLine.active = bRender;

            if(bRender)
            {
                // Both trailing points are put on the current position so the first drawn curve
                // does not bend toward a stale position from before the line was hidden.
                m_kSplinePoints[0] = anchor.position;
                m_kSplinePoints[1] = transform.position;
                m_kSplinePoints[2] = transform.position;
            }
        }
    }
    
    public virtual void LateUpdate()
    {
        m_kSplinePoints[0] = anchor.position;

        // Last frame's position shifts into the middle point before the current one is written.
        m_kSplinePoints[1] = m_kSplinePoints[2];

        m_kSplinePoints[2] = transform.position;

        m_kVectorLine.MakeSpline(m_kSplinePoints);
        m_kVectorLine.SetTextureScale(1);
        m_kVectorLine.Draw3D();
    }
}
