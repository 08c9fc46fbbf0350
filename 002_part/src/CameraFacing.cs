/*
 * Each frame turns the object to match the current camera from CameraMgr, and does nothing while
 * no camera is current.
 */
using UnityEngine;

[System.Serializable]
public class CameraFacing : MonoBehaviour
{
    protected virtual void Awake()   {}
    protected virtual void Start()   {}

    public virtual void OnDestroy()	                                {}
    public virtual void Update()	                                {
        Camera kCurrentCam = Mgr<CameraMgr>.inst.current;
        if (kCurrentCam != null)
        {
            // Looking at the position plus the camera's forward copies the camera's orientation
            // rather than pointing at the camera, so the object stays parallel to the view plane.
            transform.LookAt(transform.position + kCurrentCam.transform.rotation * Vector3.forward,
                                kCurrentCam.transform.rotation * Vector3.up);
        }
    }
}
