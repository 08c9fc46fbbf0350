/*
 * Graph node that is itself a list of outgoing GraphWebEdge entries, plus traversal state.
 * DistanceTo gives the first matching edge's distance, or infinity when no edge matches.
 */
using UnityEngine;
using UnityScript.Lang;

[System.Serializable]
public class GraphWebNode : Array
{
	public object m_kObject;
	public GraphWebNode m_kPrevNode;
	public float m_nTravel;

	public GraphWebNode(object kObject)
	{
		m_nTravel = Mathf.Infinity;
		m_kObject = kObject;
	}

	public virtual float DistanceTo(GraphWebNode kNode)
	{
		float nDist = Mathf.Infinity;
		foreach (GraphWebEdge kEdge in this)
		{
			if (Equals(kEdge.m_kObject, kNode.m_kObject))
			{
				nDist = kEdge.m_nDistance;
				break;
			}
		}
		return nDist;
	}
}
