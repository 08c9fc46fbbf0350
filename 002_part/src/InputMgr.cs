/*
 * Routes key releases to callbacks kept on two stacks. A released Escape calls the top of the
 * dialog stack with no arguments. Otherwise the top of the navigation stack gets one call per
 * released key among Escape, Return or Space and the four arrows, each with its direction value,
 * so several calls can happen in one update. BlockInput switches off or on every input source of
 * the UI camera that renders a given object's layer.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Boo.Lang;

[Serializable]
public class InputMgr : Mgr<InputMgr> {

    protected Stack<ICallable> m_escapeStack;
    protected Stack<ICallable> m_navigation;
    protected int m_vitaBackButton = 351;

    public InputMgr() : base(){
        m_escapeStack = new Stack<ICallable>();
        m_navigation = new Stack<ICallable>();
    }

    public override void OnAwake() {
        base.OnAwake();
        BootMgr.inst.RegisterUpdate(this);
    }

    public override void OnUpdate() {
        ICallable foo = null;
        // Escape reaches the navigation stack only when the dialog stack is empty or its top entry
        // is null.
        if (Input.GetKeyUp(KeyCode.Escape) && m_escapeStack.Count > 0 && (null != (foo = m_escapeStack.Peek() as ICallable))) {
            foo.Call(new object[0]);
        } else if (m_navigation.Count > 0) {
            foo = m_navigation.Peek() as ICallable;
            if (Input.GetKeyUp(KeyCode.Escape)) {
                foo.Call(new object[] { InputNavigation.CANCEL });
            }
            if (Input.GetKeyUp(KeyCode.Return) || Input.GetKeyUp(KeyCode.Space)) {
                foo.Call(new object[] { InputNavigation.ENTER });
            }
            if (Input.GetKeyUp(KeyCode.UpArrow)) {
                foo.Call(new object[] { InputNavigation.UP });
            }
            if (Input.GetKeyUp(KeyCode.DownArrow)) {
                foo.Call(new object[] { InputNavigation.DOWN });
            }
            if (Input.GetKeyUp(KeyCode.LeftArrow)) {
                foo.Call(new object[] { InputNavigation.LEFT });
            }
            if (Input.GetKeyUp(KeyCode.RightArrow)) {
                foo.Call(new object[] { InputNavigation.RIGHT });
            }
        };
    }

    public virtual void BlockInput(GameObject gameObject,bool blocked) {
        UICamera cam = UICamera.FindCameraForLayer(gameObject.layer);
        if(cam){
            cam.useMouse = !blocked;
            cam.useTouch = !blocked;
            cam.useController = !blocked;
            cam.useKeyboard = !blocked;
        };
    }

    /// <summary>
    /// Discards all pushed navigation handlers so foo becomes the only, bottom-level one; name is
    /// not used.
    /// </summary>
    public virtual void RootNavigation(InputDialog name,ICallable foo) {
        m_navigation.Clear();
        m_navigation.Push(foo);
    }

    public virtual void PushNavigation(InputDialog name,ICallable foo) {
        m_navigation.Push(foo);
    }

    public virtual void PopNavigation(InputDialog name) {
        // The bottom entry is never popped here; only RootNavigation or ClearNavigation removes
        // it.
        if (m_navigation.Count > 1) {
            m_navigation.Pop();
        }
    }

    public virtual void ClearNavigation () {
        m_navigation.Clear();
    }

    /// <summary>
    /// Dialog handlers take precedence over navigation for Escape while any remain on this stack.
    /// </summary>
    public virtual void PushDialog(InputDialog name,ICallable foo) {
        m_escapeStack.Push(foo);
    }

    public virtual void PopDialog(InputDialog name) {
        if (m_escapeStack.Count > 0) {
            m_escapeStack.Pop();
        }
    }

    public virtual void ClearDialogStack() {
        m_escapeStack.Clear();
    }

    public virtual void ClickButton(GameObject gameObject) {
        if (gameObject) {
            gameObject.SendMessage("OnClick");
        }
    }
}
