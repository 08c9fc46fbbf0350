/*
 * Base class for dialog backends: DialogMgr calls OnRegister when it accepts the platform and
 * OnUpdate on each of its updates; the display methods are empty defaults.
 */
using System;
using DordaZo;
using UnityEngine;

[Serializable]
public class IDialogPlatform
{
	public IDialogPlatform()
	{
	}

	public virtual void OnRegister()
	{
	}

	public virtual void OnUpdate()
	{
	}

	public virtual bool ShowMsg(DialogMgr.Msg eMsg, int nValue)
	{
		return false;
	}

	public virtual void ShowDialog(string strMsg, string strButton1, string strButton2, string strButton3, BootMgr.JobPriority kPriority)
	{
	}

	public virtual void ShowDialogYesNo(string strMsg, BootMgr.JobPriority kPriority)
	{
	}
}
