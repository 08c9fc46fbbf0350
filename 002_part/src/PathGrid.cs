/// <summary>
/// One grid cell for the A* search: its entry weight (zero or less blocks it), cost so far, score,
/// parent, search status and a wall flag for each side.
/// </summary>
[System.Serializable]
public class PathGrid
{
	/// <summary>
	/// Left at the int default of zero.
	/// </summary>
	[System.NonSerialized] public static int NODE_UNTOUCHED;
	[System.NonSerialized] public static int NODE_OPEN = 1;
	[System.NonSerialized] public static int NODE_CLOSE = 2;

	public int m_nWeight;
	public int m_nG;
	public int m_nF;
	public PathPoint m_ptParent;
	public int m_eStatus;
	public bool m_bBlockedNorth;
	public bool m_bBlockedSouth;
	public bool m_bBlockedEast;
	public bool m_bBlockedWest;

	public PathGrid()
	{
		m_nWeight = 0;
		m_nG = 0;
		m_nF = 0;
		m_eStatus = NODE_UNTOUCHED;

		m_bBlockedNorth = false;
		m_bBlockedSouth = false;
		m_bBlockedEast = false;
		m_bBlockedWest = false;
	}
}
