/*
 * Shows a localized connecting or error message in a popup and hides it again. ShowDialog and
 * ShowError take the same path and differ only in the localization key they look up. Close clears
 * the animations and then hides the popup after a delay.
 */
using UnityEngine;

[System.Serializable]
public class ConnectingDialog : RBPopup {
	public UILabel txtHelp;
	public UIAnimations animations;
	
	public override void Awake(){
	}

    /// <summary>
    /// Base setup runs first and the popup is then hidden, so it stays invisible until ShowDialog
    /// or ShowError is called.
    /// </summary>
    public override void Start () {
        base.Start ();
        Hide();
    }

    public override void OnDestroy () {
    }

    public override void ShowDialog () {
		txtHelp.text = Mgr<LocalizationMgr>.inst.StringLookup("Connecting");
        Show ();
		animations.BeginSequence();
	}

    /// <summary>
    /// The error string is used as a localization key, not shown as it is.
    /// </summary>
    public override void ShowError (string error) {
		txtHelp.text = Mgr<LocalizationMgr>.inst.StringLookup(error);
        Show ();
		animations.BeginSequence();
	}

    public override void Close () {
		animations.ClearScreen();
		// Hide runs by name 0.5 seconds after ClearScreen starts.
		Invoke("Hide", 0.5f);
	}

    public override void OnCancel (EventData kEvent) {
		Close();
	}
}
