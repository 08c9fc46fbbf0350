/*
 * Placeholder window for level loading. It reports itself ready as soon as it starts and destroys
 * itself when the level finishes loading.
 */
using UnityEngine;

[System.Serializable]
public class LoadingScreen : RBWindow
{
    public override void Start () {
        // The listener is added before the ready event is dispatched.
        Mgr<LoadingMgr>.inst.eventLoadingLevelCompleted += OnLoadingLevelCompleted;
        Mgr<LoadingMgr>.inst.eventLoadingScreenCompleted.Dispatch();
    }

    public override void OnDestroy() {
    }

    protected override void OnLoadingLevelCompleted(EventData kEvent) {
        // The listener is removed before the object is destroyed.
        Mgr<LoadingMgr>.inst.eventLoadingLevelCompleted -= OnLoadingLevelCompleted;
        Destroy(this.gameObject);
    }
}
