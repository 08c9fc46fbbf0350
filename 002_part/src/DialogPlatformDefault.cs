/*
 * Default dialog platform that keeps every IDialogPlatform hook unchanged, so ShowMsg returns
 * false.
 */
using System;

[Serializable]
public class DialogPlatformDefault : IDialogPlatform
{
	public DialogPlatformDefault()
	{
	}
}
