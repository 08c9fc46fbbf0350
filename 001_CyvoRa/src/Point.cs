/*
 * Mutable integer x, y pair; the copy constructor makes an independent duplicate.
 */
using UnityEngine;

public class Point
{
	public	int	x;	
	public	int	y;	
	
	public	Point(int nX = 0, int nY = 0)
	{
		x = nX;
		y = nY;
	}
	
	public	Point(Point pt)
	{
		x = pt.x;
		y = pt.y;
	}
}
