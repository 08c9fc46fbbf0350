/*
 * Wraps one board cell's current data record and its melt countdown, moving along the record chain
 * when the countdown runs out. Blocking, emptiness and linked keys are all read from the current
 * record, so they change as the cell advances.
 */
using System;
using DordaZo;

[System.Serializable]
public class M3CombatCell 
{
	static public string TYPE_DONE = "0";
	
	public string type;
	public string tileType;	
	public int index;
	public int row;
	public int col;
	public int iMelt;
	public M3CellCategory category;
	public M3CellData kCell;
	
	public CombatAreaParams @params;
	
	public M3CombatCell(string _type, M3CellData _cell, string _tileType, int _index, int _row, int _col)
	{
		type = _type;
		kCell = _cell;
		tileType = _tileType;
		iMelt = _cell.iMelt;
		
		index = _index;
		@params = null;
		
		row = _row;
		col = _col;
		
		category = _cell.category;
	}

	
	public M3CombatCell(string _type, M3CellData _cell, string _tileType, int _index)
	{
		type = _type;
		kCell = _cell;
		tileType = _tileType;
		iMelt = _cell.iMelt;
		
		index = _index;
		@params = null;
		
		row = -1;
		col = -1;
		
		category = _cell.category;
	}
	

	/// <summary>
	/// With iMelt 3, the first two calls lower it to 2 and then 1 and return false; the third swaps
	/// in the sNext record and resets iMelt from it. tileType, index, row and col stay unchanged.
	/// </summary>
	virtual public bool Next()
	{
		// first check if cell needs to "melt", otherwise move to the next cell if
		// one exists, and return TRUE.  If not, return FALSE.
		if (iMelt > 1)
		{
			iMelt--;
			return false;
		}
		else if (kCell.sNext != String.Empty)
		{
			M3CellData nextCell = M3Model.instance.GetCell(kCell.sNext);

			type = nextCell.sId;
			kCell = nextCell;
			iMelt = nextCell.iMelt;
			category = nextCell.category;

			return true;
		}
		return false;
	}
	

	virtual public string GetPowerup() { return kCell.sPowerup; }
	virtual public string GetOnMatch() { return kCell.sOnMatch; }
	virtual public string GetNext() { return kCell.sNext; }
	virtual public bool IsBlocking() { return kCell.bFront; }
	
	virtual public bool IsEmpty() { return (kCell != null)? kCell.bEmpty : true; }
	
	virtual public bool IsTileMatch(string tile)
	{
		if (tileType == "combat")
		{
			// Substring test, so any tile name containing bow, bomb or sword counts; other cells
			// need an exact match.
			return (tile.Contains("bow") || tile.Contains("bomb") || tile.Contains("sword"));
		}
		return (tileType == tile);
	}

}
