/// <summary>
/// Holds the two tiles of one swap, A and B, as given to the constructor.
/// </summary>
[System.Serializable]
public class Match3Swap
{
    public Match3Tile m_kTileA = null;
    public Match3Tile m_kTileB = null;

    public Match3Swap(Match3Tile kTileA, Match3Tile kTileB )
    {
        m_kTileA = kTileA;
        m_kTileB = kTileB;
    }
}
