/*
 * Holds the single store platform implementation and the events that store code raises for
 * initialization and purchases. Each event agent is created in the constructor with this manager
 * as its owner, so listeners can attach before any platform is registered. RegisterPlatform
 * accepts only the first implementation and calls its OnRegister.
 */
using UnityEngine;
using System;
using DordaZo;

using EventAgent = DordaZo.EventAgent;

[Serializable]
public class StoreMgr : Mgr<StoreMgr>
{
  public EventAgent     eventInitializeCompleted;
  public EventAgent     eventInitializeFailed;
  public EventAgent     eventPurchaseStarted;
  public EventAgent     eventVerifyReceipt;
  public EventAgent     eventPurchaseCancelled;
  public EventAgent     eventPurchaseComplete;
  public EventAgent     eventPurchaseFailed;

  protected IStorePlatform storePlatformImpl;

  public StoreMgr() {
    eventInitializeCompleted = new EventAgent(this);
    eventInitializeFailed = new EventAgent(this);
    eventPurchaseStarted = new EventAgent(this);
    eventVerifyReceipt = new EventAgent(this);
    eventPurchaseCancelled = new EventAgent(this);
    eventPurchaseComplete = new EventAgent(this);
    eventPurchaseFailed = new EventAgent(this);
  }

  /// <summary>
  /// Later calls are ignored while a platform is set, and their OnRegister is never called.
  /// </summary>
  public virtual void RegisterPlatform(IStorePlatform impl) {
    if (platform == null) {
      storePlatformImpl = impl;
      storePlatformImpl.OnRegister();
    }
  }

  public virtual IStorePlatform platform { get { return storePlatformImpl; } }
}
