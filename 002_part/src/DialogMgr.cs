/*
 * Creates event agents for closing and for each button, joins BootMgr's update loop, and forwards
 * each update to one registered IDialogPlatform.
 */
using System;
using Boo.Lang.Runtime;
using DordaZo;
using UnityEngine;

[Serializable]
public class DialogMgr : Mgr<DialogMgr>
{
	[Serializable]
	public enum Msg : int
	{
		None,
		EmptyStore,
		Total
	}

	public EventAgent eventClose;

	public EventAgent eventButtonOK;

	public EventAgent eventButtonYes;

	public EventAgent eventButtonNo;

	public EventAgent eventButton1;

	public EventAgent eventButton2;

	public EventAgent eventButton3;

	protected IDialogPlatform dialogPlatformImpl;

	public DialogMgr()
	{
		this.eventClose = new EventAgent(this);
		this.eventButtonOK = new EventAgent(this);
		this.eventButtonYes = new EventAgent(this);
		this.eventButtonNo = new EventAgent(this);
		this.eventButton1 = new EventAgent(this);
		this.eventButton2 = new EventAgent(this);
		this.eventButton3 = new EventAgent(this);
		// Registration happens in the constructor, so BootMgr.inst must already exist when a
		// DialogMgr is created.
		BootMgr.inst.RegisterUpdate(this);
	}

	public override void OnAwake()
	{
		base.OnAwake();
	}

	public virtual void RegisterPlatform(IDialogPlatform impl)
	{
		// Only the first registration takes effect; later calls are ignored, so OnRegister runs at
		// most once.
		if (RuntimeServices.EqualityOperator(platform, null))
		{
			this.dialogPlatformImpl = impl;
			this.dialogPlatformImpl.OnRegister();
		}
	}

	public virtual IDialogPlatform platform
	{
		get
		{
			return this.dialogPlatformImpl;
		}
	}

	public override void OnUpdate()
	{
		// Until a platform is registered, each update does nothing.
		if (!RuntimeServices.EqualityOperator(platform, null))
		{
			platform.OnUpdate();
		}
	}
}
