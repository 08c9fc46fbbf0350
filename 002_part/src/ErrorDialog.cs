/*
 * A single shared error popup with a title, body text and a category. Showing it pushes an ERROR
 * input dialog that closes it, stores the callback and fills the labels, using the localized
 * errorTitle when the title is empty. A null callback is replaced by a load of the main menu
 * scene. Hiding pops the input dialog, deactivates the object and then runs the stored callback.
 * HideIf closes the popup only when its category matches and it is open.
 */
using System;
using UnityEngine;
using Boo.Lang.Runtime;

[Serializable]
public class ErrorDialog : MonoBehaviour
{
	public UILabel txtTitle;
	public UILabel txtMain;
	
	protected Boo.Lang.ICallable m_kCallback;
	protected ErrorDialogCategory m_category; 
	
	[NonSerialized]
	public static ErrorDialog inst;
	
	public ErrorDialog()
	{
	}

	// engine //////////////////////////////////////////////////
	public virtual void Start()
	{
		gameObject.SetActive(false);
		inst = this;
	}
	
	public virtual void OnDestroy()
	{
		inst = null;
	}
	
	public virtual void ShowErrorDialog(ErrorDialogCategory category, string sTitle, string sMain)
	{
		// The three-argument form passes a callback to the empty OnClose, so closing only hides.
		ShowErrorDialog(category, sTitle, sMain, new BooCallable(args => OnClose()));
	}

	public virtual void ShowErrorDialog(ErrorDialogCategory category, string sTitle, string sMain, Boo.Lang.ICallable callback)
	{
		Mgr<InputMgr>.inst.PushDialog(InputDialog.ERROR, new BooCallable(args => CloseErrorDialog()));
		m_kCallback = callback;
		m_category = category;
		
		// This fallback is applied before the object is activated, so a later hide always has a
		// callback to run.
		if (m_kCallback == null) m_kCallback = new BooCallable(args => GotoMain());
		
		gameObject.SetActive(true);
		
		if (sTitle == string.Empty) sTitle = Mgr<LocalizationMgr>.inst.StringLookup("errorTitle");
		
		txtTitle.text = sTitle;
		txtMain.text = sMain;
	}
	
	protected virtual void OnClose()
	{
	}
	
	protected virtual void GotoMain()
	{
		BootMgr.inst.LoadLevel("SceneMainMenu");
	}
	
	public virtual bool IsOpen()
	{
		return gameObject.activeSelf;
	}
	
	public virtual void SetCallback(Boo.Lang.ICallable callback)
	{
		m_kCallback = callback;
	}
	
	public virtual void CloseErrorDialog()
	{
		HideErrorDialog();
	}
	
	public virtual void HideIf(ErrorDialogCategory category)
	{
		if (m_category == category && IsOpen()) HideErrorDialog();
	}
	
	public virtual void HideErrorDialog()
	{
		Mgr<InputMgr>.inst.PopDialog(InputDialog.ERROR);
		gameObject.SetActive(false);
		if (m_kCallback != null) m_kCallback.Call(new object[0]);
	}
}
