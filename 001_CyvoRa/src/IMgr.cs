/*
 * Base class for managers, with empty virtual hooks for lifecycle, level-loading and network
 * events for subclasses to override. InitMgr constructs a manager of type T, runs its OnInit and
 * registers it with BootMgr.
 */
using UnityEngine;

public class IMgr
{
  /////////////////////////////////
  // Core Methods
  /////////////////////////////////
  public virtual void OnInit() {}
  public virtual void OnAwake() {}
  public virtual void OnStart() {}
  public virtual void OnDestroy() {}
  public virtual void OnUpdate() {}
  public virtual void OnLateUpdate() {}

  /////////////////////////////////
  // Level Methods
  /////////////////////////////////
  public virtual void OnPreLoadLevel(bool bAdditive) {}
  public virtual void OnPostLoadLevel() {}

  /////////////////////////////////
  // Network Methods
  /////////////////////////////////
  public virtual void OnServerInitialized(NetworkPlayer player) {}
  public virtual void OnPlayerConnected(NetworkPlayer player) {}
  public virtual void OnPlayerDisconnected(NetworkPlayer player) {}
  public virtual void OnConnectedToServer() {}
  public virtual void OnDisconnectedFromServer(NetworkDisconnection info) {}
  public virtual void OnFailedToConnect(NetworkConnectionError error) {}

  /////////////////////////////////
  // Public Methods
  /////////////////////////////////
  public static void InitMgr<T>() where T : new()
  {
    // Casting through object accepts any T that has a parameterless constructor, but the cast
    // throws unless T derives from IMgr.
    IMgr kMgr = (IMgr)(object)new T();
    // OnInit runs before registration, so for Mgr subclasses inst is already set when BootMgr
    // receives the manager.
    kMgr.OnInit();
    BootMgr.inst.RegisterMgr(kMgr);
  }
}
