/*
 * Animates map decorations and level nodes. MapRat and MapWave ping-pong an object from its start
 * position along x or y. MapChars finds the scene node named after the last started level, places
 * the heroes there, and after two seconds tweens them along a "PathLevel" object's children, or
 * straight to the next open level's node, spending a stamina point through MapScene when the level
 * changes. MapChars_old places characters as a fraction along one of eight region paths instead.
 * MapLevel is a single level node: it waits for the server, subscribes to model events, and
 * redraws its stars, friend avatar, name and lock icon, while clicks go to MapScene.OnLevel.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.CompilerServices;
using UnityEngine;

[Serializable]
public class MapRat : MonoBehaviour
{
	public float kDeltaX;
	
	public float kTime;
	
	protected float kStartX;
	
	protected float kEndX;
	
	public virtual void MapWave()
	{
	}
	
	public virtual void Start()
	{
		kStartX = gameObject.transform.localPosition.x;
		// The tween runs between the start x and start minus kDeltaX in local space. For example,
		// a start of 100 with a delta of 40 moves between 100 and 60.
		kEndX = kStartX - kDeltaX;
		StartAnim();
	}
	
	protected virtual void StartAnim()
	{
		// The oncomplete entry names FlipRat, which mirrors the sprite, so it faces the way it
		// travels as the ping-pong reverses.
		iTween.MoveTo(gameObject, iTween.Hash(new object[]{
					"x",
					kEndX,
					"time",
					kTime,
					"easeType",
					"easeInOutQuad",
					"islocal",
					true,
					"looptype",
					"pingPong",
					"oncomplete",
					"FlipRat"
				}));
	}
	
	protected virtual void FlipRat()
	{
		// Negating the x scale mirrors the sprite, and a second call restores the original facing.
		float x = transform.localScale.x * -1;
		// localScale returns a Vector3 struct copy, so the value must be changed on a local and
		// assigned back.
		Vector3 scale = transform.localScale;
		scale.x = x;
		transform.localScale = scale;
	}
}
	
[Serializable]
public class MapWave : MonoBehaviour
{
	public float kDeltaY;
	
	public float kTime;
	
	protected float kStartY;
	
	protected float kEndY;
	
	public virtual void Start()
	{
		kStartY = gameObject.transform.localPosition.y;
		// Same scheme as MapRat but on y: a start of 0 with a delta of 10 bobs between 0 and -10,
		// with no flipping.
		kEndY = kStartY - kDeltaY;
		StartAnim();
	}
	
	protected virtual void StartAnim()
	{
		iTween.MoveTo(gameObject, iTween.Hash(new object[]{
					"y",
					kEndY,
					"time",
					kTime,
					"easeType",
					"easeInOutQuad",
					"islocal",
					true,
					"looptype",
					"pingPong"
				}));
	}
}

[Serializable]
public class MapChars : MonoBehaviour
{
	public MapScene kMapScene;
	
	public UISprite kWarrior;
	
	public UISprite kRanger;
	
	public UISprite kPrincess;
	
	/// <summary>
	/// Set by PlaceChars and read two seconds later by MoveToNewLevel. If it equals iLevelToMoveTo,
	/// the characters do not travel.
	/// </summary>
	protected int iStartLevel;
	
	protected int iLevelToMoveTo;
	
	/// <summary>
	/// Built by MoveToNewLevel and read by UpdateCharLoc on every tween update.
	/// </summary>
	protected Transform[] kPath;
	
	public virtual void Start()
	{
	}
	
	public virtual void StartWiggling()
	{
		// The three sprites use different periods (0.4, 0.5 and 0.45 seconds), so their swings
		// drift out of phase.
		iTween.RotateTo(kWarrior.gameObject, iTween.Hash(new object[]{
					"z",
					15,
					"time",
					0.4f,
					"easetype",
					"linear",
					"looptype",
					"pingPong"
				}));
		iTween.RotateTo(kRanger.gameObject, iTween.Hash(new object[]{
					"z",
					15,
					"time",
					0.5f,
					"easetype",
					"linear",
					"looptype",
					"pingPong"
				}));
		iTween.RotateTo(kPrincess.gameObject, iTween.Hash(new object[]{
					"z",
					15,
					"time",
					0.45f,
					"easetype",
					"linear",
					"looptype",
					"pingPong"
				}));
	}
	
	public virtual void PlaceChars()
	{
		// last opened level
		M3LevelData kLevel = M3Model.instance.GetLastLevelStarted();
		M3PlayerData kPlayer = M3Model.instance.m_kPlayer;
		
		// if null then there is no last level so get next one 
		if (kLevel == null)
		{
			kLevel = M3Model.instance.GetNextLevel();	
		}
		
		// get the current level and next level to move to based on world tour status
		if (kLevel != null) 
		{
			iStartLevel = kLevel.iLevel;
			// GetNextLevel returns the start level itself when the characters should not move.
			iLevelToMoveTo = GetNextLevel(kLevel);
		}
		else
		{
			DebugInternal.LogError("Level object not found so turning off chars");
			gameObject.SetActive(false);
			return;
		}
		
		// get the game object name
		string sLevelName = GetLevelString(iStartLevel);
			
		// If the node is missing, the group is hidden and no move is scheduled.
		if (GameObject.Find(sLevelName)) 
		{
			Transform tPos = (Transform)GameObject.Find(sLevelName).GetComponent(typeof(Transform));
			if (tPos) 
			{
				// Copies only the node's world x and y. The group keeps its own z.
				float xPos = tPos.position.x;
				Vector3 kTemp = gameObject.transform.position;
				kTemp.x = xPos;
				gameObject.transform.position = kTemp;
				
				float yPos = tPos.position.y;
				kTemp = gameObject.transform.position;
				kTemp.y = yPos;
				gameObject.transform.position = kTemp;
			}
			else
			{
				gameObject.SetActive(false);
			}
		}
		else 
		{
			gameObject.SetActive(false);
			return;
		}
		
		// Called by name after 2 seconds. MoveToNewLevel also spends a stamina point when the
		// level changes.
		Invoke("MoveToNewLevel", 2);
		
		StartWiggling();
	}
	
	// move to 
	public virtual void PutCharsOnLevel(int iLevel)
	{
		string sLevelName = GetLevelString(iLevel);
		// The node must exist, since Find returning null makes GetComponent throw.
		Transform tPos = (Transform)GameObject.Find(sLevelName).GetComponent(typeof(Transform));
		if (tPos) 
		{
			float xPos = tPos.position.x;
			Vector3 kTemp = gameObject.transform.position;
			kTemp.x = xPos;
			gameObject.transform.position = kTemp;
			
			float yPos = tPos.position.y;
			kTemp = gameObject.transform.position;
			kTemp.y = yPos;
			gameObject.transform.position = kTemp;
			
			// sound of characters moving from node to node
			Mgr<SoundMgr>.inst.PlayFx("HeroesMoveToNode");
		}
	}
	
	protected virtual void TestMove()
	{
		PlaceChars();	
	}
	
	/// <summary>
	/// Returns the level's own number unless the player allows character movement, the level names
	/// a next level, that level exists, and CanStartLevel reports it OPEN. In that case it returns
	/// the next level's number.
	/// </summary>
	protected virtual int GetNextLevel(M3LevelData kLevel)
	{
		int iNextLevel = kLevel.iLevel;
		if (M3Model.instance.m_kPlayer.MoveCharacters() == false) return iNextLevel;
		
		string next = kLevel.next;
		// An empty next name marks a level with nothing after it, so the start level is returned.
		if (next != string.Empty)
		{
			M3LevelData kNext = M3Model.instance.GetLevelByName(next);
			if (kNext != null)
			{
				M3LevelStatus iStatus = M3Model.instance.CanStartLevel(kNext);
				switch(iStatus) 
				{
					case M3LevelStatus.OPEN:
						iNextLevel = kNext.iLevel;
						break;
				}
			}	
		}
		
		return iNextLevel;
	}
	
	protected virtual string GetLevelString(int iLevel)
	{
		string sLevelName = "MapLevel" + iLevel.ToString();
		// Pads single digits to two characters: 3 gives "MapLevel03" and 12 gives "MapLevel12".
		if (iLevel < 10) sLevelName = "MapLevel0" + iLevel.ToString();	
		return sLevelName;
	}
	
	protected virtual string GetPathName(int iStartLevel, int iEndLevel)
	{
		// The path is named after the level before the destination: moving to level 8 looks up
		// "PathLevel07". The start level does not affect the name.
		int iLevel = iEndLevel - 1;
		string sPathName = "PathLevel" + iLevel;
		if (iLevel < 10) sPathName = "PathLevel0" + iLevel;	
		return sPathName;
	}
	
	protected virtual void UpdateCharLoc(float fPercent)
	{
		// Places the object at the given fraction of kPath, then pins local z to -100, overriding
		// the depth the path gives.
		iTween.PutOnPath(gameObject, kPath, fPercent);
		int fYPos = -100;
		Vector3 kTemp = gameObject.transform.localPosition;
		kTemp.z = fYPos;
		gameObject.transform.localPosition = kTemp;
	}
	
	public virtual void MoveToNewLevel()
	{
		string sPathName = GetPathName(iStartLevel, iLevelToMoveTo);
		GameObject kObj = null;
		// The path object is only looked up when the level changes. Otherwise kObj stays null and
		// the direct two-point route to the node is used.
		if (iStartLevel != iLevelToMoveTo) kObj = GameObject.Find(sPathName);
		if (kObj == null) 
		{
			string sLevelName = GetLevelString(iLevelToMoveTo);
			GameObject kLevel = GameObject.Find(sLevelName);
			if (kLevel != null)
			{
				Transform tPath2 = (Transform)GameObject.Find(sLevelName).GetComponent(typeof(Transform));
				// The route runs from the group's own transform to the target node.
				kPath = new Transform[2] {transform, tPath2};
			}
			else
			{
				// no next level. dont move
			}
		}
		else 
		{
			Transform tPath = (Transform)kObj.GetComponent(typeof(Transform));
			// The path's points are the path object's children, in their hierarchy order.
			kPath = new Transform[tPath.childCount] ;
			
			for(int i = 0; i < tPath.childCount; i++) 
			{
				kPath[i] = tPath.transform.GetChild(i);
			}
		}
		
		// Tweens a value from 0 to 1 over 5 seconds with ease-out and feeds each value to
		// UpdateCharLoc. No tween starts if no route was ever built.
		if (kPath != null) iTween.ValueTo(gameObject, iTween.Hash(new object[]{
					"from",
					0,
					"to",
					1,
					"time",
					5,
					"easetype",
					"easeOutQuad",
					"onupdate",
					"UpdateCharLoc"
				}));
				
		// dont play move sound when not moving
		if (iStartLevel != iLevelToMoveTo) 
		{
			Mgr<SoundMgr>.inst.PlayFx("HeroesMoveToNode");
			Mgr<SoundMgr>.inst.PlayFx("UnlockLevel");
			
			// Stamina is only spent when the characters actually travel to a new level.
			kMapScene.LoseStaminaPoint();
		}
	}
}

[Serializable]
public class MapCharsPath : MonoBehaviour
{
	public Transform[] kPath;
	
	public virtual void OnDrawGizmos()
	{
		// Draws the path in the editor scene view only when points are assigned.
		if(kPath != null)
			iTween.DrawPath(kPath);
	}
}

[Serializable]
public class MapChars_old : MonoBehaviour
{
	public UISprite kWarrior;
	
	public UISprite kRanger;
	 
	public UISprite kWorker;
	 
	public UISprite kPriest;
	 
	public MapCharsPath kRegionPath1;
	 
	public MapCharsPath kRegionPath2;
	 
	public MapCharsPath kRegionPath3;
		
	public MapCharsPath kRegionPath4;
	 
	public MapCharsPath kRegionPath5;
	 
	public MapCharsPath kRegionPath6;
	 
	public MapCharsPath kRegionPath7;
	
	public MapCharsPath kRegionPath8;
	
	protected MapCharsPath kCurrPath;
	
	protected int iCurrRegion;
	
	protected float fCurrPercent;
	
	public virtual void Start()
	{
	}
	
	public virtual void PlaceChars()
	{
		// last opened level
		M3LevelData kLevel = M3Model.instance.GetLastLevelStarted();
		M3PlayerData kPlayer = M3Model.instance.m_kPlayer;
		
		// Defaults to the player's m_iLevels count. If a level was started, it uses that level's
		// number minus one, so last started level 5 gives index 4.
		int iStart = kPlayer.m_iLevels;
		if (kLevel != null) iStart = kLevel.iLevel - 1;
		
		SetCurrPath(iStart);
		
		fCurrPercent = GetLevelPercent(iStart);
		UpdateCharLoc(fCurrPercent);
		
		/*  compare the last opened level to the most recent level unlocked */
		if (kLevel != null) MoveToNewLoc(kPlayer.m_iLevels);
		
		StartWiggling();
	}
	
	protected virtual void SetCurrPath(int iLevel)
	{
		// The region lookup must return a region. Region numbers 1 to 8 select the matching path,
		// and any other number leaves kCurrPath unchanged.
		M3MapRegion kRegion = M3Model.instance.GetMapRegionForLevel(iLevel);
		iCurrRegion = kRegion.iRegion;
		
		switch(iCurrRegion)
		{
			case 1:
				kCurrPath = kRegionPath1;
				break;
			case 2:
				kCurrPath = kRegionPath2;
				break;
			case 3:
				kCurrPath = kRegionPath3;
				break;
			case 4:
				kCurrPath = kRegionPath4;
				break;
			case 5:
				kCurrPath = kRegionPath5;
				break;
			case 6:
				kCurrPath = kRegionPath6;
				break;
			case 7:
				kCurrPath = kRegionPath7;
				break;
			case 8:
				kCurrPath = kRegionPath8;
				break;
		}
	}
	
	protected virtual float GetLevelPercent(int iLevel)
	{
		// Maps a level index onto the path's point range: with 5 points, index 2 gives 2 / 4 =
		// 0.5.
		float fLastIndex = kCurrPath.kPath.Length - 1;
		return (float)iLevel / fLastIndex;
	}
	
	/***
	 * iNewLevel : id for the opened level coming from playerdata 
	 ***/
	public virtual void MoveToNewLoc(int iNewLevel)
	{
		SetCurrPath(iNewLevel);
		
		float fTo = GetLevelPercent(iNewLevel);
		// Waits 2 seconds, then tweens for 4 seconds from the current fraction to the target on
		// the newly selected path.
		iTween.ValueTo(gameObject, iTween.Hash(new object[]{
					"from",
					fCurrPercent,
					"to",
					fTo,
					"delay",
					2,
					"time",
					4,
					"easetype",
					"easeOutQuad",
					"onupdate",
					"UpdateCharLoc"
				}));
		
		// Set to the target right away, while the tween is still running, not when it finishes.
		fCurrPercent = fTo;
	}
	
	protected virtual void UpdateCharLoc(float fPercent)
	{
		iTween.PutOnPath(gameObject, kCurrPath.kPath, fPercent);
	}
	
	public virtual void StartWiggling()
	{
		// Four sprites with periods of 0.4, 0.5, 0.45 and 0.6 seconds swing out of phase.
		iTween.RotateTo(kWarrior.gameObject, iTween.Hash(new object[]{
					"z",
					15,
					"time",
					0.4f,
					"easetype",
					"linear",
					"looptype",
					"pingPong"
				}));
		iTween.RotateTo(kRanger.gameObject, iTween.Hash(new object[]{
					"z",
					15,
					"time",
					0.5f,
					"easetype",
					"linear",
					"looptype",
					"pingPong"
				}));
		iTween.RotateTo(kWorker.gameObject, iTween.Hash(new object[]{
					"z",
					15,
					"time",
					0.45f,
					"easetype",
					"linear",
					"looptype",
					"pingPong"
				}));
		iTween.RotateTo(kPriest.gameObject, iTween.Hash(new object[]{
					"z",
					15,
					"time",
					0.6f,
					"easetype",
					"linear",
					"looptype",
					"pingPong"
				}));
	}
}

[Serializable]
public class MapLevel : MonoBehaviour
{
	public string sLevelId;
	
	public UILabel txtName;
	
	public MapScene kMapScene;
	
	public UISprite kLockIcon;
	
	public UISprite kLevelBanner;
	
	public UISprite kBonusStars;
	
	public UITexture kFriend1;
	
	public UITexture kFriend2;
	
	public UITexture kFriend3;
	
	public M3Friend m_kFriend;
	
	public Transform kLevelUnlockParticles;
	
	protected M3LevelData m_kLevelData;
	
	/// <summary>
	/// Nonzero while an avatar request is pending, so OnDestroy can cancel it. LoadImage resets it
	/// to 0.
	/// </summary>
	protected int m_requestId;
	
	public virtual void Start()
	{
		m_requestId = 0;
		StartCoroutine(JobUpdateLevel());
	}
	
	public virtual void OnDestroy()
	{
		// Removes each handler UpdateLevel added. The bridge handler is only removed for bridge
		// levels, matching the condition it was added under.
		if (m_requestId > 0) Mgr<SocialMgr>.inst.CancelAvatarTexture(m_requestId);
		M3Model.instance.eventLevelSelected = M3Model.instance.eventLevelSelected - new DordaZo.EventDelegate(OnHighlightLevel);
		M3Model.instance.eventLevelDeSelected = M3Model.instance.eventLevelDeSelected - new DordaZo.EventDelegate(OnCancelHighlight);
		M3Model.instance.eventStamina = M3Model.instance.eventStamina - new DordaZo.EventDelegate(OnStamina);
		M3Model.instance.eventLoaded = M3Model.instance.eventLoaded - new DordaZo.EventDelegate(OnLoaded);
		if (m_kLevelData != null && m_kLevelData.bridgeIndex > 0) M3Model.instance.eventBridge = M3Model.instance.eventBridge - new DordaZo.EventDelegate(OnBridge);
		
		ISocialPlatform kFacebook = Mgr<SocialMgr>.inst.facebook;
		if (kFacebook != null) kFacebook.eventAuthenticated = kFacebook.eventAuthenticated - new DordaZo.EventDelegate(OnFacebookEvent);
	}
	
	protected virtual IEnumerator JobUpdateLevel() 
	{
		while(M3Server.inst == null) yield return null;
		UpdateLevel();
	}
	
	protected virtual void UpdateLevel()
	{
		M3Model.instance.eventLevelSelected = M3Model.instance.eventLevelSelected + new DordaZo.EventDelegate(OnHighlightLevel);
		M3Model.instance.eventLevelDeSelected = M3Model.instance.eventLevelDeSelected + new DordaZo.EventDelegate(OnCancelHighlight);
		M3Model.instance.eventStamina = M3Model.instance.eventStamina + new DordaZo.EventDelegate(OnStamina);
		M3Model.instance.eventLoaded = M3Model.instance.eventLoaded + new DordaZo.EventDelegate(OnLoaded);
		// sLevelId must resolve to a level, since bridgeIndex is read from it right away.
		m_kLevelData = M3Model.instance.GetLevelByName(sLevelId);
		// Only levels with a positive bridgeIndex listen for bridge events.
		if (m_kLevelData.bridgeIndex > 0) M3Model.instance.eventBridge = M3Model.instance.eventBridge + new DordaZo.EventDelegate(OnBridge);
		
		ISocialPlatform kFacebook = Mgr<SocialMgr>.inst.facebook;
		if (kFacebook != null) kFacebook.eventAuthenticated = kFacebook.eventAuthenticated + new DordaZo.EventDelegate(OnFacebookEvent);
		
		UpdateMe();
	}
	
	protected virtual void UpdateMe()
	{
		bool[] iStars = M3Model.instance.GetPlayerStars(m_kLevelData.iLevel);
		int iTotStars = 0;
		// Counts lit stars: [true, false, true] gives 2, which shows "level_Complete2". Zero hides
		// the badge through alpha, and counts above 3 match no case.
		for (int i=0; i<iStars.Length; i++) if (iStars[i]) iTotStars += 1;
		
		switch(iTotStars) 
		{
			case 0:
				kBonusStars.alpha = 0;
			break;
			case 1:
				kBonusStars.spriteName = "level_Complete1";
				kBonusStars.alpha = 1;
			break;
			case 2:
				kBonusStars.spriteName = "level_Complete2";
				kBonusStars.alpha = 1;
			break;
			case 3:
				kBonusStars.spriteName = "level_Complete3";
				kBonusStars.alpha = 1;
			break;
		}
		
		UpdateFriend();
		UpdateStatus();
	}
	
	protected virtual void OnFacebookEvent(EventData kEvent)
	{
		UpdateFriend();
	}
	
	protected virtual void UpdateFriend()
	{
		// All three avatar slots are hidden first. Only kFriend1 is shown again, by LoadImage.
		kFriend1.gameObject.SetActive(false);
		kFriend2.gameObject.SetActive(false);
		kFriend3.gameObject.SetActive(false);
		
		m_kFriend = M3Server.inst.GetFriendAtLevel(m_kLevelData.iLevel);
		if (m_kFriend != null)
		{
			// The callback can arrive after this node is destroyed. LoadImage guards with this !=
			// null, which Unity reports as true for destroyed objects.
			m_requestId = Mgr<SocialMgr>.inst.GetAvatarTexture(m_kFriend, delegate(Texture2D cachedTexture)
			{
				LoadImage(cachedTexture);
			});
		}
	}
	
	protected virtual void LoadImage(Texture2D cachedTexture)
	{
		if (this != null) 
		{
			kFriend1.mainTexture = cachedTexture;
			kFriend1.gameObject.SetActive(true);
			m_requestId = 0;
		}
	}
	
	public virtual void OnLoaded(EventData kEvent)
	{
		UpdateMe();
	}
	
	public virtual void OnStamina(EventData kEvent)
	{
		UpdateStatus();
	}
	
	public virtual void OnBridge(EventData kEvent)
	{
		UpdateStatus();
	}
	
	protected virtual void UpdateStatus()
	{
		// LOCKED and NEED_ITEM share the "MapLocked" text. NEED_STAMINA shows the level's real
		// name with no lock, like OPEN.
		M3LevelStatus iStatus = M3Model.instance.CanStartLevel(m_kLevelData);
		
		switch(iStatus) 
		{
			case M3LevelStatus.OPEN:
				txtName.text = Mgr<LocalizationMgr>.inst.StringLookup(m_kLevelData.sId);
				UpdateLockIcon(false, false);
				break;
			case M3LevelStatus.LOCKED:
				txtName.text = Mgr<LocalizationMgr>.inst.StringLookup("MapLocked");
				UpdateLockIcon(true, true);
				break;
			case M3LevelStatus.NEED_FRIENDS:
				txtName.text = Mgr<LocalizationMgr>.inst.StringLookup("MapNeedFriends");
				UpdateLockIcon(false, false);
				break;
			case M3LevelStatus.NEED_ITEM:
				txtName.text = Mgr<LocalizationMgr>.inst.StringLookup("MapLocked");
				UpdateLockIcon(true, true);
				break;
			case M3LevelStatus.NEED_WOOD:
				txtName.text = Mgr<LocalizationMgr>.inst.StringLookup("MapNeedWood");
				UpdateLockIcon(true, true);
				break;
			case M3LevelStatus.NEED_STONE:
				txtName.text = Mgr<LocalizationMgr>.inst.StringLookup("MapNeedStone");
				UpdateLockIcon(true, true);
				break;
			case M3LevelStatus.NEED_STAMINA:
				txtName.text = Mgr<LocalizationMgr>.inst.StringLookup(m_kLevelData.sId);
				UpdateLockIcon(false, false);
				break;
			case M3LevelStatus.NEED_REGION:
				txtName.text = Mgr<LocalizationMgr>.inst.StringLookup("MapNeedRegion");
				UpdateLockIcon(true, true);
				break;
			case M3LevelStatus.NEED_REGION_BRIDGE:
				txtName.text = Mgr<LocalizationMgr>.inst.StringLookup("MapNeedRegionBridge");
				UpdateLockIcon(false, false);
				break;
			default:
				DebugInternal.LogError("Unknown level status: " + iStatus);
				break;
		}
	}
	
	protected virtual void UpdateLockIcon(bool bShow, bool bUseLock) 
	{
		// Showing with bUseLock false leaves the icon unchanged. Every call here passes either
		// (true, true) or (false, false).
		if (bShow) 
		{
			if (bUseLock) 
			{
				kLockIcon.spriteName = "level_LockSM";
				kLockIcon.alpha = 1;
				// MakePixelPerfect resizes the sprite to its native pixel size after the sprite
				// change.
				kLockIcon.MakePixelPerfect();
			}
		} 
		else 
		{
			kLockIcon.alpha = 0;	
		}
	}
	
	public virtual void SetData(M3LevelData data)
	{
		m_kLevelData = data;
		// Shows the raw id without localization. UpdateStatus writes the localized text when it
		// runs.
		if (data != null) txtName.text = m_kLevelData.sId;
	}
	
	public virtual void OnLevelClicked()
	{
		kMapScene.OnLevel(m_kLevelData);	
	}
	
	protected virtual void OnHighlightLevel(EventData kEvent)
	{
		M3Events kLocEvent = kEvent as M3Events;
		string sTemp = kLocEvent.GetData();
		
		// Every node receives the event, and only the node whose id matches the event data centres
		// the map on itself.
		if (sLevelId == sTemp) HighlightLevel();
	}
	
	public virtual void HighlightLevel()
	{
		RegionDrag.inst.CenterAround(transform.position);
	}
	
	public virtual void StartLevelSelection()
	{
		// Pulses the local scale between its current value and 1.3 every 0.5 seconds until
		// EndLevelSelection runs.
		Vector3 kTo = new Vector3(1.3f, 1.3f, 1.3f);
		iTween.ScaleTo(gameObject, iTween.Hash(new object[]{
					"time",
					0.5f,
					"scale",
					kTo,
					"islocal",
					true,
					"easeType",
					"easeOutQuad",
					"looptype",
					"pingPong"
				}));
	}
	
	public virtual void EndLevelSelection()
	{
		// Stopping all tweens on the object before resetting the scale keeps the pulse from
		// overwriting the reset.
		iTween.Stop(gameObject);
		gameObject.transform.localScale = new Vector3(1, 1, 1);
	}
	
	public virtual void CenterItem()
	{
	}
	
	public virtual void OnCancelHighlight(EventData kEvent)
	{
		// There is no id check, so a deselect event ends the pulse on every level node.
		EndLevelSelection();
	}
}
