/*
 * Quit popup, hidden at start. ShowQuit pushes an error-level input dialog routed to OnClose and
 * shows itself, and OnClose pops that dialog and hides half a second later.
 */
using System;
using UnityEngine;

[Serializable]
public class QuitConfirmation : RBPopup
{
    public override void Awake()
    {
    }

    public override void Start()
    {
        base.Start();
        Hide();
    }

    public override void OnDestroy()
    {
    }

    public override void ShowQuit()
    {
        Mgr<InputMgr>.inst.PushDialog(InputDialog.ERROR, CallableWrapper.From(OnClose));
        Show();
    }

    public virtual void OnQuit()
    {
        Application.Quit();
    }

    public override void OnClose()
    {
        Mgr<InputMgr>.inst.PopDialog(InputDialog.ERROR);
        if (gameObject.activeSelf) Invoke("Hide", 0.5f);
    }
}
