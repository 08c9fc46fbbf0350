/// <summary>
/// Base trophy back end where each method does nothing or returns false; TrophyMgr calls these
/// hooks and subclasses override what a platform needs.
/// </summary>
[System.Serializable]
public class ITrophyPlatform {
  public virtual void OnRegister() { }
  public virtual void OnUpdate() { }

  public virtual void RegisterTrophy(ITrophy trophy) { }
  public virtual bool IsTrophyUnlocked(ITrophy trophy) { return false; }
  public virtual void SetProgress(ITrophy trophy, float nPercent) { }
  public virtual void UnlockTrophy(ITrophy trophy) { }
}
