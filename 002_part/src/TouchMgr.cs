/*
 * Turns mouse or touch input into down, up, move and click events for each registered camera. Each
 * update first rebuilds the state grid, indexed by camera slot and touch index, when the cameras
 * or the touch limit have changed. It then feeds each tracked touch position, or the mouse
 * position with the left button, through UpdateTouchData. UpdateTouchData compares that input with
 * the stored state per camera. On a change it raycasts and dispatches the event globally and to
 * every InputHandler on the hit object and its ancestors.
 */
using System.Collections.Generic;
using UnityEngine;
using DordaZo;

[System.Serializable]
public class TouchMgr : Mgr<TouchMgr> {
  [System.Serializable]
  public struct CameraExtended {
    public Camera camera;
    public bool extended;
  }

  public EventAgent eventTouchDown;
  public EventAgent eventTouchUp;
  public EventAgent eventTouchMove;
  public EventAgent eventTouchClick;
  /// <summary>
  /// Screen distance in pixels from the press point beyond which a press becomes a drag, which
  /// suppresses the click on release.
  /// </summary>
  public double dragDistance = 20;

  protected List<CameraExtended> m_kCameraList = new List<CameraExtended>();
  /// <summary>
  /// Rebuilt by InitTouchData whenever m_bDirty is set.
  /// </summary>
  protected TouchData[,] m_kTouchDataArray;
  protected bool m_bDirty;
  protected int m_maxTouches = 1;
  /// <summary>
  /// Finger followed in single-touch mode, or -1 when none is followed.
  /// </summary>
  protected int lastTouchId = -1;

  public TouchMgr() {
    eventTouchDown = new EventAgent(this);
    eventTouchUp = new EventAgent(this);
    eventTouchMove = new EventAgent(this);
    eventTouchClick = new EventAgent(this);
    // Starts in mouse mode: while this stays false, maxTouches is pinned to 1 and OnUpdate reads
    // the mouse.
    Input.multiTouchEnabled = false;
  }

  public override void OnAwake() {
    base.OnAwake();
    BootMgr.inst.RegisterUpdate(this);
  }

  /// <summary>
  /// With more than one tracked touch, the index maps straight to Input.GetTouch. Otherwise it
  /// keeps following lastTouchId while that finger is present. If the finger is gone, it adopts the
  /// last finger this frame whose phase is Began, or resets lastTouchId to -1 and returns a default
  /// Touch.
  /// </summary>
  protected virtual Touch GetMultiTouch(int index) {
    Touch rst;
    if (maxTouches > 1) {
      rst = Input.GetTouch(index);
    } else {
      Touch newTouch = default(Touch);
      bool hasNewTouch = false;
      for (int i = 0; i < Input.touchCount; i++) {
        Touch _touch = Input.GetTouch(i);
        if (lastTouchId == _touch.fingerId) {
          rst = _touch;
          return rst;
        } else if (_touch.phase == TouchPhase.Began) {
          newTouch = _touch;
          hasNewTouch = true;
        }
      }
      if (!hasNewTouch) {
        lastTouchId = -1;
      } else {
        lastTouchId = newTouch.fingerId;
      }
      rst = newTouch;
    }
    return rst;
  }

  public override void OnUpdate() {
    InitTouchData();

    // For example, 3 fingers with maxTouches 2 processes touch indices 0 and 1.
    int c = (Input.touchCount >= maxTouches) ? maxTouches : Input.touchCount;

    if (Input.multiTouchEnabled && c > 0) {
      for (int i = 0; i < c; ++i) {
        Touch touch = GetMultiTouch(i);
        // With a single tracked touch and no finger followed or adopted, nothing is reported.
        if (maxTouches > 1 || lastTouchId != -1)
          UpdateTouchData(i, touch.position, true);
      }
    }
    else {
      // Touch mode with no touches also lands here, reporting touch index 0 from the mouse
      // position and left button.
      UpdateTouchData(0, Input.mousePosition, Input.GetMouseButton(0));
    }
  }

  public virtual int maxTouches {
    get { return m_maxTouches; }
    set {
      // Clamped to 1..5, so 8 becomes 5, and forced to 1 in mouse mode; marking the grid dirty
      // reallocates it on the next update.
      m_maxTouches = !Input.multiTouchEnabled ? 1 : Mathf.Clamp(value, 1, 5);
      m_bDirty = true;
    }
  }

  protected virtual void InitTouchData() {
    if (m_bDirty) {
      // Every slot gets a fresh TouchData, so a rebuild forgets held presses without sending up
      // events.
      m_kTouchDataArray = (TouchData[,])System.Array.CreateInstance(typeof(TouchData), m_kCameraList.Count, maxTouches);
      for (int i = 0; i < m_kCameraList.Count; ++i) {
        for (int j = 0; j < maxTouches; ++j) m_kTouchDataArray[i, j] = new TouchData();
      }
      m_bDirty = false;
    }
  }

  protected virtual void UpdateTouchData(int nTouchIndex, Vector2 vPosition, bool bDown) {
    // c advances for every entry, including destroyed cameras, so grid rows stay aligned with
    // m_kCameraList.
    int c = 0;
    for (int i = 0; i < m_kCameraList.Count; ++i) {
      Camera camera = m_kCameraList[i].camera;
      bool extended = m_kCameraList[i].extended;

      if (camera != null) {
        Vector3 vectorViewPort = camera.ScreenToViewportPoint(vPosition);
        TouchData kTouchData = m_kTouchDataArray[c, nTouchIndex];

        // Extended cameras take input anywhere on screen; other cameras only take it inside their
        // 0..1 viewport.
        if (extended || (vectorViewPort.x >= 0 && vectorViewPort.x <= 1 && vectorViewPort.y >= 0 && vectorViewPort.y <= 1)) {
          Ray ray = camera.ScreenPointToRay(vPosition);
          // The anchor records where the press began, for the later drag test.
          if (bDown && kTouchData.down == false) {
            kTouchData.position = vPosition;
            kTouchData.anchor = vPosition;
            kTouchData.drag = false;
            kTouchData.down = true;
            kTouchData.ray = ray;
            DispatchTouchEvent(c, nTouchIndex, eventTouchDown);
          }
          else if (!bDown && kTouchData.down == true) {
            kTouchData.position = vPosition;
            kTouchData.down = false;
            kTouchData.ray = ray;
            // Click is sent before up, and only when the press never moved past dragDistance.
            if (!kTouchData.drag) DispatchTouchEvent(c, nTouchIndex, eventTouchClick);
            DispatchTouchEvent(c, nTouchIndex, eventTouchUp);
          }
          else if (!ray.Equals(kTouchData.ray)) {
            kTouchData.position = vPosition;
            // With the anchor at (100,100) and dragDistance 20, moving to (115,115) is about 21.2
            // away and becomes a drag.
            if (!kTouchData.drag && Vector2.Distance(kTouchData.anchor, vPosition) > dragDistance) kTouchData.drag = true;
            kTouchData.ray = ray;
            DispatchTouchEvent(c, nTouchIndex, eventTouchMove);
          }
        }
        else {
          // Leaving a non-extended camera's viewport while pressed ends the press with an up event
          // but no click, using the last position seen inside.
          if (kTouchData.down) {
            kTouchData.down = false;
            kTouchData.ray = camera.ScreenPointToRay(kTouchData.position);
            DispatchTouchEvent(c, nTouchIndex, eventTouchUp);
          }
        }
      }
      c++;
    }
  }

  protected virtual void DispatchTouchEvent(int nCameraIndex, int nTouchIndex, EventAgent kEventAgent) {
    TouchData kTouchData = m_kTouchDataArray[nCameraIndex, nTouchIndex];
    RaycastHit hit;
    TouchEvent outEvent = new TouchEvent(nTouchIndex, kTouchData.down, kTouchData.position, kTouchData.ray);
    // The raycast uses the default layers and unlimited distance.
    if (Physics.Raycast(kTouchData.ray, out hit)) {
      outEvent.hit = hit;
      outEvent.gameobject = hit.transform.gameObject;
      // The global agent gets the hit object first. Then each InputHandler from the hit transform
      // up to the root gets the matching handler event, with gameobject set to that handler's
      // object.
      kEventAgent.Dispatch(outEvent);

      Transform t = hit.transform;
      while (t != null) {
        InputHandler input = t.GetComponent<InputHandler>();
        if (input != null) {
          outEvent.gameobject = t.gameObject;
          if (kEventAgent == eventTouchDown) input.eventTouchDown.Dispatch(outEvent);
          else if (kEventAgent == eventTouchUp) input.eventTouchUp.Dispatch(outEvent);
          else if (kEventAgent == eventTouchMove) input.eventTouchMove.Dispatch(outEvent);
          else if (kEventAgent == eventTouchClick) input.eventTouchClick.Dispatch(outEvent);
        }
        t = t.parent;
      }
    }
    else {
      // With no hit, only the global agent fires, and hit and gameobject are left unset.
      kEventAgent.Dispatch(outEvent);
    }
  }

  protected virtual int FindCamera(Camera kCamera) {
    int find = -1;
    for (int i = 0; i < m_kCameraList.Count; ++i) {
      if (m_kCameraList[i].camera == kCamera) {
        find = i;
        break;
      }
    }
    return find;
  }

  /// <summary>
  /// Re-activating a known camera replaces its extended flag in place and keeps its slot; every
  /// call marks the grid dirty.
  /// </summary>
  public virtual void ActivateCamera(Camera kCamera, bool bExtended) {
    if (kCamera != null) {
      CameraExtended camera = new CameraExtended();
      camera.camera = kCamera;
      camera.extended = bExtended;
      int index = FindCamera(kCamera);
      if (index != -1) { //found a camera in the list, replace it
        m_kCameraList[index] = camera;
      }
      else { //not found, add it
        m_kCameraList.Add(camera);
      }
    }
    m_bDirty = true;
  }

  public virtual void DeactivateCamera(Camera kCamera) {
    int index = FindCamera(kCamera);
    if (index != -1) { //found a camera
      // Removal shifts later cameras down one slot, which the dirty rebuild accounts for.
      m_kCameraList.RemoveAt(index);
    }
    m_bDirty = true;
  }
}
