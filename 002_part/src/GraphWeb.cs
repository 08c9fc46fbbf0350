/*
 * Stores a weighted graph as a table from each object to its GraphWebNode and finds shortest
 * routes with Dijkstra's algorithm. AddConnection creates nodes when an object first appears and
 * appends edges. BuildTraversalArray resets every node's travel cost and predecessor, sets the
 * start to zero, and lets CalcTraversal settle all nodes by repeatedly taking the cheapest
 * remaining one. It then follows predecessor links back from the target. Travel costs and
 * predecessors live on the nodes, so each traversal overwrites the previous one.
 */
using System.Collections;
using UnityEngine;
using UnityScript.Lang;
using CyvoRa;

[System.Serializable]
public class GraphWeb : Hashtable
{
	public GraphWeb()
	{
	}

	public virtual void AddConnection(object kObject1, object kObject2, float nDistance, bool bOneWay)
	{
		if (this[kObject1] == null) this[kObject1] = new GraphWebNode(kObject1);
		if (this[kObject2] == null) this[kObject2] = new GraphWebNode(kObject2);

		(this[kObject1] as GraphWebNode).push(new GraphWebEdge(kObject2, nDistance));
		if (!bOneWay) (this[kObject2] as GraphWebNode).push(new GraphWebEdge(kObject1, nDistance));
	}

	protected virtual void ResetAll()
	{
		foreach (GraphWebNode kNode in Values)
		{
			kNode.m_kPrevNode = null;
			kNode.m_nTravel = Mathf.Infinity;
		}
	}

	public virtual Array BuildTraversalArray(object kObject1, object kObject2)
	{
		Array kArray = new Array();

		ResetAll();
		(this[kObject1] as GraphWebNode).m_nTravel = 0;
		CalcTraversal();

		// Walks predecessor links from the target back to the start, then reverses them. An
		// unknown target gives an empty array, and an unreachable target keeps a null predecessor,
		// so the array holds only the target.
		for (GraphWebNode kNode = this[kObject2] as GraphWebNode;
			kNode != null;
			kNode = kNode.m_kPrevNode)
		{
			kArray.push(kNode.m_kObject);
		}
		kArray.reverse();

		return kArray;
	}

	protected virtual void CalcTraversal()
	{
		Array kArray = new Array();
		foreach (GraphWebNode kNode in Values)
		{
			kArray.push(kNode);
		}

		while (kArray.length > 0)
		{
			GraphWebNode kSmallest = ExtractSmallest(kArray);
			Array kAdjacent = AdjacentRemainingNodes(kSmallest, kArray);

			foreach (GraphWebNode kAdjacentNode in kAdjacent)
			{
				// Nodes not yet reached carry infinite travel, and infinity plus any distance is
				// not smaller than infinity, so they update nothing.
				float nTravel = kSmallest.DistanceTo(kAdjacentNode) + kSmallest.m_nTravel;
				if (nTravel < kAdjacentNode.m_nTravel)
				{
					kAdjacentNode.m_nTravel = nTravel;
					kAdjacentNode.m_kPrevNode = kSmallest;
				}
			}
		}
	}

	protected virtual GraphWebNode ExtractSmallest(Array kArray)
	{
		GraphWebNode kSmallest = kArray[0] as GraphWebNode;
		int nSmallestLength = 0;

		for (int i = 1; i < kArray.length; ++i)
		{
			GraphWebNode kNode = kArray[i] as GraphWebNode;
			if (kNode.m_nTravel < kSmallest.m_nTravel)
			{
				kSmallest = kNode;
				nSmallestLength = i;
			}
		}

		kArray.splice(nSmallestLength, 1);
		return kSmallest;
	}

	protected virtual Array AdjacentRemainingNodes(GraphWebNode kNode, Array kArray)
	{
		Array kReturn = new Array();
		foreach (GraphWebEdge kEdge in kNode)
		{
			GraphWebNode kAdjNode = this[kEdge.m_kObject] as GraphWebNode;
			if (ArrayUtils.IndexOf(kArray, kAdjNode) != -1)
				kReturn.push(kAdjNode);
		}
		return kReturn;
	}
}
