/*
 * Scans a match-3 board for tile swaps and powerup clicks that would form or use a match, scores
 * each candidate and hands one back for a computer-controlled move. Start copies the grid into a
 * flat row-major array, walks every row and then every column, and collects candidates into one
 * list per row and one per column. It then merges those lists and sorts them highest rank first,
 * and GetMatch picks from the sorted list. HasMatch runs the same walks in a checking mode that
 * stops at the first candidate and skips ranking. TileTypeCount is a separate tally of how often
 * each tile type has been counted.
 */
using System;
using System.Collections.Generic;
using DordaZo;
using UnityEngine;

[System.Serializable]
public class TileTypeCount
{
    /// <summary>
    /// Maps a tile type to the number of times it was counted; a type that was never incremented
    /// has no key at all.
    /// </summary>
    public Dictionary<int, int> m_dict;

    public TileTypeCount()
    {
        m_dict = new Dictionary<int, int>();
    }
    /**
     * given a tile type, what is number of times it appears 
     */
    public virtual int GetCount(int iTileType)
    {
        // An absent type reads as 0 instead of throwing, so callers need not test for the key
        // first.
        return (m_dict.ContainsKey(iTileType) ? m_dict[iTileType] : 0);
    }

    /// <summary>
    /// The first call for a type inserts 1, and each later call adds one to the stored count.
    /// </summary>
    public virtual void Increment(int iTileType)
    {
        if (!m_dict.ContainsKey(iTileType))
        {
            m_dict[iTileType] = 1;
        }
        else
        {
            m_dict[iTileType] = m_dict[iTileType] + 1;
        }
    }
}

[System.Serializable]
public class M3ComputerPlayer
{
    static public int AAxAA = 1; // AAx*AA
    static public int AxAA = 2; // Ax*AA
    static public int AAxA = 3; // AAx*A
    static public int AxA = 4; // Ax*A
    static public int xAA = 5; // x*AA
    static public int AAx = 6; // AA*x
    static public int POWERUP = 7; // powerup
    static public int MEGA = 8; // super tile growth
    /// <summary>
    /// Indexed by the match type constants above: AAxAA weighs 5000, AxAA and AAxA weigh 100 each,
    /// and AxA, xAA, AAx, POWERUP and MEGA weigh 1 each, while indices 0 and 9 are 0.
    /// </summary>
    static protected int[] SCORE_BY_TYPE = new int[] { 0, 5000, 100, 100, 1, 1, 1, 1, 1, 0 }; // score multipler by type of match (non-match type is 0)
    /// <summary>
    /// Row-scan scores are multiplied by this, so a horizontal AAxAA landing on row 3 scores 5000 *
    /// 2 * (10 - 3) = 70000, while the same pattern found by the column scan scores 35000.
    /// </summary>
    static protected float SCORE_FOR_HORIZONTAL = 2.0f; // score multiplier for horizontal match
    static protected float SCORE_FOR_VERTICAL = 1.0f;   // score multiplier for vertical match

    private int m_iInterval;
    private int m_iIntervalRange;	// interval is between iInterval and iInterval+iIntervalRange
    private int m_iBest;
    /// <summary>
    /// Board size is fixed at construction, and every grid lookup uses col + row * NUM_COLS, so the
    /// grid passed in must hold NUM_ROWS * NUM_COLS tiles in that order.
    /// </summary>
    private int NUM_ROWS, NUM_COLS;
    /// <summary>
    /// Row-major copy of the board: with 8 columns, col 2 on row 3 sits at index 2 + 3 * 8 = 26.
    /// </summary>
    private Match3Tile[] m_grid;
    /// <summary>
    /// One candidate list per board row, appended in row order by WalkRows so that the list index
    /// equals the row; cleared at the start of each FindMatches.
    /// </summary>
    private List<List<M3PotentialMatch>> m_matchesRow;
    /// <summary>
    /// One candidate list per board column, appended in column order by WalkCols so that the list
    /// index equals the column.
    /// </summary>
    private List<List<M3PotentialMatch>> m_matchesCol;
    /// <summary>
    /// Candidates from both scans, sorted highest rank first by PrioritizeCombos; GetMatch reads
    /// only this list.
    /// </summary>
    protected List<M3PotentialMatch> m_ranked;
    /// <summary>
    /// When true, each walk returns as soon as it records its first candidate, and no ranking is
    /// done.
    /// </summary>
    private bool m_bJustChecking;
    public DebugDuration2 m_duration;

    public M3ComputerPlayer(int rows, int cols)
    {
        NUM_ROWS = rows;
        NUM_COLS = cols;
        m_iInterval = 1000;
        m_iIntervalRange = 500;
        m_iBest = 0;
        m_ranked = new List<M3PotentialMatch>();
        m_matchesRow = new List<List<M3PotentialMatch>>();
        m_matchesCol = new List<List<M3PotentialMatch>>();
        m_bJustChecking = false;
    }

    /**
     * Checks whether the 2D array grid has a move available. 
     */
    public virtual bool HasMatch(UnityScript.Lang.Array grid)
    {

        // In checking mode m_ranked is cleared but never refilled, so GetMatch returns null after
        // this call until Start runs again.
        m_bJustChecking = true;
        // ToBuiltin turns the script array into a typed Match3Tile array, which the scans then
        // index as col + row * NUM_COLS.
        m_grid = (Match3Tile[])grid.ToBuiltin(typeof(Match3Tile));
        return FindMatches();

    }

    /**
     * Start finding matches
     */
    public virtual void Start(UnityScript.Lang.Array grid)
    {
        // Full mode records every candidate and then ranks them, so GetMatch has something to
        // choose from.
        m_bJustChecking = false;
        m_grid = (Match3Tile[])grid.ToBuiltin(typeof(Match3Tile));
        FindMatches();
   }

    virtual public bool FindMatches()
    {
        // Clearing all three lists first keeps results from carrying over between scans, and lets
        // each walk's appends line up with row and column indices.
        m_ranked.Clear();
        m_matchesRow.Clear();
        m_matchesCol.Clear();
        bool bMatchFound = false;
        // In full mode both walks run to their end and return false, so the returned flag only
        // carries meaning for HasMatch.
        bMatchFound = WalkRows();
		
        // only check cols if row did not produce match or if just testing whether matches available
        if ((bMatchFound == false) || (m_bJustChecking == false))
        {
            // In checking mode a row hit already answers the question, so the column scan runs
            // only when the rows found nothing.
            bMatchFound = WalkCols();
        }
        if (m_bJustChecking == false)
        {
            // Ranking reads every per-row and per-column list, which are complete only in full
            // mode, where neither walk exits early.
            PrioritizeCombos();
        }
        return bMatchFound;
    }

    #region Scanning all the tiles for matches

    /**
     * check if col,row is blocked... returns false if out of bounds.
     */	
    protected virtual bool IsBlocked(M3Combat kCombat, int col, int row)
    {
        // A null cell counts as open; only a cell whose IsBlocking reports true stops an extension
        // in that direction.
        M3CombatCell cell = kCombat.GetCombatCell(col, row);
        return (((cell != null)) && cell.IsBlocking()) ? true : false;
    }

    /**
     * check if col,row contains paticular tile... returns false if out of bounds.
     */
    protected virtual bool CheckTile(M3Combat kCombat, int col, int row, int type)
    {
        // Out-of-range coordinates return false before any grid access, which lets the walks probe
        // col - 2 or row + 4 near the edges without index errors.
        if ((col >= 0) && (col < NUM_COLS) && (row >= 0) && (row < NUM_ROWS))
        {
            M3CombatCell cell = kCombat.GetCombatCell(col, row);
            // A blocking cell never matches anything, so a tile under a blocker can neither start
            // nor complete a pattern.
            if ((cell == null) || (cell.IsBlocking() == false))
            {
                // Compares by GetBaseTileType rather than the raw tileType field.
                int iTile = (int)m_grid[col + row * NUM_COLS].GetBaseTileType();
                // if type is Match3Game.TILE_WILD, then match any non-powerup tiles (CreateCake games don't have mixed TILE_WILD)
                if ((type == (int)Match3Tile.TILE_WILD) && (iTile == (int)Match3Tile.TILE_WILD))
                    return true;
                else if (type == (int)Match3Tile.TILE_WILD)
                    return (iTile <= (int)Match3Tile.TILE_MATCHING_ALLOWED);
                else if (iTile == (int)Match3Tile.TILE_WILD)
                    return (type <= (int)Match3Tile.TILE_MATCHING_ALLOWED);
                else
                    return (iTile == type);
            }
        }
        // Reached for out-of-range or blocked cells.
        return false;
    }

    /**
     * Walk each row to find matches
     */ 
    protected virtual bool WalkRows()
    {
        // The combat layer is fetched once per walk and supplies the blocking state for every cell
        // probed.
        M3Combat kCombat = M3Model.instance.GetCombat();
        for (int row = 0; row < NUM_ROWS; row++)
        {
            // Added before the row is scanned, so m_matchesRow[row] exists even when the row
            // yields nothing; PrioritizeCombos reads it by row index.
            m_matchesRow.Add(new List<M3PotentialMatch>());
            int tile = -1;
            // scan each position width -2 spaces for matches... any AA may contain a match
            // case 0	AxAA
            // case 1	AxA+x AxA+y
            // case 2	AA+x AA+A AA+y
            // case 3	AA+A+x AA+A+y
            // case 4	AA+AA AA+A+A
            for (int col = 0; col < NUM_COLS - 1; col++)
            {
                // The loop stops one column short of the edge because every pattern starts from at
                // least the pair col, col + 1.
                tile = (int)m_grid[col + row * NUM_COLS].GetBaseTileType();
                // A wild start takes on its partner's type once a partner is found, so the later
                // probes look for that type instead of for any tile.
                bool bIsMulti = (tile == (int)Match3Tile.TILE_WILD);
                int iSkip = 0;
                // This fails only when the cell itself is blocking, since a tile always matches
                // its own type; blocked tiles start no pattern.
                if (!CheckTile(kCombat, col, row, tile))
                    continue;
                // Plain matchable tiles first try a pair at col and col + 1, and otherwise a gap
                // pattern at col and col + 2.
                if (tile < (int)Match3Tile.TILE_MATCHING_ALLOWED)
                {
                    // extenders for two matching tiles
                    if (CheckTile(kCombat, col + 1, row, tile))
                    {
                        if (bIsMulti)
                            tile = (int)m_grid[col + 1 + row * NUM_COLS].GetBaseTileType();
                        // if left is blocked, then cannot extend in the left direction
                        if (!IsBlocked(kCombat, col - 1, row))
                        {
                            // check down and up lefts
                            if (CheckTile(kCombat, col - 1, row - 1, tile))
                            {
                                // Each candidate records the tile to move (source row and column)
                                // and the cell it moves into; here a tile diagonally next to col -
                                // 1 moves into col - 1 to make three with the pair.
                                AddRowMatches(m_matchesRow[row], tile, row - 1, col - 1, row, col - 1, xAA);
                                if (m_bJustChecking)
                                    return true;
                            }
                            if (CheckTile(kCombat, col - 1, row + 1, tile))
                            {
                                AddRowMatches(m_matchesRow[row], tile, row + 1, col - 1, row, col - 1, xAA);
                                if (m_bJustChecking)
                                    return true;
                            }
                            // check left continue
                            if (CheckTile(kCombat, col - 2, row, tile))
                            {
                                // The tile two to the left slides into col - 1, which also
                                // completes three.
                                AddRowMatches(m_matchesRow[row], tile, row, col - 2, row, col - 1, xAA);
                                if (m_bJustChecking)
                                    return true;
                            }
                        }
                        // if right is free
                        if (!IsBlocked(kCombat, col + 2, row))
                        {
                            // x marks col + 2, the cell a tile must move into; the type grows from
                            // AAx to AAxA and AAxAA as more matching tiles follow the gap.
                            int xType = AAx;
                            // is it part of triplet
                            if (CheckTile(kCombat, col + 3, row, tile))
                            {
                                // is it quadruplet
                                if (CheckTile(kCombat, col + 4, row, tile))
                                {
                                    // increment index by 1+1
                                    xType = AAxAA;
                                    // With A A _ A A on col through col + 4, the skip of 3 plus
                                    // the loop increment resumes the scan at col + 4, past the
                                    // tiles already used.
                                    iSkip = 3;
                                    // These two candidates move the tile at col + 3 or at col + 1
                                    // sideways into col + 2, and are scored as AAx.
                                    AddRowMatches(m_matchesRow[row], tile, row, col + 3, row, col + 2, AAx);
                                    if (m_bJustChecking)
                                        return true;
                                    // check the single tile on left 
                                    AddRowMatches(m_matchesRow[row], tile, row, col + 1, row, col + 2, AAx);
                                }
                                else
                                {
                                    // triple! 
                                    xType = AAxA;
                                    iSkip = 2;
                                    AddRowMatches(m_matchesRow[row], tile, row, col + 3, row, col + 2, AAx);
                                    if (m_bJustChecking)
                                        return true;
                                }
                            }
                            else
                            {
                                // just a pair, increment index by 1
                                iSkip = 1;
                            }
                            // get matches
                            if (CheckTile(kCombat, col + 2, row - 1, tile))
                            {
                                // A tile above or below the gap that moves into it gets the full
                                // pattern type; for example, an AAxAA gap on row 4 scores 5000 * 2
                                // * 6 = 60000.
                                AddRowMatches(m_matchesRow[row], tile, row - 1, col + 2, row, col + 2, xType);
                                if (m_bJustChecking)
                                    return true;
                            }
                            if (CheckTile(kCombat, col + 2, row + 1, tile))
                            {
                                AddRowMatches(m_matchesRow[row], tile, row + 1, col + 2, row, col + 2, xType);
                                if (m_bJustChecking)
                                    return true;
                            }
                        }		
                        // advance index	
                        col += iSkip;
                    }
                    else
                        // extenders for skip matching
                        if (CheckTile(kCombat, col + 2, row, tile))
                        {
                            // The middle cell must be open because the candidate moves a tile into
                            // col + 1.
                            if (!IsBlocked(kCombat, col + 1, row))
                            {
                                // A wild start takes the type of the far tile at col + 2.
                                if (bIsMulti)
                                    tile = (int)m_grid[col + 2 + row * NUM_COLS].GetBaseTileType();
                                int xType = AxA;
                                // A fourth matching tile at col + 3 upgrades A x A to AxAA and
                                // also records moving the tile at col into col + 1, scored as AAx.
                                if (CheckTile(kCombat, col + 3, row, tile))
                                {
                                    xType = AxAA;
                                    AddRowMatches(m_matchesRow[row], tile, row, col, row, col + 1, AAx);
                                    if (m_bJustChecking)
                                        return true;
                                    iSkip = 2;
                                }
                                // check down and up
                                if (CheckTile(kCombat, col + 1, row - 1, tile))
                                {
                                    // The tiles above and below the middle cell are the ones that
                                    // can drop into it.
                                    AddRowMatches(m_matchesRow[row], tile, row - 1, col + 1, row, col + 1, xType);
                                    if (m_bJustChecking)
                                        return true;
                                }
                                if (CheckTile(kCombat, col + 1, row + 1, tile))
                                {
                                    AddRowMatches(m_matchesRow[row], tile, row + 1, col + 1, row, col + 1, xType);
                                    if (m_bJustChecking)
                                        return true;
                                }
                            }
                            // iSkip stays 0 for a plain A x A, so only the loop increment
                            // advances; for AxAA the scan jumps to col + 3.
                            col += iSkip;

                        }
                }
                else if (tile >= (int)Match3Tile.TILE_CLICKING_ALLOWED)
                {
                    // Click candidates use the same cell as source and target, and take a flat
                    // score of 1 with no row factor.
                    AddClickMatch(m_matchesRow[row], tile, row, col, POWERUP);
                    if (m_bJustChecking)
                        return true;
                    // if mega grow powerup, look ahead also
                    if ((tile <= (int)Match3Tile.TILE_CASTLE_BOMB) && ((row + 1) < NUM_ROWS))
                    {
                        // Reads the raw tileType of the tile directly below, not its base type. A
                        // powerup there (above TILE_MATCHING_ALLOWED and up to TILE_CASTLE_BOMB)
                        // yields a MEGA candidate moving it up onto this tile.
                        int tileGR = (int)m_grid[col + (row + 1) * NUM_COLS].tileType;
                        if ((tileGR > (int)Match3Tile.TILE_MATCHING_ALLOWED) && (tileGR <= (int)Match3Tile.TILE_CASTLE_BOMB))
                        {
                            AddRowMatches(m_matchesRow[row], tile, row + 1, col, row, col, MEGA);
                            if (m_bJustChecking)
                                return true;
                        }
                    }
                }
                else if (tile == (int)Match3Tile.TILE_SMASH)
                {
                    // Querying with TILE_WILD accepts any ordinary matchable tile; the smash tile
                    // is the source and moves onto the neighbour below or above.
                    if (CheckTile(kCombat, col, row + 1, (int)Match3Tile.TILE_WILD) && !IsBlocked(kCombat, col, row + 1))
                    {
                        AddRowMatches(m_matchesRow[row], tile, row, col, row + 1, col, MEGA);
                        if (m_bJustChecking)
                            return true;
                    }
                    if (CheckTile(kCombat, col, row - 1, (int)Match3Tile.TILE_WILD) && !IsBlocked(kCombat, col, row - 1))
                    {
                        AddRowMatches(m_matchesRow[row], tile, row, col, row - 1, col, MEGA);
                        if (m_bJustChecking)
                            return true;
                    }
                }

            }
        }
        // Full mode always ends here, so WalkRows returns true only in checking mode.
        return false;
    }
    
	
    /**
     * Walk each col to find matches
     */
    protected virtual bool WalkCols()
    {
        // Mirrors WalkRows with rows and columns swapped: pairs run downward, and the tiles that
        // can move in are the left and right neighbours of each gap.
        M3Combat kCombat = M3Model.instance.GetCombat();
        for (int col = 0; col < NUM_COLS; col++)
        {
            // Added before scanning, so list index equals column even for columns with no
            // candidates.
            m_matchesCol.Add(new List<M3PotentialMatch>());
            int tile = -1;
            // from x to x+2 for a match
            // scan each position width -2 spaces for matches... any AA may contain a match
            // case 0	AxAA
            // case 1	AxA+x AxA+y
            // case 2	AA+x AA+A AA+y
            // case 3	AA+A+x AA+A+y
            // case 4	AA+AA AA+A+A
            for (int row = 0; row < NUM_ROWS - 1; row++)
            {
                tile = (int)m_grid[col + (row * NUM_COLS)].GetBaseTileType();
                bool bIsMulti = (tile == (int)Match3Tile.TILE_WILD);
                int iSkip = 0;
                if (!CheckTile(kCombat, col, row, tile))
                    continue;
                if (tile < (int)Match3Tile.TILE_MATCHING_ALLOWED)
                {
                    // extenders for two matching tiles
                    if (CheckTile(kCombat, col, row + 1, tile))
                    {
                        if (bIsMulti)
                            tile = (int)m_grid[col + (row + 1) * NUM_COLS].GetBaseTileType();
                        // if left is blocked, then cannot extend in the left direction
                        if (!IsBlocked(kCombat, col, row - 1))
                        {
                            // check down and up lefts
                            if (CheckTile(kCombat, col - 1, row - 1, tile))
                            {
                                // The source is diagonally beside the cell above the pair, and the
                                // target is that cell at row - 1 in this column.
                                AddColMatches(m_matchesCol[col], tile, row - 1, col - 1, row - 1, col, xAA);
                                if (m_bJustChecking)
                                    return true;
                            }
                            if (CheckTile(kCombat, col + 1, row - 1, tile))
                            {
                                AddColMatches(m_matchesCol[col], tile, row - 1, col + 1, row - 1, col, xAA);
                                if (m_bJustChecking)
                                    return true;
                            }
                            // check left continue
                            if (CheckTile(kCombat, col, row - 2, tile))
                            {
                                AddColMatches(m_matchesCol[col], tile, row - 2, col, row - 1, col, xAA);
                                if (m_bJustChecking)
                                    return true;
                            }
                        }
                        // if right is free
                        if (!IsBlocked(kCombat, col, row + 2))
                        {
                            int xType = AAx;
                            // is it part of triplet
                            if (CheckTile(kCombat, col, row + 3, tile))
                            {
                                // is it quadruplet
                                if (CheckTile(kCombat, col, row + 4, tile))
                                {
                                    // increment index by 1+1
                                    xType = AAxAA;
                                    // As in the row scan, a skip of 3 plus the loop increment
                                    // resumes below the tiles already used.
                                    iSkip = 3;
                                    AddColMatches(m_matchesCol[col], tile, row + 3, col, row + 2, col, AAx);
                                    if (m_bJustChecking)
                                        return true;
                                    // check the single tile on left 
                                    AddColMatches(m_matchesCol[col], tile, row + 1, col, row + 2, col, AAx);
                                }
                                else
                                {
                                    // triple! 
                                    xType = AAxA;
                                    iSkip = 2;
                                    AddColMatches(m_matchesCol[col], tile, row + 3, col, row + 2, col, AAx);
                                    if (m_bJustChecking)
                                        return true;
                                }
                            }
                            else
                            {
                                // just a pair, increment index by 1
                                iSkip = 1;
                            }
                            // get matches
                            if (CheckTile(kCombat, col - 1, row + 2, tile))
                            {
                                // Column finds weigh half as much: an AAxAA gap on row 4 scores
                                // 5000 * 1 * 6 = 30000.
                                AddColMatches(m_matchesCol[col], tile, row + 2, col - 1, row + 2, col, xType);
                                if (m_bJustChecking)
                                    return true;
                            }
                            if (CheckTile(kCombat, col + 1, row + 2, tile))
                            {
                                AddColMatches(m_matchesCol[col], tile, row + 2, col + 1, row + 2, col, xType);
                                if (m_bJustChecking)
                                    return true;
                            }
                        }
                        // advance index	
                        row += iSkip;
                    }
                    else
                    {
                        // extenders for skip matching
                        if (CheckTile(kCombat, col, row + 2, tile))
                        {
                            if (!IsBlocked(kCombat, col, row + 1))
                            {
                                if (bIsMulti)
                                    tile = (int)m_grid[col + (row + 2) * NUM_COLS].GetBaseTileType();
                                int xType = AxA;
                                if (CheckTile(kCombat, col, row + 3, tile))
                                {
                                    xType = AxAA;
                                    AddColMatches(m_matchesCol[col], tile, row, col, row + 1, col, AAx);
                                    if (m_bJustChecking)
                                        return true;
                                    iSkip = 2;
                                }
                                // check down and up
                                if (CheckTile(kCombat, col - 1, row + 1, tile))
                                {
                                    AddColMatches(m_matchesCol[col], tile, row + 1, col - 1, row + 1, col, xType);
                                    if (m_bJustChecking)
                                        return true;
                                }
                                if (CheckTile(kCombat, col + 1, row + 1, tile))
                                {
                                    AddColMatches(m_matchesCol[col], tile, row + 1, col + 1, row + 1, col, xType);
                                    if (m_bJustChecking)
                                        return true;
                                }
                            }
                            row += iSkip;
                        }
                    }
                }
                else if (tile >= (int)Match3Tile.TILE_CLICKING_ALLOWED)
                {
                    AddClickMatch(m_matchesCol[col], tile, row, col, POWERUP);
                    if (m_bJustChecking)
                        return true;
                    // if mega grow powerup, look ahead also
                    if ((tile <= (int)Match3Tile.TILE_CASTLE_BOMB) && ((col + 1) < NUM_COLS))
                    {
                        // Unlike the row scan, the right-hand neighbour qualifies with any raw
                        // type above TILE_MATCHING_ALLOWED, with no TILE_CASTLE_BOMB upper bound.
                        int tileGC = (int)m_grid[col + 1 + (row) * NUM_COLS].tileType;
                        if (tileGC > (int)Match3Tile.TILE_MATCHING_ALLOWED)
                        {
                            AddColMatches(m_matchesCol[col], tile, row, col + 1, row, col, MEGA);
                            if (m_bJustChecking)
                                return true;
                        }
                    }
                }
                else if (tile == (int)Match3Tile.TILE_SMASH)
                {
                    // Here the smash tile moves onto the ordinary tile to its right or left.
                    if (CheckTile(kCombat, col + 1, row, (int)Match3Tile.TILE_WILD) && !IsBlocked(kCombat, col + 1, row))
                    {
                        AddColMatches(m_matchesCol[col], tile, row, col, row, col + 1, MEGA);
                        if (m_bJustChecking)
                            return true;
                    }
                    if (CheckTile(kCombat, col - 1, row, (int)Match3Tile.TILE_WILD) && !IsBlocked(kCombat, col - 1, row))
                    {
                        AddColMatches(m_matchesCol[col], tile, row, col, row, col - 1, MEGA);
                        if (m_bJustChecking)
                            return true;
                    }
                }
            }
        }
        // As with rows, this is only reached when no early return fired.
        return false;
    }
    #endregion
    /**
     * Here we prioritize the matches
     */
    protected virtual void PrioritizeCombos()
    {
        int row, col, count;	// indices into arrays
        M3PotentialMatch pm = null;
        List<M3PotentialMatch> aMatch;

        // walk the rows
        for (row = 0; row < NUM_ROWS; row++)
        {
            // Assumes a full-mode FindMatches has just added one list per row and per column; an
            // index with no list would throw rather than be skipped by the null check.
            aMatch = m_matchesRow[row];
            if (aMatch != null)
            {
                count = aMatch.Count;
                for (col = 0; col < count; col++)
                {
                    pm = aMatch[col];
                    // Row candidates go in before column candidates, but the sort below decides
                    // the final order.
                    m_ranked.Add(pm);
                }
            }
        }

        // walk the cols
        for (col = 0; col < NUM_COLS; col++)
        {
            aMatch = m_matchesCol[col];
            if (aMatch != null)
            {
                count = aMatch.Count;
                for (row = 0; row < count; row++)
                {
                    pm = aMatch[row];
                    m_ranked.Add(pm);
                }
            }
        }
        // List.Sort is not stable, so candidates with equal rank may end up in any order relative
        // to each other.
        m_ranked.Sort(RankSort);
    }

    #region AddMatch overloads

    /**
     * Adds a match for a clicking powerup (bomb or quake)
     */
    protected virtual void AddClickMatch(List<M3PotentialMatch> aTarget, int iTile, int iRow, int iCol, int iType)
    {
        // The first constructor argument tags where a candidate came from: 2 here, 0 for row-scan
        // candidates and 1 for column-scan ones.
        int score = (int)(SCORE_BY_TYPE[iType]);
        M3PotentialMatch match = new M3PotentialMatch(2, iTile, iRow, iCol, iRow, iCol, iType, score);
        aTarget.Add(match);
    }
    /**
     * Adds a match for a swiping powerup (ribbon)
     */
    protected virtual void AddRowMatches(List<M3PotentialMatch> aTarget, int iTile, int iSourceRow, int iSourceCol, int iRow, int iCol, int iType)
    {
        // The score weights the pattern, doubles horizontal finds and scales by 10 - iRow using
        // the target row; an xAA landing on row 7 scores 1 * 2 * 3 = 6, and on row 10 the factor
        // is 0. The float product is truncated to int.
        int score = (int)(SCORE_BY_TYPE[iType]*SCORE_FOR_HORIZONTAL*(10-iRow));
        M3PotentialMatch match = new M3PotentialMatch(0, iTile, iSourceRow, iSourceCol, iRow, iCol, iType, score);	
        aTarget.Add(match);
    }
    /**
     * Adds a match for a swiping powerup (ribbon)
     */
    protected virtual void AddColMatches(List<M3PotentialMatch> aTarget, int iTile, int iSourceRow, int iSourceCol, int iRow, int iCol, int iType)
    {
        // The vertical weight of 1 gives half the horizontal figure: the same xAA on row 7 scores
        // 3.
        int score = (int)(SCORE_BY_TYPE[iType]*SCORE_FOR_VERTICAL*(10-iRow));
        M3PotentialMatch match = new M3PotentialMatch(1, iTile, iSourceRow, iSourceCol, iRow, iCol, iType, score);
        aTarget.Add(match);
    }
    #endregion

    /**
     * Driver to sort ranked matches, highest rank first
     */
    protected virtual int RankSort(M3PotentialMatch a, M3PotentialMatch b)
    {
        // Nulls sort after every real candidate; otherwise the larger rank comes first, giving a
        // descending order.
        if (a == null && b == null)
            return 0;
        if (b == null)
            return -1;
        if (a == null)
            return 1;
        if (a.rank > b.rank)
            return -1;
        if (a.rank < b.rank)
            return 1;
        return 0;
    }
    /**
     * Get random item from the ranked matches
     */
    virtual public M3PotentialMatch GetMatch()
    {
        if (m_ranked.Count > 0)
        {
            // After PrioritizeCombos, index 0 holds the highest rank.
            M3PotentialMatch match = m_ranked[0];
            // A top rank of 300 or more is taken outright; below that, any candidate, best or
            // worst, may be chosen.
            if (match.rank >= 300)
                return m_ranked[0];
            // The integer form of Random.Range excludes its upper bound, so every index from 0 to
            // Count - 1 is equally likely.
            int i = UnityEngine.Random.Range(0, m_ranked.Count);
            return m_ranked[i];
        }
        // Returned when there are no candidates, including after HasMatch.
        return null;
    }
}
