/*
 * Connects DialogMgr to the Vita common-dialog plugin. The constructor hooks the plugin's log and
 * dialog-result callbacks, OnRegister initialises the plugin and OnUpdate pumps it each frame.
 * Each show request is queued on BootMgr as a job that waits until no dialog is open, opens one,
 * waits for it to close, then dispatches DialogMgr's close event. Button choices arrive separately
 * through OnGotDialogResult and become DialogMgr button events.
 */
using UnityEngine;
using System;
using System.Collections;
using Sony.Vita.Dialog;
using Sony.Vita.Dialog.Messages;

[Serializable]
public class DialogPlatformVita : IDialogPlatform
{
	public DialogPlatformVita()
	{
		Main.OnLog += OnLog;
		Main.OnLogWarning += OnLogWarning;
		Main.OnLogError += OnLogError;

		Common.OnGotDialogResult += OnGotDialogResult;
	}


	public override void OnRegister()
	{
		Main.Initialise();
	}

	public override void OnUpdate()
	{
		Main.Update();
	}
	
	/// <summary>
	/// Left empty, so plugin info messages are dropped while warnings and errors are forwarded to
	/// DebugInternal.
	/// </summary>
	protected virtual void OnLog(PluginMessage msg)
	{
	}

	protected virtual void OnLogWarning(PluginMessage msg)
	{
		DebugInternal.LogWarning(msg.Text);
	}

	protected virtual void OnLogError(PluginMessage msg)
	{
		DebugInternal.LogError(msg.Text);
	}
	
	protected virtual void OnGotDialogResult(PluginMessage msg)
	{
		// Any result not listed below, such as a cancel, dispatches no button event.
		Common.EnumCommonDialogResult result = Common.GetResult();
		switch (result)
		{
		case Common.EnumCommonDialogResult.OK :				Mgr<DialogMgr>.inst.eventButtonOK.Dispatch(); break;
		case Common.EnumCommonDialogResult.YES :			Mgr<DialogMgr>.inst.eventButtonYes.Dispatch(); break;
		case Common.EnumCommonDialogResult.NO :				Mgr<DialogMgr>.inst.eventButtonNo.Dispatch(); break;
		case Common.EnumCommonDialogResult.BUTTON1 :		Mgr<DialogMgr>.inst.eventButton1.Dispatch(); break;
		case Common.EnumCommonDialogResult.BUTTON2 :		Mgr<DialogMgr>.inst.eventButton2.Dispatch(); break;
		case Common.EnumCommonDialogResult.BUTTON3 :		Mgr<DialogMgr>.inst.eventButton3.Dispatch(); break;
		}
	}
	
	public override void ShowDialog(string strMsg, string strButton1, string strButton2, string strButton3, BootMgr.JobPriority kPriority)
	{
		BootMgr.inst.PushJob(JobShowDialog(strMsg, strButton1, strButton2, strButton3), kPriority);
	}

	/// <summary>
	/// The first wait keeps queued dialogs from overlapping. The second holds the job until the
	/// user dismisses the dialog, so eventClose fires only after it is gone.
	/// </summary>
	protected virtual IEnumerator JobShowDialog(string strMsg, string strButton1, string strButton2, string strButton3)
	{
		while (Common.IsDialogOpen)		yield return null;
		Common.ShowUserMessage3Button(true, strMsg, strButton1, strButton2, strButton3);
		while (Common.IsDialogOpen)		yield return null;
		
		Mgr<DialogMgr>.inst.eventClose.Dispatch();
	}

	public override void ShowDialogYesNo(string strMsg, BootMgr.JobPriority kPriority)
	{
		BootMgr.inst.PushJob(JobShowDialogYesNo(strMsg), kPriority);
	}

	protected virtual IEnumerator JobShowDialogYesNo(string strMsg)
	{
		while (Common.IsDialogOpen)		yield return null;
		Common.ShowUserMessage(Common.EnumUserMessageType.YES_NO, true, strMsg);
		while (Common.IsDialogOpen)		yield return null;
		
		Mgr<DialogMgr>.inst.eventClose.Dispatch();
	}

	public override bool ShowMsg(DialogMgr.Msg eMsg, int nValue)
	{
		// Returns true only for messages this platform can show, which is just EmptyStore, queued
		// at High priority whatever the caller wants. Any other message returns false and queues
		// nothing.
		bool bResult = true;
		switch (eMsg)
		{
		case DialogMgr.Msg.EmptyStore :
			BootMgr.inst.PushJob(JobShowMsg(Common.EnumSystemMessageType.EMPTY_STORE, nValue), BootMgr.JobPriority.High); 
			break;
		default :
			bResult = false;
			break;
		}

		return bResult;
	}

	protected virtual IEnumerator JobShowMsg(Common.EnumSystemMessageType eMsg, int nValue)
	{
		while (Common.IsDialogOpen)		yield return null;
		// nValue is passed to the system message unchanged.
		Common.ShowSystemMessage(eMsg, true, nValue);
		while (Common.IsDialogOpen)		yield return null;
		
		Mgr<DialogMgr>.inst.eventClose.Dispatch();
	}
}
