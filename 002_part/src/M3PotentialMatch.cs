using System;

// Sometimes we want to describe a potential match that could be made at
// a specific place on the board. By describing both the direction and the
// target, we can evaluate which moves are best (and just find a single
// match if necessary)
[Serializable]
public class M3PotentialMatch
{
	public				int			direction;
	public				int			sourceRow;
	public				int			sourceCol;
	public				int			row;
	public				int			col;
	public				int			type;	// type of potential match
	public				int			tile;	// what would be there when done
	public				int			rank;	// see gem rank for clicks

	[NonSerialized]
	public	static
		    string[]	TYPES = new string [] {"?", "AAxAA", "AxAA", "AAxA", "AxA", "xAA", "AAx", "CLICK"};

	
	//-------------------------------------------------
	public M3PotentialMatch(int iDirection, int iTile, int iSourceRow, int iSourceCol, int iRow, int iCol, int iType, int iRank)
	{
		this.direction	= iDirection;
		this.sourceRow	= iSourceRow;
		this.sourceCol	= iSourceCol;
		this.row		= iRow;
		this.col		= iCol;
		this.type		= iType;
		this.tile		= iTile;
		this.rank		= iRank;
	}
	
	//-------------------------------------------------
	public virtual string toString()
	{
		// type indexes TYPES directly, so it must stay within 0..7; the labels there must keep the
		// order of the type codes.
		string sType = TYPES[type];
		
		// Anything that is neither HORIZONTAL nor VERTICAL is printed as a click.
		if (direction == (int)MatchDirection.MATCH_HORIZONTAL)
			return "{ HORMATCH " + sType + " at " + col + "," + row + " from " + sourceCol + "," + sourceRow + " t=" + tile + " r=" + rank + " }";
		if (direction == (int)MatchDirection.MATCH_VERTICAL)
			return "{ VERMATCH " + sType + " at " + col + "," + row + " from " + sourceCol + "," + sourceRow + " t=" + tile + " r=" + rank + " }";
		else
			return "{ CLICK " + sType + " at " + col + "," + row + " from " + sourceCol + "," + sourceRow + " t=" + tile + " r=" + rank + " }";
	}
}
