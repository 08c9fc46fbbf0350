/*
 * Logout confirmation popup. It registers with the input manager while shown, passes a confirmed
 * logout to the player panel, and unregisters and hides itself when closed.
 */
using UnityEngine;

[System.Serializable]
public class LogoutConfirmation : RBPopup {

	public UIPlayerStuff kPlayerStuff;

    public override void Start () {
        base.Start ();
		Hide();
		// Moves the popup to x and y of zero in its parent and keeps its z.
		Vector3 position = transform.localPosition;
		position.x = 0;
		position.y = 0;
		transform.localPosition = position;
    }

    public override void ShowLogoutConfirm () {
        // OnClose is registered as the ERROR dialog's close callback, so the input manager can
        // close the popup as well.
        Mgr<InputMgr>.inst.PushDialog(InputDialog.ERROR, CallableWrapper.From(OnClose));
        Show();
	}

    public override void OnLogout () {
        kPlayerStuff.OnLogout();
        // Closing after logout pops the ERROR dialog pushed in ShowLogoutConfirm.
        OnClose();
    }

    public override void OnClose () {
        Mgr<InputMgr>.inst.PopDialog(InputDialog.ERROR);
        // Hide is scheduled only while the object is active, 0.2 seconds later.
        if (gameObject.activeSelf)
            Invoke("Hide", 0.2f);
	}
}
