/// <summary>
/// A ranked entry that also exposes an index, a key, and a settable cached rank and score.
/// </summary>
public interface IGameRank : IRank
{
int GetIndex();
string GetKey();
int GetCachedRank();
int GetCachedScore();
void SetCachedRank(int nRank);
void SetCachedScore(int nScore);
}
