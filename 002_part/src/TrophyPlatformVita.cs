/*
 * Trophy back end that awards trophies by index through the Sony NP plugin and subscribes to its
 * award callbacks on registration, logging only failed awards as warnings.
 */
using Sony.NP;
using Sony.NP.Messages;

[System.Serializable]
public class TrophyPlatformVita : ITrophyPlatform {
  public TrophyPlatformVita() {
  }

  public override void OnRegister() {
    Trophies.OnAwardedTrophy += OnLog;
    Trophies.OnAwardTrophyFailed += OnWarning;
    Trophies.OnAlreadyAwardedTrophy += OnLog;
    Trophies.OnUnlockedPlatinum += OnLog;
  }

  protected virtual void OnLog(PluginMessage msg) {
  }

  protected virtual void OnWarning(PluginMessage msg) {
    DebugInternal.LogWarning("Event: " + msg.type);
  }

  public override void UnlockTrophy(ITrophy trophy) {
    // Unlock requests made while trophies are unavailable are dropped.
    if (Trophies.TrophiesAreAvailable) Trophies.AwardTrophy(trophy.GetIndex());
  }
}
