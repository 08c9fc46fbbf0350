/*
 * Connects the network platform to the Sony NP plugin. The constructor attaches handlers to the
 * plugin's static events. OnRegister pushes a boot job that initializes the toolkit and waits
 * until OnNPInitialized clears signingIn, which then starts the first sign-in. OnUpdate forwards
 * each update to Sony.NP.Main.Update. The signingIn flag is shared by the jobs and the callbacks:
 * a job sets it and waits, and the next sign-in, sign-out or error callback clears it instead of
 * dispatching an event. The platform counts as online only when signed in, connected and not in
 * flight mode.
 */
using Sony.NP;
using Sony.NP.Messages;

[System.Serializable]
public class NetworkPlatformVita : INetworkPlatform
{
	/// <summary>
	/// Forces the first SignIn call to show the dialog, whatever its caller passes.
	/// </summary>
	protected bool firstTime;
	/// <summary>
	/// While true, the sign-in callbacks only clear this flag and leave the event dispatch to the
	/// waiting job.
	/// </summary>
	protected bool signingIn;
  /// <summary>
  /// Set in OnSignedIn when the last sign-in error is NP_ERR_FAILED, and then it makes IsOnline and
  /// IsConnected false even if the system reports a connection.
  /// </summary>
  protected bool flightMode;

  public NetworkPlatformVita()
  {
    firstTime = true;
    Sony.NP.Main.OnNPInitialized += this.OnNPInitialized;
    Sony.NP.Main.OnLog += this.OnLog;
    Sony.NP.Main.OnLogWarning += this.OnLogWarning;
    Sony.NP.Main.OnLogError += this.OnLogError;
    Sony.NP.System.OnSysEvent += this.OnSysEvent;
    Sony.NP.System.OnSysResume += this.OnSysResume;
    Sony.NP.System.OnConnectionUp += this.OnConnectionUp;
    Sony.NP.System.OnConnectionDown += this.OnConnectionDown;
    Sony.NP.System.OnSysNpMessageArrived += this.OnSysMessageArrived;
    Sony.NP.User.OnSignedIn += this.OnSignedIn;
    Sony.NP.User.OnSignedOut += this.OnSignedOut;
    Sony.NP.User.OnSignInError += this.OnSignInError;
  }

  public override void OnRegister()
  {
    BootMgr.inst.PushJob(this.JobRegister());
  }

  /// <summary>
  /// Runs as a boot job, which stays pending until OnNPInitialized sets signingIn to false.
  /// </summary>
  protected virtual System.Collections.IEnumerator JobRegister()
  {
    signingIn = true;
    Sony.NP.Main.Initialize(Sony.NP.Main.kNpToolkitCreate_CacheTrophyIcons);
    while (signingIn)
      yield return null;
  }

  public override void OnUpdate()
  {
    Sony.NP.Main.Update();
  }

  /// <summary>
  /// For example, the SignIn(false) from OnNPInitialized is the first call, so it becomes
  /// SignIn(true), and later calls from the connection callbacks keep false. If the platform is
  /// already online, no job is pushed and no event is dispatched.
  /// </summary>
  public override void SignIn(bool showDialog)
  {
    if (firstTime)
    {
      showDialog = true;
      firstTime = false;
    }
    
    if (!IsOnline())
      BootMgr.inst.PushJob(JobSignIn(showDialog));
  }

  public override bool IsOnline()
  {
    return Sony.NP.User.IsSignedIn && Sony.NP.System.IsConnected && !flightMode;
  }

  public override bool IsSignedIn()
  {
    return Sony.NP.User.IsSignedIn;
  }

  public override bool IsConnected()
  {
    return Sony.NP.System.IsConnected && !flightMode;
  }

  /// <summary>
  /// With showDialog false, this reports the current state at once. With true, it waits for a
  /// sign-in callback to clear signingIn, then dispatches eventOnline or eventOffline from
  /// IsOnline.
  /// </summary>
  protected virtual System.Collections.IEnumerator JobSignIn(bool showDialog)
  {
    if (showDialog)
    {
      signingIn = true;
      Sony.NP.User.SignIn();

      while (signingIn)
        yield return null;
    }

    if (IsOnline())
      eventOnline.Dispatch();
    else
      eventOffline.Dispatch();
  }
      
  #region Callbacks

  protected virtual void OnNPInitialized(Sony.NP.Messages.PluginMessage msg)
  {
    signingIn = false;
    SignIn(false);
  }

  protected virtual void OnLog(Sony.NP.Messages.PluginMessage msg)
  {
  }
  
  protected virtual void OnLogWarning(Sony.NP.Messages.PluginMessage msg)
  {
    DebugInternal.LogWarning(msg.Text);
  }

  protected virtual void OnLogError(Sony.NP.Messages.PluginMessage msg)
  {
    DebugInternal.LogWarning(msg.Text);
  }

  protected virtual void OnSysEvent(Sony.NP.Messages.PluginMessage msg)
  {
    ResultCode result = new ResultCode();
    Sony.NP.System.GetLastError(ref result);
  }

  protected virtual void OnSysResume(Sony.NP.Messages.PluginMessage msg)
  {
    ResultCode result = new ResultCode();
    Sony.NP.System.GetLastError(ref result);
    
    eventSysResume.Dispatch();
  }

  /// <summary>
  /// A connection going up or down both call SignIn(false), which pushes a job only while offline,
  /// and that job reports the state through the events.
  /// </summary>
  protected virtual void OnConnectionUp(Sony.NP.Messages.PluginMessage msg)
  {
    ResultCode result = new ResultCode();
    Sony.NP.System.GetLastError(ref result);

    SignIn(false);
  }

  protected virtual void OnConnectionDown(Sony.NP.Messages.PluginMessage msg)
  {
    ResultCode result = new ResultCode();
    Sony.NP.System.GetLastError(ref result);

    SignIn(false);
  }

  protected virtual void OnSysMessageArrived(Sony.NP.Messages.PluginMessage msg)
  {
    ResultCode result = new ResultCode();
    Sony.NP.System.GetLastError(ref result);
  }

  /// <summary>
  /// With no job waiting, a sign-in that leaves the platform online dispatches eventOnline here.
  /// Otherwise the waiting job dispatches it.
  /// </summary>
  protected virtual void OnSignedIn(Sony.NP.Messages.PluginMessage msg)
  {
    ResultCode result = new ResultCode();
    Sony.NP.User.GetLastSignInError(ref result);

    flightMode = result.lastError == ErrorCode.NP_ERR_FAILED;

    if (signingIn)
      signingIn = false;
	else if (IsOnline())
	  eventOnline.Dispatch();
  }

  protected virtual void OnSignedOut(Sony.NP.Messages.PluginMessage msg)
  {
    ResultCode result = new ResultCode();
    Sony.NP.User.GetLastSignInError(ref result);

    if (signingIn)
      signingIn = false;
	else if (!IsOnline())
	  eventOffline.Dispatch();
  }

  protected virtual void OnSignInError(Sony.NP.Messages.PluginMessage msg)
  {
    ResultCode result = new ResultCode();
    Sony.NP.User.GetLastSignInError(ref result);
    
    // The SCE error code is written as eight uppercase hex digits.
    DebugInternal.LogWarning("Event: " + msg.type + " " + msg.Int + ": " + msg.Text + " " + result.className + ": " + result.lastError + ", sce error 0x" + result.lastErrorSCE.ToString("X8"));

    if (signingIn)
      signingIn = false;
	else if (!IsOnline())
	  eventOffline.Dispatch();
  }
  
  #endregion
  

  #region Networking Proxy

  /// <summary>
  /// The networking proxy methods are no-ops for this platform.
  /// </summary>
  public override void OnServerInitialized(UnityEngine.NetworkPlayer player)
  {
  }

  public override void OnPlayerConnected(UnityEngine.NetworkPlayer player)
  {
  }

  public override void OnPlayerDisconnected(UnityEngine.NetworkPlayer player)
  {
  }

  public override void OnConnectedToServer()
  {
  }

  public override void OnDisconnectedFromServer(UnityEngine.NetworkDisconnection info)
  {
  }

  public override void OnFailedToConnect(UnityEngine.NetworkConnectionError error)
  {
  }

  #endregion
}
