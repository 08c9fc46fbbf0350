/*
 * Connects the Sony Vita dialog plugin to DialogMgr. The constructor subscribes to the plugin's
 * log and result callbacks, OnRegister initialises the plugin, and OnUpdate forwards each frame to
 * it. Each Show request becomes a coroutine job queued on BootMgr with a priority. The job waits
 * until no dialog is open, opens its own dialog, waits for it to close, then dispatches
 * DialogMgr's close event. Button choices arrive separately through OnGotDialogResult, which maps
 * the plugin's result to the matching DialogMgr button event.
 */
using System.Collections;

namespace CyvoRa
{
  public class DialogPlatformVita : IDialogPlatform
  {
    /////////////////////////////////
    // Public Members
    /////////////////////////////////
    public DialogPlatformVita() 
    {
      // The handlers are attached in the constructor, so they are already in place when OnRegister
      // calls Initialise.
      Sony.Vita.Dialog.Main.OnLog += OnLog;
      Sony.Vita.Dialog.Main.OnLogWarning += OnLogWarning;
      Sony.Vita.Dialog.Main.OnLogError += OnLogError;
      
      Sony.Vita.Dialog.Common.OnGotDialogResult += OnGotDialogResult;
    }

    public override void OnRegister()
    {
      Sony.Vita.Dialog.Main.Initialise();
    }

    public override void OnUpdate() 
    {
      Sony.Vita.Dialog.Main.Update();
    }

    /// <summary>
    /// Plain log messages are discarded; only warnings and errors are passed on to DebugInternal.
    /// </summary>
    protected void OnLog(Sony.Vita.Dialog.Messages.PluginMessage msg )
    {
    }

    protected void OnLogWarning(Sony.Vita.Dialog.Messages.PluginMessage msg )
    {
      DebugInternal.LogWarning(msg.Text);
    }

    protected void OnLogError(Sony.Vita.Dialog.Messages.PluginMessage msg )
    {
      DebugInternal.LogError(msg.Text);
    }

    protected void OnGotDialogResult (Sony.Vita.Dialog.Messages.PluginMessage msg)
    {
      // The result is read from Common, not from msg; any value other than the six handled below
      // dispatches no button event.
      Sony.Vita.Dialog.Common.EnumCommonDialogResult eResult = Sony.Vita.Dialog.Common.GetResult();

      switch (eResult)
      {
        case Sony.Vita.Dialog.Common.EnumCommonDialogResult.kOk:
          Mgr<DialogMgr>.inst.eventButtonOK.Dispatch();
          break;
        case Sony.Vita.Dialog.Common.EnumCommonDialogResult.kYes:
          Mgr<DialogMgr>.inst.eventButtonYes.Dispatch();
          break;
        case Sony.Vita.Dialog.Common.EnumCommonDialogResult.kNo:
          Mgr<DialogMgr>.inst.eventButtonNo.Dispatch();
          break;
        case Sony.Vita.Dialog.Common.EnumCommonDialogResult.kButton1:
          Mgr<DialogMgr>.inst.eventButton1.Dispatch();
          break;
        case Sony.Vita.Dialog.Common.EnumCommonDialogResult.kButton2:
          Mgr<DialogMgr>.inst.eventButton2.Dispatch();
          break;
        case Sony.Vita.Dialog.Common.EnumCommonDialogResult.kButton3:
          Mgr<DialogMgr>.inst.eventButton3.Dispatch();
          break;
      }
    }

    /////////////////////////////////
    // IDialogPlatform Members
    /////////////////////////////////
    public override void ShowDialog (string strMsg, string strButton1, string strButton2, string strButton3, BootMgr.JobPriority kPriority)
    {
      // Nothing is shown immediately; the job runs when BootMgr schedules it by kPriority, so the
      // caller learns the outcome only through DialogMgr events.
      BootMgr.inst.PushJob(JobShowDialog(strMsg, strButton1, strButton2, strButton3), kPriority);
    }

    protected IEnumerator JobShowDialog(string strMsg, string strButton1, string strButton2, string strButton3)
    {
      // Waiting first keeps a job queued during another dialog from opening on top of it.
      while (Sony.Vita.Dialog.Common.IsDialogOpen)
        yield return null;

      Sony.Vita.Dialog.Common.ShowUserMessage3Button(true, strMsg, strButton1, strButton2, strButton3);

      // eventClose fires once this dialog has closed, whichever button was chosen.
      while (Sony.Vita.Dialog.Common.IsDialogOpen)
        yield return null;

      Mgr<DialogMgr>.inst.eventClose.Dispatch();
    }

    public override void ShowDialogYesNo(string strMsg, BootMgr.JobPriority kPriority)
    {
      BootMgr.inst.PushJob(JobShowDialogYesNo(strMsg), kPriority);
    }

    protected IEnumerator JobShowDialogYesNo(string strMsg)
    {
      while (Sony.Vita.Dialog.Common.IsDialogOpen)
        yield return null;

      Sony.Vita.Dialog.Common.ShowUserMessage(Sony.Vita.Dialog.Common.EnumUserMessageType.kUserMessageYesNo, true, strMsg);

      while (Sony.Vita.Dialog.Common.IsDialogOpen)
        yield return null;

      Mgr<DialogMgr>.inst.eventClose.Dispatch();
    }

    /// <summary>
    /// Only EmptyStore is handled, always queued at High priority with nValue passed through; every
    /// other message returns false and queues nothing.
    /// </summary>
    public override bool ShowMsg(DialogMgr.Msg eMsg, int nValue)
    {
      bool bResult = true;

      switch (eMsg)
      {
        case DialogMgr.Msg.EmptyStore:
          BootMgr.inst.PushJob(JobShowMsg(Sony.Vita.Dialog.Common.EnumSystemMessageType.kSystemMessageTypeEmptyStore, nValue), BootMgr.JobPriority.High);
          break;
        default:
          bResult = false;
          break;
      }

      return bResult;
    }

    protected IEnumerator JobShowMsg(Sony.Vita.Dialog.Common.EnumSystemMessageType eMsg, int nValue)
    {
      while (Sony.Vita.Dialog.Common.IsDialogOpen)
        yield return null;

      Sony.Vita.Dialog.Common.ShowSystemMessage(eMsg, true, nValue);

      while (Sony.Vita.Dialog.Common.IsDialogOpen)
        yield return null;

      Mgr<DialogMgr>.inst.eventClose.Dispatch();
    }
  }
}
