/*
 * Decides when to offer a rating prompt. Its state is kept in ArchiveMgr's platform store under
 * rating keys in slot 0. Init must run first: it reads the session count, stores the count plus
 * one for the next launch, and reads the last-shown time. CanShowRatingDialog refuses once done or
 * never is set, then checks the session count and the time since the last prompt. Show records the
 * time, and Rate marks the prompt done and opens the store page.
 */
using UnityEngine;

[System.Serializable]
public class RatingMgr : Mgr<RatingMgr>
{
  
  protected string m_androidId;
  protected string m_iphoneId;

  protected int m_sessions; // session index
  protected int m_lastshown; // epoch

  protected int MIN_SESSIONS = 4;
  protected int SESSION_INTERVAL = 2;
  protected int TIME_INTERVAL = 172800; // 2 days => seconds

  public RatingMgr() { }

  public virtual void Init(string androidId, string iphoneId)
  {
    // session
    m_androidId = androidId;
    m_iphoneId = iphoneId;

    // On the first launch this reads the default 1 and stores 2.
    m_sessions = Mgr<ArchiveMgr>.inst.platform.GetInt(0, "rating.session", 1);
    Mgr<ArchiveMgr>.inst.platform.SetInt(0, "rating.session", m_sessions + 1);

    m_lastshown = Mgr<ArchiveMgr>.inst.platform.GetInt(0, "rating.epoch", 0);
    Mgr<ArchiveMgr>.inst.platform.Save();
  }

  public override void OnAwake()
  {
    base.OnAwake();
  }

  public override void OnDestroy()
  {
    base.OnDestroy();
  }

  public virtual bool CanShowRatingDialog(bool bCheckSessions)
  {
    if (Mgr<ArchiveMgr>.inst.platform.HasKey(0, "rating.done"))
      return false;
    if (Mgr<ArchiveMgr>.inst.platform.HasKey(0, "rating.never"))
      return false;
    if (bCheckSessions && (m_sessions < MIN_SESSIONS))
      return false;
    // With MIN_SESSIONS 4 and SESSION_INTERVAL 2, sessions 4, 6 and 8 pass, while 5 and 7 are
    // refused.
    if (bCheckSessions && (((m_sessions - MIN_SESSIONS) % SESSION_INTERVAL) != 0))
      return false;

    System.DateTime utc = System.DateTime.UtcNow;
    int utcseconds = TimeUtils.UTCDateTimeToUnixTimestamp( utc );
    // If the prompt was shown at time t, it is refused until now is at least t + 172800. With no
    // stored time, m_lastshown is 0 and this check passes.
    if ((utcseconds - TIME_INTERVAL) < m_lastshown)
      return false;

    return true;
  }

  public virtual void Show()
  {
    System.DateTime utc = System.DateTime.UtcNow;
    int utcseconds = TimeUtils.UTCDateTimeToUnixTimestamp( utc );

    Mgr<ArchiveMgr>.inst.platform.SetInt(0, "rating.epoch", utcseconds);
    Mgr<ArchiveMgr>.inst.platform.Save();

    m_lastshown = utcseconds;
  }

  public virtual void Never()
  {
    Mgr<ArchiveMgr>.inst.platform.SetInt(0, "rating.never", 1);
  }

  public virtual void Later()
  {
  }

  public virtual void Rate()
  {
    Mgr<ArchiveMgr>.inst.platform.SetInt(0, "rating.done", 1);
    // The done key is set before the page opens, so the prompt is refused afterward whether or not
    // the user rates.
    Application.OpenURL("market://details?id="+m_androidId);
  }

  /// <summary>
  /// Deleting the session key too makes the next Init count from 1 again. The in-memory fields keep
  /// their values until then.
  /// </summary>
  public virtual void Reset()
  {
    Mgr<ArchiveMgr>.inst.platform.DeleteKey(0, "rating.never");
    Mgr<ArchiveMgr>.inst.platform.DeleteKey(0, "rating.done");
    Mgr<ArchiveMgr>.inst.platform.DeleteKey(0, "rating.epoch");
    Mgr<ArchiveMgr>.inst.platform.DeleteKey(0, "rating.session");
    Mgr<ArchiveMgr>.inst.platform.Save();
  }
}
