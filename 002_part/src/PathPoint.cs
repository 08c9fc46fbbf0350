/// <summary>
/// Mutable integer grid coordinate; the third constructor copies another point.
/// </summary>
[System.Serializable]
public class PathPoint
{
	public int x;
	public int y;

	public PathPoint()
	{
	}

	public PathPoint(int nX, int nY)
	{
		x = nX;
		y = nY;
	}

	public PathPoint(PathPoint pt)
	{
		x = pt.x;
		y = pt.y;
	}
}
