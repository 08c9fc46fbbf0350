/*
 * Page component that announces itself to PageMgr and collects named sub-pages. OnBegin enables
 * the sub-pages and schedules PageEnabled after a short delay. PageEnabled subscribes the page to
 * the enable event and then dispatches its own. Any page enabled while subscribed whose name
 * matches a sub-page entry is stored there and passed to OnSubPageEnabled. OnEnd disables the
 * sub-pages, announces the disable and unsubscribes.
 */
using System.Collections;
using UnityEngine;
using DordaZo;

[System.Serializable]
public class SubPage {
  public string name;
  public Page page;
}

[System.Serializable]
public class Page : MonoBehaviour {
  public UnityScript.Lang.Array m_kSubPageArray = new UnityScript.Lang.Array();

  protected virtual void Start() {
  }

  public virtual void OnPageActivate() {
    BroadcastMessage("OnActivate", null, SendMessageOptions.DontRequireReceiver);
  }

  public virtual void OnPageDeactivate() {
    BroadcastMessage("OnDeactivate", null, SendMessageOptions.DontRequireReceiver);
  }

  protected virtual void OnBegin() {
    Invoke("PageEnabled", 0.01f);
    EnableSubPages(true);
  }

  protected virtual void OnEnd() {
    EnableSubPages(false);
    PageDisabled();
  }

  protected virtual void EnableSubPages(bool bEnable) {
    foreach (SubPage item in m_kSubPageArray) {
      if (item.page != null) {
        // Only the component's enabled flag changes, and entries whose page has not arrived yet
        // are skipped.
        item.page.enabled = bEnable;
      }
    }
  }

  protected virtual void PageEnabled() {
    Mgr<PageMgr>.inst.eventPageEnabled += new DordaZo.EventDelegate(OnPageEnabled);
    Mgr<PageMgr>.inst.eventPageEnabled.Dispatch(new EventData(new Hashtable { { "page", this } }));
  }

  protected virtual void PageDisabled() {
    Mgr<PageMgr>.inst.eventPageDisabled.Dispatch(new EventData(new Hashtable { { "page", this } }));
    Mgr<PageMgr>.inst.eventPageEnabled -= new DordaZo.EventDelegate(OnPageEnabled);
  }

  protected virtual void OnPageEnabled(EventData kEvent) {
    Page page = (Page)kEvent.data["page"];
    // The page also receives its own enable event, since it subscribes before dispatching; this
    // check ignores it.
    if (page != this) {
      foreach (SubPage item in m_kSubPageArray) {
        if (item.name == page.name) {
          item.page = page;
          OnSubPageEnabled(page);
          break;
        }
      }
    }
  }

  protected virtual void OnSubPageEnabled(Page kPage) {
  }

  /// <summary>
  /// Names are queued before the level loads, so pages in it can be matched as they announce
  /// themselves.
  /// </summary>
  protected virtual void LoadSubPages(string strLevel, string[] kSubPageArray) {
    foreach (string item in kSubPageArray) {
      SubPage subPage = new SubPage();
      subPage.name = item;
      m_kSubPageArray.Push(subPage);
    }

    Mgr<PageMgr>.inst.LoadSubPages(strLevel);
  }
}
