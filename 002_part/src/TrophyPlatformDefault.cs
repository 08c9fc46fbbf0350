/*
 * Trophy back end with no external service: unlocking just dispatches TrophyMgr's awarded event
 * with the trophy id.
 */
using System.Collections;
using DordaZo;

[System.Serializable]
public class TrophyPlatformDefault : ITrophyPlatform {
  public TrophyPlatformDefault() {
  }

  public override void UnlockTrophy(ITrophy trophy) {
    Mgr<TrophyMgr>.inst.eventTrophyAwarded.Dispatch(new EventData(new Hashtable { { "key", trophy.GetId() } }));
  }
}
