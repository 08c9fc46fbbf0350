/*
 * Priority queue for the grid search, kept sorted by descending F so that pop takes the point with
 * the lowest F.
 */
using UnityEngine;
using UnityScript.Lang;

[System.Serializable]
public class PathQueue : Array
{
	protected PathGridMap m_kPathGridMap;

	public PathQueue(PathGridMap kPathGridMap) { m_kPathGridMap = kPathGridMap; }

	/// <summary>
	/// A binary search finds the first entry whose F is not above the new one. Inserting there puts
	/// the new point ahead of entries with equal F, so ties pop oldest first.
	/// </summary>
	public virtual void PushPath(PathPoint pt)
	{
		int nLow = 0;
		int nHigh = length;

		while (nLow < nHigh)
		{
			int nMid = (nLow + nHigh) / 2;
			if (ComparePath(pt, this[nMid] as PathPoint))
			{
				nLow = nMid + 1;
			}
			else
			{
				nHigh = nMid;
			}
		}

		splice(nLow, 0, new object[] { pt });
	}

	public virtual PathPoint PopPath() { PathPoint pt = pop() as PathPoint; return pt; }
	public virtual bool IsEmpty() { return length == 0; }

	protected virtual bool ComparePath(PathPoint pt1, PathPoint pt2)
	{
		return m_kPathGridMap.GetPathGridPathPoint(pt1).m_nF
			 < m_kPathGridMap.GetPathGridPathPoint(pt2).m_nF;
	}
}
