/*
 * Keeps the trophy registry and turns stat reports into unlocks and progress. Add indexes each
 * trophy by id, by index and under its stat name, and registers system trophies with the platform,
 * so RegisterPlatform must come before adding any of those. CheckTrophies walks the trophies
 * listed under one stat. Those whose check passes are unlocked, recorded and announced, and the
 * rest report progress. Trophies found already unlocked are pruned from that stat's list.
 */
using System.Collections;
using System.Collections.Generic;
using DordaZo;

[System.Serializable]
public class TrophyMgr : Mgr<TrophyMgr> {
  [System.NonSerialized] public static int TROPHY_NONE = -1;
  /// <summary>
  /// An unlock overwrites an earlier updated state for the same id.
  /// </summary>
  [System.NonSerialized] public static int ACTIVITY_UNLOCKED = 1;
  [System.NonSerialized] public static int ACTIVITY_UPDATED = 2;

  [System.NonSerialized] protected static int BASE_TROPHYID;

  protected ITrophyPlatform trophyPlatformImpl;
  /// <summary>
  /// Lists per stat the trophies still worth checking; CheckTrophies prunes unlocked ones.
  /// </summary>
  protected Dictionary<string, List<ITrophy>> m_byStats;
  protected Dictionary<string, ITrophy> m_kTrophies = new Dictionary<string, ITrophy>();
  protected Dictionary<int, ITrophy> m_kTrophiesByIndex = new Dictionary<int, ITrophy>();
  protected TrophyActivity m_kActivity = new TrophyActivity();
  public EventAgent eventTrophyAwarded;
  public EventAgent eventTrophyUnlocked;
  public EventAgent eventTrophyProgress;

  public TrophyMgr() {
    eventTrophyAwarded = new EventAgent(this);
    eventTrophyUnlocked = new EventAgent(this);
    eventTrophyProgress = new EventAgent(this);
    m_byStats = new Dictionary<string, List<ITrophy>>();

    // The activity dictionary has to exist before CheckTrophies calls Set or HasKey.
    ResetTrophyActivity();
  }

  public override void OnAwake() {
    base.OnAwake();
  }

  public virtual ITrophyPlatform platform {
    get { return trophyPlatformImpl; }
  }

  public virtual void RegisterPlatform(ITrophyPlatform impl) {
    // Only the first registration takes effect; later calls are ignored.
    if (platform == null) {
      trophyPlatformImpl = impl;
      trophyPlatformImpl.OnRegister();
    }
  }

  public virtual void SetBaseId(int id) {
    BASE_TROPHYID = id;
  }

  public virtual void Remove(ITrophy kTrophy) {
    // Unknown ids are ignored; a known trophy is reset and removed from all three lookups.
    if (!m_kTrophies.ContainsKey(kTrophy.GetId())) return;

    kTrophy.Reset();
    m_kTrophies.Remove(kTrophy.GetId());
    m_kTrophiesByIndex.Remove(kTrophy.GetIndex());

    string stat = kTrophy.GetStat();
    List<ITrophy> arr;
    if (m_byStats.ContainsKey(stat)) {
      arr = m_byStats[stat];
      arr.Remove(kTrophy);
    }
  }

  public virtual void Add(ITrophy kTrophy) {
    // Duplicate ids are ignored, but a trophy whose index is already in use replaces the earlier
    // entry in m_kTrophiesByIndex.
    if (m_kTrophies.ContainsKey(kTrophy.GetId())) return;

    if (kTrophy.IsSystemTrophy()) platform.RegisterTrophy(kTrophy);

    m_kTrophies[kTrophy.GetId()] = kTrophy;
    m_kTrophiesByIndex[kTrophy.GetIndex()] = kTrophy;

    string stat = kTrophy.GetStat();
    List<ITrophy> arr;
    if (m_byStats.ContainsKey(stat)) arr = m_byStats[stat];
    else {
      arr = new List<ITrophy>();
      m_byStats[stat] = arr;
    }
    arr.Add(kTrophy);
  }

  public virtual ITrophy GetTrophy(string key) {
    return m_kTrophies.ContainsKey(key) ? m_kTrophies[key] : null;
  }

  public virtual ITrophy GetTrophyByIndex(int index) {
    return m_kTrophiesByIndex.ContainsKey(index) ? m_kTrophiesByIndex[index] : null;
  }

  public virtual void ResetTrophyActivity() {
    m_kActivity.m_kActivity = new Dictionary<string, int>();
  }

  public virtual TrophyActivity GetTrophyActivity() {
    return m_kActivity;
  }

  public virtual void ResetLevel() {
    foreach (ITrophy kTrophy in m_kTrophies.Values) {
      if (kTrophy.IsLevelBased()) {
        kTrophy.Reset();
      }
    }
  }

  public virtual void CheckTrophies(string stat, int value) {
    if (m_byStats.ContainsKey(stat)) {
      List<ITrophy> arr = m_byStats[stat];
      // Indices are collected rather than removed in place, because the list cannot change while
      // foreach runs over it.
      List<int> removeArr = null;
      int _i = 0;
      foreach (ITrophy kTrophy in arr) {
        if (!kTrophy.IsUnlocked()) {
          // A trophy unlocked in this pass stays listed until a later call finds it unlocked and
          // prunes it.
          if (kTrophy.CheckTrophy(stat, value)) {
            kTrophy.Unlock();
            m_kActivity.Set(kTrophy.GetId(), ACTIVITY_UNLOCKED);
            if (kTrophy.IsSystemTrophy()) {
              platform.UnlockTrophy(kTrophy);
            }
            else {
              // Only non-system trophies get the awarded event here; for system trophies the
              // platform decides, and TrophyPlatformDefault dispatches the same event.
              eventTrophyAwarded.Dispatch(new EventData(new Hashtable { { "key", kTrophy.GetId() } }));
            }
            eventTrophyUnlocked.Dispatch(new EventData(new Hashtable { { "key", kTrophy.GetId() } }));
          }
          else {
            float progress = kTrophy.GetProgress();
            // Marked updated once per activity reset, and only if the trophy has no registered
            // parent or its parent is unlocked.
            if (!m_kActivity.HasKey(kTrophy.GetId())) { // hasnt been updated yet
              ITrophy parentTrophy = null;
              if (m_kTrophies.ContainsKey(kTrophy.GetParentKey())) {
                parentTrophy = m_kTrophies[kTrophy.GetParentKey()];
              }
              if (parentTrophy == null || parentTrophy.IsUnlocked()) {
                m_kActivity.Set(kTrophy.GetId(), ACTIVITY_UPDATED);
              }
            }

            if (kTrophy.IsSystemTrophy()) {
              platform.SetProgress(kTrophy, progress);
            }
            eventTrophyProgress.Dispatch(new EventData(new Hashtable { { "key", kTrophy.GetId() } }));
          }
        }
        else {
          if (removeArr == null) removeArr = new List<int>();
          removeArr.Add(_i);
        }
        _i++;
      }

      if (removeArr != null) {
        int _offset = 0;
        // Indices ascend, so each removal shifts later ones left by one: indices 1 and 3 become
        // RemoveAt(1) and then RemoveAt(2).
        foreach (int rItem in removeArr) {
          arr.RemoveAt(rItem - _offset);
          _offset++;
        }
      }
    }
  }
}
