/*
 * Tracks the loaded pages and which one is active. LoadPages deactivates the current page, clears
 * the list and records a page name and an optional method name, then loads a level. Each page in
 * that level announces itself through eventPageEnabled, and OnPageEnabled adds it to the list.
 * When a page's name matches the recorded name, it becomes active and the stored method is invoked
 * on it. Disabled pages leave the list, and SwitchToPage deactivates the old page before
 * activating the new one.
 */
using UnityEngine;
using DordaZo;
using CyvoRa;

[System.Serializable]
public class PageMgr : Mgr<PageMgr> {
  public EventAgent eventPageEnabled;
  public EventAgent eventPageDisabled;

  protected UnityScript.Lang.Array m_kPageArray = new UnityScript.Lang.Array();
  protected Page m_kPage;
  protected string m_strAutoStartPage;
  protected string m_strAutoCallback;

  public PageMgr() {
    eventPageEnabled = new EventAgent(this);
    eventPageDisabled = new EventAgent(this);
  }

  public override void OnInit() {
    base.OnInit();
    eventPageEnabled += new DordaZo.EventDelegate(OnPageEnabled);
    eventPageDisabled += new DordaZo.EventDelegate(OnPageDisabled);
  }

  public virtual void LoadPages(string strLevel, string strPage) {
    LoadPages(strLevel, strPage, string.Empty);
  }

  public virtual void LoadPages(string strLevel, string strPage, string strCallback) {
    m_strAutoCallback = strCallback;
    m_strAutoStartPage = strPage;
    // Passing null deactivates the current page, so no page stays active across the level load.
    SwitchToPage((Page)null);
    m_kPageArray = new UnityScript.Lang.Array();

    BootMgr.inst.LoadLevel(strLevel);
  }

  public virtual void LoadSubPages(string strLevel) {
    BootMgr.inst.LoadLevelAdditive(strLevel);
  }

  protected virtual void OnPageEnabled(EventData kEvent) {
    Page page = (Page)kEvent.data["page"];
    if (ArrayUtils.IndexOf(m_kPageArray, page) == -1) m_kPageArray.Push(page);

    if (m_strAutoStartPage == page.name) {
      string callback = m_strAutoCallback;
      // Both fields are cleared before switching, so a later enable of a page with the same name
      // does not switch again.
      m_strAutoCallback = string.Empty;
      m_strAutoStartPage = string.Empty;

      SwitchToPage(page);
      if (callback != string.Empty) page.Invoke(callback, 0);
    }
  }

  protected virtual void OnPageDisabled(EventData kEvent) {
    Page page = (Page)kEvent.data["page"];
    ArrayUtils.RemoveItem(m_kPageArray, page);
  }

  /// <summary>
  /// Only listed pages can match; an unknown name leaves the active page unchanged.
  /// </summary>
  public virtual void SwitchToPage(string strPage) {
    foreach (Page item in m_kPageArray) {
      if (item.name == strPage) {
        SwitchToPage(item);
        break;
      }
    }
  }

  public virtual void SwitchToPage(Page kPage) {
    // Switching to the page that is already active, or to null when none is active, does nothing.
    if (kPage != m_kPage) {
      if (m_kPage != null) m_kPage.OnPageDeactivate();

      m_kPage = kPage;

      if (m_kPage != null) {
        m_kPage.OnPageActivate();
      }
    }
  }
}
