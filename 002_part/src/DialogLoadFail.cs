/*
 * A popup that hides itself right after the base popup starts. Closing hides it half a second
 * later if it is active; the show and retry methods do nothing.
 */
using System;
using UnityEngine;
using Boo.Lang.Runtime;

[Serializable]
public class DialogLoadFail : RBPopup
{
	public DialogLoadFail()
	{
	}
	
	// engine //////////////////////////////////////////////////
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
	
	public virtual void ShowDialogLoadFail()
	{
	}
	
	public override void OnClose()
	{
		if (gameObject.activeSelf) {
			Invoke("Hide", 0.5f);
		}
	}
	
	public virtual void OnRetry()
	{
		if (gameObject.activeSelf) {
		}
	}
}
