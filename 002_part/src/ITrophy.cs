/// <summary>
/// Contract for one trophy. It covers an identifier, an index and an int category. It covers locked
/// or unlocked state with unlock and reset. It covers recorded versus required counts and progress,
/// display texts, reward, and a stat-and-value check.
/// </summary>
public interface ITrophy {
    string GetId();
    int GetIndex();
    int GetCategory();
    string GetStat();
    bool IsUnlocked();
    void Unlock();
    float GetProgress();
    string GetTitleText();
    string GetUnlockedText();
    string GetLockedText();
    int GetRecorded();
    int GetRequired();
    string GetParentKey();
    string GetReward();
    bool CheckTrophy(string stat, int value);
    void Reset();
    bool IsSystemTrophy();
    bool IsLevelBased();
}
