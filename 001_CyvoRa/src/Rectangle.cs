using UnityEngine;

/// <summary>
/// Height is bottom minus top, so top is expected to hold the smaller y.
/// </summary>
public class Rectangle
{
	public int left;
	public int right;
	public int top;
	public int bottom;
	
	public  Rectangle(int nLeft = 0, int nTop = 0, int nRight = 0, int nBottom = 0)
	{
		left   = nLeft;
		right  = nRight;
		top    = nTop;
		bottom = nBottom;
	} 

	public Rectangle(Rectangle rc)
	{
		left   = rc.left;
		right  = rc.right;
		top    = rc.top;
		bottom = rc.bottom;
	}
	
	// Get the width of the rectangle.
	public int width
	{
		get
		{
			return (right - left);
		}
	}
	
	// Get the height of the rectangle.
	public int height
	{
		get
		{
			return (bottom - top);
		}
	}
	
	// Get the point that represents the center of this rectangle.
	public Point center
	{
		get
		{
			// Integer division truncates, e.g. left 0 and right 5 give a center x of 2.
			return new Point((right + left) / 2, (bottom + top) / 2);
		}
	}
	
	// Test whether the rectangle is empty.
	public bool empty
	{
		get
		{
			// Only a zero width or height counts; an inverted rectangle with negative size is not
			// empty.
			return (left == right || top == bottom);
		}
	}
	
	// Clear the rectangle.
	public void Clear()
	{
		left   = 0;
		right  = 0;
		top    = 0;
		bottom = 0;
	}
	
	// Set the current rectangle to the settings of the given one.
	public void Set(Rectangle rc)
	{
		left   = rc.left;
		right  = rc.right;
		top    = rc.top;
		bottom = rc.bottom;
	}
	
	// Union with the given rectangle such that the resulting rectangle would enclosures both.
	public void Union(Rectangle rc)
	{
		// A null argument leaves this rectangle unchanged.
		if (rc != null)
		{
			// An empty rectangle still widens the result, e.g. (0,0,0,0) with (5,5,10,10) gives
			// (0,0,10,10).
			left	= left   < rc.left   ? left   : rc.left;
			right	= right  > rc.right  ? right  : rc.right;
			top		= top    < rc.top    ? top    : rc.top;
			bottom	= bottom > rc.bottom ? bottom : rc.bottom;
		}
	}
	
	// Returns an offset version of this rectangle.
	public static Rectangle Offset(Rectangle rc, Point pt)
	{
		// Works on a copy so the given rectangle is never modified.
		Rectangle rNew = new Rectangle(rc.left, rc.top, rc.right, rc.bottom);
		rNew.left   += pt.x;
		rNew.right  += pt.x;
		rNew.top    += pt.y;
		rNew.bottom += pt.y;
		
		return rNew;
	}
	
	// Union with rectangle and return the resulting rectangle.
	public static Rectangle Union(Rectangle rc1, Rectangle rc2)
	{
		// One argument may be null and the other is copied; with both null the last branch throws
		// a NullReferenceException.
		Rectangle rNew = new Rectangle(0, 0, 0, 0);
		
		if (rc1 != null && rc2 != null)
		{
			rNew.left   = rc1.left   < rc2.left   ? rc1.left   : rc2.left;
			rNew.right  = rc1.right  > rc2.right  ? rc1.right  : rc2.right;
			rNew.top    = rc1.top    < rc2.top    ? rc1.top    : rc2.top;
			rNew.bottom = rc1.bottom > rc2.bottom ? rc1.bottom : rc2.bottom;
		}
		else if (rc1 != null)
		{
			rNew.left   = rc1.left;
			rNew.right  = rc1.right;
			rNew.top    = rc1.top;
			rNew.bottom = rc1.bottom;
		}
		else
		{
			rNew.left   = rc2.left;
			rNew.right  = rc2.right;
			rNew.top    = rc2.top;
			rNew.bottom = rc2.bottom;
		}
			
		return rNew;
	}

	// Intersect with rectangle using and return the resulting rectangle.
	public static Rectangle Intersect(Rectangle rc1, Rectangle rc2)
	{
		// A null argument returns a copy of the other rectangle rather than an empty one.
		Rectangle rNew = new Rectangle(0, 0, 0, 0);
			
		if (rc1 != null && rc2 != null)
		{
			// Disjoint rectangles give left above right, a negative width that the empty property
			// does not report.
			rNew.left   = rc1.left   > rc2.left   ? rc1.left   : rc2.left;
			rNew.right  = rc1.right  < rc2.right  ? rc1.right  : rc2.right;
			rNew.top    = rc1.top    > rc2.top    ? rc1.top    : rc2.top;
			rNew.bottom = rc1.bottom < rc2.bottom ? rc1.bottom : rc2.bottom;
		}
		else if (rc1 != null)
		{
			rNew.left   = rc1.left;
			rNew.right  = rc1.right;
			rNew.top    = rc1.top;
			rNew.bottom = rc1.bottom;
		}
		else
		{
			rNew.left   = rc2.left;
			rNew.right  = rc2.right;
			rNew.top    = rc2.top;
			rNew.bottom = rc2.bottom;
		}
			
		return rNew;
	}
}
