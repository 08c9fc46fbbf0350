/*
 * Runs an A* search over a rectangular grid of PathGrid cells, where each cell's weight is the
 * cost of entering it and per-side wall flags block moves. Init must be called first, because
 * every other member reads the cell array it allocates. BuildPath stores its search state and
 * parent links in the cells, and FindPath follows those links back to build the route. Weights and
 * walls persist across searches; ClearStatus resets only the search state.
 */
using System.IO;
using UnityEngine;
using UnityScript.Lang;

[System.Serializable]
public class PathGridMap
{
	[System.NonSerialized] protected static int s_nHEstimate = 2;	// Heuristic Estimate is manhattan distance * s_nHEstimate

	/// <summary>
	/// The first four entries are cardinal, so limiting the loop to four directions leaves out the
	/// diagonals.
	/// </summary>
	[System.NonSerialized] protected static int[][] s_kDirectionArray // Cardinal and diagonal directions.  Contains (x,y)
	 = new int[][] {
		new int[] {0,1},
		new int[] {1,0},
		new int[] {0,-1},
		new int[] {-1,0},
		new int[] {1,1},
		new int[] {1,-1},
		new int[] {-1,-1},
		new int[] {-1,1} };

	protected PathGrid[,] m_kMap; // 2d Map of Path Nodes
	protected bool m_bDiagonalsAllowed;
	protected bool m_bOutputNextFindPath;

	public PathGridMap()
	{
	}

	public virtual void Init(uint nWidth, uint nHeight)
	{
		m_kMap = (PathGrid[,])System.Array.CreateInstance(typeof(PathGrid), (int)nWidth, (int)nHeight);
		for (int i = 0; i < (int)nWidth; ++i)
		{
			for (int j = 0; j < (int)nHeight; ++j)
			{
				m_kMap[i, j] = new PathGrid();
			}
		}
	}

	public virtual void ResetWeight(int nWeight)
	{
		for (int i = 0; i < width; ++i)
		{
			for (int j = 0; j < height; ++j)
			{
				GetPathGrid((uint)i, (uint)j).m_nWeight = nWeight;
			}
		}
	}

	public virtual void ResetWeight() { ResetWeight(0); }

	public virtual PathGrid GetPathGridPathPoint(PathPoint pt) { return m_kMap[pt.x, pt.y]; }
	public virtual PathGrid GetPathGrid(uint nX, uint nY) { return m_kMap[nX, nY]; }

	public virtual uint width
	{
		get { return (uint)m_kMap.GetLength(0); }
	}

	public virtual uint height
	{
		get { return (uint)m_kMap.GetLength(1); }
	}

	public virtual bool Contains(int nX, int nY)
	{
		// Because width and height are uint, C# compares these as long values, so a negative
		// coordinate fails the test instead of wrapping.
		return nX >= 0 && nX < width && nY >= 0 && nY < height;
	}

	public virtual bool ContainsPathPoint(PathPoint pt) { return Contains(pt.x, pt.y); }

	public virtual PathPoint GetTileGridDim() { return new PathPoint((int)width, (int)height); }

	public virtual void AllowDiagonals(bool bAllow) { m_bDiagonalsAllowed = bAllow; }
	public virtual void OutputNextFindPath() { m_bOutputNextFindPath = true; }

	public virtual void SetWeight(uint nX, uint nY, int nWeight) { GetPathGrid(nX, nY).m_nWeight = nWeight; }

	/// <summary>
	/// Sets or clears the wall on the side of pt1 that faces pt2, with north as increasing y. The
	/// flags on pt2 are untouched, so a wall that blocks both ways needs a second call with the
	/// points swapped.
	/// </summary>
	public virtual void UpdateWallConnections(PathPoint pt1, PathPoint pt2, bool bAddBlocker)
	{
		if (ContainsPathPoint(pt1))
		{
			PathGrid kPathGrid = GetPathGridPathPoint(pt1);
			if (pt1.y < pt2.y)
				kPathGrid.m_bBlockedNorth = bAddBlocker;
			if (pt1.y > pt2.y)
				kPathGrid.m_bBlockedSouth = bAddBlocker;
			if (pt1.x < pt2.x)
				kPathGrid.m_bBlockedEast = bAddBlocker;
			if (pt1.x > pt2.x)
				kPathGrid.m_bBlockedWest = bAddBlocker;
		}
	}

	/// <summary>
	/// True when both orthogonal cells beside a diagonal step are passable; pt plus each direction
	/// component must lie inside the map.
	/// </summary>
	public virtual bool CheckDiagonalWeights(PathPoint pt, PathPoint ptDir)
	{
		PathGrid kPathGridX = GetPathGrid((uint)(pt.x + ptDir.x), (uint)pt.y);
		PathGrid kPathGridY = GetPathGrid((uint)pt.x, (uint)(pt.y + ptDir.y));

		return kPathGridX.m_nWeight > 0 && kPathGridY.m_nWeight > 0;
	}

	/// <summary>
	/// Checks only the walls of the cell being left. A diagonal step needs both its vertical and
	/// its horizontal side open.
	/// </summary>
	public virtual bool IsAccessible(PathPoint pt, int nDirX, int nDirY)
	{
		bool bX = true;
		bool bY = true;

		PathGrid kPathGrid = GetPathGridPathPoint(pt);

		if (nDirY > 0)
			bY = !kPathGrid.m_bBlockedNorth;
		else if (nDirY < 0)
			bY = !kPathGrid.m_bBlockedSouth;

		if (nDirX > 0)
			bX = !kPathGrid.m_bBlockedEast;
		else if (nDirX < 0)
			bX = !kPathGrid.m_bBlockedWest;

		return bX && bY;
	}

	protected virtual void ClearStatus()
	{
		for (int i = 0; i < width; ++i)
		{
			for (int j = 0; j < height; ++j)
			{
				PathGrid kPathGrid = GetPathGrid((uint)i, (uint)j) as PathGrid;
				kPathGrid.m_nG = 0;
				kPathGrid.m_nF = 0;
				kPathGrid.m_eStatus = PathGrid.NODE_UNTOUCHED;
			}
		}
	}

	public virtual PathPoint BuildPath(PathPoint ptStart, PathPoint ptEnd)
	{
		float nHeuristicEstimateTotal = Mathf.Infinity;

		// ptLast tracks the reached cell with the lowest heuristic. When the target cannot be
		// reached, the caller still gets the closest cell found, or the start if nothing was
		// reached.
		PathPoint ptLast = ptStart;

		ClearStatus();
		PathGrid kStartNode = GetPathGridPathPoint(ptStart);
		kStartNode.m_nG = 0;
		kStartNode.m_nF = s_nHEstimate;
		// A start cell that is its own parent marks the end of the chain that FindPath walks.
		kStartNode.m_ptParent = new PathPoint(ptStart);
		kStartNode.m_eStatus = PathGrid.NODE_OPEN;

		int nDirections = m_bDiagonalsAllowed ? 8 : 4;
		// The infinite starting value exceeds int.MaxValue, so the best estimate starts at
		// int.MaxValue and the first scored neighbour always beats it.
		int nHeuristicEstimateLast = nHeuristicEstimateTotal > int.MaxValue ? int.MaxValue : (int)nHeuristicEstimateTotal;
		PathQueue kOpenList = new PathQueue(this);
		kOpenList.PushPath(new PathPoint(ptStart));
		while (!kOpenList.IsEmpty())
		{
			PathPoint ptExplore = kOpenList.PopPath();
			PathGrid kExploreNode = GetPathGridPathPoint(ptExplore);
			// A cell is pushed again whenever its cost improves, so older queue entries for a cell
			// that is already closed are skipped here.
			if (kExploreNode.m_eStatus == PathGrid.NODE_CLOSE)
				continue;

			if (ptExplore == ptEnd)
			{
				ptLast = ptEnd;
				break;
			}

			for (int nIndex = 0; nIndex < nDirections; nIndex++)
			{
				PathPoint ptNeighbor = new PathPoint(ptExplore.x + s_kDirectionArray[nIndex][0], ptExplore.y + s_kDirectionArray[nIndex][1]);
				if (!ContainsPathPoint(ptNeighbor))
					continue;

				PathGrid kNeighborNode = GetPathGridPathPoint(ptNeighbor);
				if (kNeighborNode.m_eStatus == PathGrid.NODE_CLOSE
				|| kNeighborNode.m_nWeight <= 0
				|| !IsAccessible(ptExplore, s_kDirectionArray[nIndex][0], s_kDirectionArray[nIndex][1]))
					continue;

				// The cost of a step is the weight of the cell being entered: a G of 5 stepping
				// into a weight-3 cell gives 8.
				int nGNew = kExploreNode.m_nG + kNeighborNode.m_nWeight;
				if (kNeighborNode.m_eStatus == PathGrid.NODE_UNTOUCHED
				|| kNeighborNode.m_nG > nGNew)
				{
					kNeighborNode.m_ptParent = new PathPoint(ptExplore);
					kNeighborNode.m_nG = nGNew;
					// Manhattan distance scaled by s_nHEstimate: a neighbour at (3,4) with the
					// target at (0,0) scores 2*(3+4)=14, and the target itself scores 0.
					int nHeuristicEstimateCurrent = s_nHEstimate * (Mathf.Abs(ptNeighbor.x - ptEnd.x) + Mathf.Abs(ptNeighbor.y - ptEnd.y));
					if (nHeuristicEstimateCurrent < nHeuristicEstimateLast)
					{
						ptLast = new PathPoint(ptNeighbor);
						nHeuristicEstimateLast = nHeuristicEstimateCurrent;
					}
					kNeighborNode.m_nF = nGNew + nHeuristicEstimateCurrent;
					kNeighborNode.m_eStatus = PathGrid.NODE_OPEN;
					kOpenList.PushPath(new PathPoint(ptNeighbor));
				}
			}

			kExploreNode.m_eStatus = PathGrid.NODE_CLOSE;
		}

		return ptLast;
	}

	public virtual void FindPath(PathPoint ptStart, PathPoint ptEnd, Array kPathArray)
	{
		PathPoint ptCur = BuildPath(ptStart, ptEnd);

		// Empties the output array, fills it from ptLast back to the start, and then reverses it,
		// so it runs from the start to the last reached cell inclusive.
		kPathArray.length = 0;
		PathGrid kNode = GetPathGridPathPoint(ptCur);
		PathPoint ptParent = kNode.m_ptParent;
		while (!(ptCur.x == ptParent.x && ptCur.y == ptParent.y))
		{
			kPathArray.push(new PathPoint(ptCur));
			ptCur = new PathPoint(kNode.m_ptParent);
			kNode = GetPathGridPathPoint(kNode.m_ptParent);
			ptParent = kNode.m_ptParent;
		}

		kPathArray.push(new PathPoint(ptCur));
		kPathArray.reverse();
	}
}
