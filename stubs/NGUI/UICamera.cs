// Stand-in for NGUI (UICamera): the camera that takes UI input for the layers it draws. Input is whatever the host
// feeds (UnityEngine.Input); a press on a collider sends OnPress(true), the release OnPress(false) and, over the same
// object, OnClick, to the object's scripts by name.
using System.Collections.Generic;
using UnityEngine;

public partial class UICamera : MonoBehaviour
{
    static readonly List<UICamera> s_list = new List<UICamera>();

    public bool useMouse = true;
    public bool useTouch = true;
    public bool useKeyboard = true;
    public bool useController = true;
    /// <summary>Layers whose colliders take events (with the camera's culling mask).</summary>
    public int eventReceiverMask = -1;

    protected bool mMouseWasDown;
    protected GameObject mMousePressed;
    protected readonly Dictionary<int, GameObject> mTouchPressed = new Dictionary<int, GameObject>();

    protected virtual void OnEnable() { if (!s_list.Contains(this)) s_list.Add(this); }
    protected virtual void OnDisable() { s_list.Remove(this); }

    /// <summary>The first enabled UI camera whose Camera draws the layer (a UICamera without a Camera counts as drawing every layer); null when none does.</summary>
    public static UICamera FindCameraForLayer(int layer)
    {
        int bit = 1 << layer;
        foreach (UICamera c in s_list)
            if (c != null && c.isActiveAndEnabled && (c.CullingMask() & bit) != 0) return c;
        return null;
    }

    /// <summary>Sends an input message (OnClick, OnPress, ...) to the object's scripts by name.</summary>
    public static void Notify(GameObject go, string funcName, object obj)
    {
        if (go == null || !go.activeInHierarchy) return;
        if (obj == null) go.SendMessage(funcName, SendMessageOptions.DontRequireReceiver);
        else go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
    }

    int CullingMask()
    {
        Camera cam = GetComponent<Camera>();
        return cam != null ? cam.cullingMask : -1;
    }

    /// <summary>The object whose collider is under the screen point, through the UI cameras in order.</summary>
    static GameObject Raycast(Vector3 screenPos)
    {
        foreach (UICamera c in s_list.ToArray())
        {
            Camera cam = c != null && c.isActiveAndEnabled ? c.GetComponent<Camera>() : null;
            if (cam == null) continue;
            RaycastHit hit;
            if (Physics.Raycast(cam.ScreenPointToRay(screenPos), out hit, float.PositiveInfinity, cam.cullingMask & c.eventReceiverMask))
                return hit.collider.gameObject;
        }
        return null;
    }

    /// <summary>The first UI camera handles the input for all of them.</summary>
    protected virtual void Update()
    {
        if (s_list.Count == 0 || s_list[0] != this) return;
        if (useMouse)
        {
            bool down = Input.GetMouseButton(0);
            if (down && !mMouseWasDown) mMousePressed = Press(Input.mousePosition);
            else if (!down && mMouseWasDown) Release(mMousePressed, Input.mousePosition);
            mMouseWasDown = down;
        }
        if (useTouch)
        {
            for (int ii = 0; ii < Input.touchCount; ++ii)
            {
                Touch t = Input.GetTouch(ii);
                if (t.phase == TouchPhase.Began) mTouchPressed[t.fingerId] = Press(t.position);
                else if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
                {
                    GameObject pressed;
                    if (mTouchPressed.TryGetValue(t.fingerId, out pressed)) Release(pressed, t.position);
                    mTouchPressed.Remove(t.fingerId);
                }
            }
        }
    }

    static GameObject Press(Vector3 screenPos)
    {
        GameObject go = Raycast(screenPos);
        Notify(go, "OnPress", true);
        return go;
    }

    static void Release(GameObject pressed, Vector3 screenPos)
    {
        if (pressed == null) return;
        Notify(pressed, "OnPress", false);
        if (Raycast(screenPos) == pressed) Notify(pressed, "OnClick", null);
    }
}
