using System;
using UnityEngine;

[Serializable]
public class QuitConfirmation : RBPopup
{
    public virtual void Awake()
    {
    }

    public virtual void Start()
    {
        base.Start();
        Hide();
    }

    public virtual void OnDestroy()
    {
    }

    public override void ShowQuit()
    {
        // Pushed on the input stack so cancel reaches OnClose, which pops it.
        Mgr<InputMgr>.inst.PushDialog(InputDialog.ERROR, CallableWrapper.From(OnClose));
        Show();
    }

    public virtual void OnQuit()
    {
        Application.Quit();
    }

    public virtual void OnClose()
    {
        Mgr<InputMgr>.inst.PopDialog(InputDialog.ERROR);
        // Invoked by name, so "Hide" must keep matching the method. It hides after 0.5 s.
        if (gameObject.activeSelf) Invoke("Hide", 0.5f);
    }
}
