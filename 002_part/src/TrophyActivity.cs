/*
 * Stores an activity state per trophy id; the dictionary must be assigned, as TrophyMgr does,
 * before Set or HasKey run.
 */
using System.Collections.Generic;

[System.Serializable]
public class TrophyActivity {
  public Dictionary<string, int> m_kActivity;

  public virtual void Set(string key, int state) {
    m_kActivity[key] = state;
  }

  public virtual bool HasKey(string key) {
    return m_kActivity.ContainsKey(key);
  }
}
