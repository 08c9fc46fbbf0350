/*
 * Keeps the HUD's stamina, wood (shown as diamonds), gold and star labels and its Facebook login
 * panels in step with the model, store, social and server singletons. Start hides the three
 * panels, subscribes handlers to model, store, Facebook and server events, and then fills every
 * label once. OnDestroy removes the same subscriptions and cancels any pending avatar request.
 * Handlers called with null only refresh text, while a real event also repositions the table.
 * Update polls the stamina countdown each frame, and OnFacebookEvent chooses the offline,
 * logged-out or logged-in panel from connection and authentication state.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class UIPlayerStuff : MonoBehaviour
{
	public MasterUIScene kScene;
  
	public UILabel txtStamina;
	public UILabel txtDiamonds;
	public UILabel txtGold;
	public UILabel txtStars;	
  	public UITable playerStuffTable;
	public UILabel txtStaminaCounter;
	public UITexture kFBImage;
	public Transform kLoggedIn;
	public Transform kLoggedOut;	
	public Transform kOffline;
	
	public UILabel txtStaminaPoint;
	
	/// <summary>
	/// Last countdown value shown. UpdateStamina redraws only when this changes, unless forced.
	/// </summary>
	protected int iCurrSeconds = 0;
	/// <summary>
	/// Id of the pending avatar download. 0 means none, and OnDestroy cancels only positive ids.
	/// </summary>
	protected int m_avatarRequestId = 0;
	/// <summary>
	/// Time of the last accepted Facebook click, used to drop clicks that come within one second of
	/// it.
	/// </summary>
	protected float fLastTimeClicked;
	
	public virtual void Start()
	{
		// Starting from Time.time means a click in the first second after Start is also ignored.
		fLastTimeClicked = Time.time;
		
		kLoggedOut.gameObject.SetActive(false);
		kLoggedIn.gameObject.SetActive(false);
		kOffline.gameObject.SetActive(false);
		
    	M3Model.instance.eventGold += OnGold;
    	M3Model.instance.eventWood += OnDiamonds;
		M3Model.instance.eventStamina += OnStamina;
		M3Model.instance.eventStars += OnStars;
    
		Mgr<StoreMgr>.inst.eventPurchaseStarted += OnGold;
		Mgr<StoreMgr>.inst.eventVerifyReceipt += OnGold;
	    
		// The Facebook object may be absent. When it is present, the handler also runs at once so
		// the panel shows the current state without waiting for an event.
		if (Mgr<SocialMgr>.inst.facebook != null)
		{
			Mgr<SocialMgr>.inst.facebook.eventAuthenticated += OnFacebookEvent;		
			OnFacebookEvent(null);
		}
	
		if (M3Server.inst)
		{
			M3Server.inst.eventDone += OnServerReady;
			M3Server.inst.eventError += OnServerError;
		}
		
		iCurrSeconds = 0;
		m_avatarRequestId = 0;
		HideStaminaPoint();
		UpdatePlayer();
	}
  
  	protected virtual void UpdatePlayer()
	{
		// Each null call only refreshes text, and stamina is forced, so the single Reposition
		// below lays out the table once.
		OnStamina(null);
		OnDiamonds(null);
		OnGold(null);
		OnStars(null);
		playerStuffTable.Reposition();
	}
  
	public virtual void OnDestroy()
	{
		// Need to release for NGUI to be properly destroyed.
		kFBImage = null;
		
		M3Model.instance.eventStamina -= OnStamina;
		M3Model.instance.eventGold -= OnGold;
    	M3Model.instance.eventWood -= OnDiamonds;
		M3Model.instance.eventStars -= OnStars;

		Mgr<StoreMgr>.inst.eventPurchaseStarted -= OnGold;
		Mgr<StoreMgr>.inst.eventVerifyReceipt -= OnGold;

		if (Mgr<SocialMgr>.inst.facebook != null)
			Mgr<SocialMgr>.inst.facebook.eventAuthenticated -= OnFacebookEvent;		
		
		if (M3Server.inst)
		{
			M3Server.inst.eventDone -= OnServerReady;
			M3Server.inst.eventError -= OnServerError;
		}

		// Cancels an avatar download whose result LoadImage has not yet received.
		if (m_avatarRequestId > 0)
			Mgr<SocialMgr>.inst.CancelAvatarTexture(m_avatarRequestId);
	}
  
	protected virtual void OnServerReady(EventData kEvent)
	{
		UpdatePlayer();
		OnFacebookEvent(null);
	}
  
	protected virtual void OnServerError(EventData kEvent)
	{
		OnFacebookEvent(null);
	} 
	
	protected virtual void OnStamina(EventData kEvent)
	{
		// A real event repositions the table, and force redraws even when the countdown has not
		// changed.
		UpdateStamina(kEvent != null, true);
	}
	
	protected virtual void OnDiamonds(EventData kEvent)
	{
		txtDiamonds.text = M3Model.instance.GetWood().ToString();
		
		if (kEvent != null)
			playerStuffTable.Reposition();
	}
	
	protected virtual void OnGold(EventData kEvent)
	{
		txtGold.text = M3Model.instance.GetGold().ToString();
		
		if (kEvent != null)
			playerStuffTable.Reposition();
	}
	
	protected virtual void OnStars(EventData kEvent)
	{
		txtStars.text = M3Model.instance.GetTotalStars().ToString();
	
		if (kEvent != null)
			playerStuffTable.Reposition();	
	}
  
	public virtual void OnBuyStamina()
	{
		StoreScene.SetTarget(StorePanelType.STAMINA);    
		kScene.TurnOnSubnav();
		kScene.GoToScene(SceneName.STORE);
	}
  
	public virtual void OnBuyGold()
	{
	    StoreScene.SetTarget(StorePanelType.MENU);    
	    kScene.TurnOnSubnav();
	    kScene.GoToScene(SceneName.STORE);
	}
  
	public virtual void OnBuyDiamonds()
	{
     	kScene.TurnOnSubnav();
    	kScene.GoToScene(SceneName.SOCIAL);    
	}
  
	public virtual void OnDailyChallenge()
	{
		kScene.TurnOnSubnav();
		kScene.GoToScene(SceneName.SOCIAL);    
	}
  
	public virtual void OnFacebook()
	{
		// Clicks within one second of the last accepted one are dropped without a sound or any
		// action.
		float fDeltaTime = Time.time - fLastTimeClicked;
		
		if (fDeltaTime > 1f)
		{		
			fLastTimeClicked = Time.time;
		
			Mgr<SoundMgr>.inst.PlayFx("NewPlayerStart");
		
			// While offline, a click only starts a connection attempt. Once connected, it logs in
			// or just refreshes the panel.
			if (M3Server.inst.IsConnected())
			{
				if (Mgr<SocialMgr>.inst.facebook.authenticated == false)
					Mgr<SocialMgr>.inst.facebook.Login(true);
				else
					OnFacebookEvent(null);
			}
			else
				M3Server.inst.AttemptToConnect();
		}
	}	
	
	//-------------------------------------
	// Page update
	
	private void OnFacebookEvent(EventData @event)
	{
		// Connection is checked before login, so a player without a server connection sees the
		// offline panel whatever their login state.
		if (M3Server.inst != null && M3Server.inst.IsConnected())
	    {
            if (Mgr<SocialMgr>.inst.facebook.authenticated == true)
			{
				ShowFacebookLoggedIn();
				// Dispatches the stamina event, which reaches OnStamina through the subscription
				// made in Start.
				M3Model.instance.eventStamina.Dispatch();
			}
			else
				ShowFacebookNotLoggedIn();
		}
		else
        	ShowOffline();
	}
  
	protected virtual void ShowOffline() 
	{	
		kLoggedIn.gameObject.SetActive(false);
		kLoggedOut.gameObject.SetActive(false);
		kOffline.gameObject.SetActive(true);
	}	
  
	protected virtual void ShowFacebookLoggedIn()
	{
		var kUser = Mgr<SocialMgr>.inst.facebook.user;
		
		// The guest name is used when there is no user record, and no avatar is requested in that
		// case.
		string name = Mgr<LocalizationMgr>.inst.StringLookup("FBGuestName");
		
		if (kUser != null)
		{
		    name = kUser.name;
      		m_avatarRequestId = Mgr<SocialMgr>.inst.GetAvatarTexture(kUser, LoadImage);
		}
		
    	string text = Mgr<LocalizationMgr>.inst.StringLookup("FBWelcomeShort",
																new Hashtable() {{"name", name}});
	    kLoggedIn.gameObject.SetActive(true);
	    kLoggedOut.gameObject.SetActive(false);
		kOffline.gameObject.SetActive(false);
	}
    
	protected virtual void LoadImage(Texture2D cachedTexture) 
	{
		// this != null is Unity's destroyed-object test, which covers a callback that arrives
		// after the component is gone.
		if (this != null && kFBImage != null)
		{
			kFBImage.mainTexture = cachedTexture;
			kFBImage.gameObject.SetActive(true);
			// Clearing the id marks the download as finished, so OnDestroy does not cancel it.
			m_avatarRequestId = 0;
		}
	}
  
	protected virtual void ShowFacebookNotLoggedIn()
	{
	    kLoggedIn.gameObject.SetActive(false);
		kLoggedOut.gameObject.SetActive(true);
		kOffline.gameObject.SetActive(false);
	}
  
	public virtual void ShowLogoutConfirm()
	{
		kScene.ShowLogoutConfirmation();
	}
  	
	public virtual void OnLogout()
	{
		if (Mgr<SocialMgr>.inst.facebook.authenticated == true)
			Mgr<SocialMgr>.inst.facebook.Logout();		
		
		ShowFacebookNotLoggedIn();
	}
	
	public virtual void LoseAStamina()
	{	
		// Resets y to 0 each time, so every lost stamina point floats up from the same start.
		txtStaminaPoint.gameObject.transform.localPosition = 
				new Vector3(txtStaminaPoint.gameObject.transform.localPosition.x, 0, 
								txtStaminaPoint.gameObject.transform.localPosition.z);
		txtStaminaPoint.gameObject.SetActive(true);
		
		// Floats the label to local y 125 over 2 seconds, after which iTween calls
		// HideStaminaPoint by name on this object.
		iTween.MoveTo(txtStaminaPoint.gameObject, iTween.Hash(
			"y", 125,
			"islocal", true,
			"easetype", "easeOutQuad",
			"time", 2,
			"oncomplete", "HideStaminaPoint" ,
			"oncompletetarget", this.gameObject));
	}
	
	public virtual void HideStaminaPoint()
	{
		txtStaminaPoint.gameObject.SetActive(false);
	}
	
	public virtual void Update()
	{
		// Polled each frame, but it redraws and repositions only when the countdown value changes.
		UpdateStamina(true, false);
	}	
	
	protected virtual void UpdateStamina(bool reposition, bool force)
	{
		int iNextStamina = M3Model.instance.GetNextStamina();
		
		if (force || iNextStamina != iCurrSeconds)
		{
			iCurrSeconds = iNextStamina;
			
			string kStamina = M3Model.instance.GetStamina().ToString();
			
			// Infinite stamina takes priority, and a negative countdown shows only the count.
			// Example: 3 stamina with 90 seconds left shows 3 followed by the formatted 90 seconds
			// in parentheses.
			if (M3Model.instance.HasInfiniteStamina())	
				txtStamina.text = Mgr<LocalizationMgr>.inst.StringLookup("mapInfiniteStamina");
			else if (iNextStamina >= 0)
				txtStamina.text = kStamina + " (" + TimeUtils.DurationToString(iNextStamina) + ")";
			else
				txtStamina.text = kStamina;
			
			if (reposition)			
				playerStuffTable.Reposition();
		}
	}
}
