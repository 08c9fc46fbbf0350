/// <summary>
/// Holds one directed edge: its target object and distance.
/// </summary>
[System.Serializable]
public class GraphWebEdge
{
	public object m_kObject;
	public float m_nDistance;

	public GraphWebEdge(object kObject, float nDistance)
	{
		m_kObject = kObject;
		m_nDistance = nDistance;
	}
}
