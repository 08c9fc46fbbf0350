/*
 * Represents one board piece. It holds the piece's type, its folded base type, its grid location,
 * selection state and a bonus label, and it forwards touches to its Match3Board when clickable and
 * ready. A static sprite-name table is indexed by tile type and shared by every tile; it can be
 * rewritten at runtime and each tile picks up the change on its next UpdateSprite. InitTile must
 * run before any path that uses the board reference. Removal is driven by m_iExit in ExitStage, by
 * FlyToQueue (a curved flight that queues an attack and then calls DoneFlying), or by MoveDown,
 * whose falling coroutine ends in DoneFalling.
 */
using System;
using UnityEngine;
using Boo.Lang;
using System.Collections;

[Serializable]
public class Match3Tile : InputHandler
{
	// Board Logic
	private Match3Board m_kBoard = null;
	/// <summary>
	/// Shared by all tiles: each Awake takes the current value as m_id and then increments it, so
	/// the first tile gets id 1.
	/// </summary>
	[NonSerialized]
	protected static int	s_nextId = 1;
	public int m_id = 0;
	public Transform	specialTileParticles;
	
	public bool bSliding;

	// Tile Match Logic
	public TileType tileType;
	public TileType baseTileType;
	public Vector2 tileLocation;
	public Vector2 tempTileLocation;
	public Vector3 tilePosition;
	public bool bClickable;
	public bool bDestroyed;
	public bool tileSelected;
	/// <summary>
	/// Guards ShowPotentialMatch and CancelPotentialMatch so the 1.8 z shift is applied once and
	/// undone once.
	/// </summary>
	protected bool isPotentialMatch = false;
	/// <summary>
	/// Set false by Matched and true again by ChangeMaterial or MoveComplete; OnTouchDown only
	/// reports clicks while this is true.
	/// </summary>
	public bool m_bReady = true;
	public TileMatchSpecial m_iSpecial;

	// Tile Stage Logic
	public TileExit m_iExit;
	/// <summary>
	/// Set by M5Split and cleared by InitTile; CanCombine returns its negation.
	/// </summary>
	public bool m_bSplitter = false;

	// Sprite Display
	public	UISprite spriteScript;
	public	UILabel txtLabel;
	public int m_bonusCount;
	public int m_bonusMultiplier;

	[NonSerialized]
	static private Color colorNormal = new Color(1, 1, 1, 1);
	[NonSerialized]
	static private Color colorSelected = new Color(0.8f, 0.0f, 0.0f, 1);
	[NonSerialized]
	static private Color colorHighlight = new Color(0.8f, 0.8f, 0.0f, 1);
	[NonSerialized]
	static public TileType TILE_SIMPLE_COUNT = TileType.TILE_WILD;
	[NonSerialized]
	static public TileType TILE_WILD = TileType.TILE_WILD;
	[NonSerialized]
	static public TileType TILE_SMASH = (TileType)(-1), TILE_CASTLE_BOMB = (TileType)(-1); // no such tiles in this game: the computer player's branches for them stay inactive
	[NonSerialized]
	static public TileType TILE_MATCHING_ALLOWED = TileType.TILE_M5;
	[NonSerialized]
	static public TileType TILE_OFFBOTTOM = TileType.TILE_PRINCESS;
	[NonSerialized]
	static public TileType TILE_CLICKING_ALLOWED = TileType.TILE_MEGA;
	[NonSerialized]
	static public float TILE_Z = 0.05f;

	[NonSerialized]
	static float EXITSTAGE_RESOURCE_SPEED = 0.5f;

	[NonSerialized]
	static float EXITSTAGE_DURATION = 0.75f;

	/// <summary>
	/// Not assigned in this class, so it keeps the default 0f as the delay ExitStage passes to
	/// Invoke for EXIT_CHANGE.
	/// </summary>
	[NonSerialized]
	static float EXITCHANGE_DURATION;

	/// <summary>
	/// Static initializers run in textual order, so EXITSTAGE_DURATION already holds 0.75 here;
	/// declaring this table above it would give a time of 0. "onComplete" names the method iTween
	/// calls on this object when the scaling ends.
	/// </summary>
	[NonSerialized]
	static Hashtable SCALE_OUT_HASH = new Hashtable(){
		{"scale", new Vector3(0.6f, 0.6f, 0.6f)},
		{"time", EXITSTAGE_DURATION},
		{"onComplete", "DestroyObject"},
		{"easeType", "easeInQuad"}
	};

	[NonSerialized]
	static Hashtable POP_HASH = new Hashtable(){
		{"scale", new Vector3(2.5f, 2.5f, 2.5f)},
		{"time", EXITSTAGE_DURATION},
		{"onComplete", "DestroyObject"},
		{"easeType", "easeInQuad"}
	};

	/// <summary>
	/// Not assigned in this class; ShowAsSelected(false) tweens the scale to this value.
	/// </summary>
	[NonSerialized]
	static public float	FSCALE;
	[NonSerialized]
	static public float	PRESSEDSCALE = 1.3f;

	// Sprites
	[NonSerialized]
	static public string[]		aHeroAliveSpriteNames= new string[] {
		"gt_Sword",
		"gt_Gun",
		"gt_Bomb",
		"gt_Heart",
		"gt_Cake",
		"gt_GreenDiamond"
	};

	[NonSerialized]
	static public string[]		aHeroDeadSpriteNames = new string[] {
		"gt_Red",
		"gt_Yellow",
		"gt_Orange",
		"gt_Blue",
		"gt_Purple",
		"gt_Green"
	};

	/// <summary>
	/// Indexed by (int)tileType, with 42 entries: slots 0-9, then four groups of seven (10-16,
	/// 17-23, 24-30, 31-37), then 38-41. SetBaseTileType and ChangeMaterial rely on this grouping.
	/// </summary>
	[NonSerialized]
	static string[]		aSpriteNames = new string[] {
		"gt_Sword",
		"gt_Gun",
		"gt_Bomb",
		"gt_Heart",
		"gt_Cake",
		"gt_GreenDiamond",
		"gt_Stone",
		"gt_DeathTile",
		"gt_BlueBomb",
		"gt_Rainbow",
		
		"gt_Sword",
		"gt_Gun",
		"gt_Bomb",
		"gt_Heart",
		"gt_Cake",
		"gt_GreenDiamond",
		"gt_Stone",
		
		"gt_Sword",
		"gt_Gun",
		"gt_Bomb",
		"gt_Heart",
		"gt_Cake",
		"gt_GreenDiamond",
		"gt_Stone",
		
		"gt_Sword",
		"gt_Gun",
		"gt_Bomb",
		"gt_Heart",
		"gt_Cake",
		"gt_GreenDiamond",
		"gt_Stone",
		
		"gt_Sword",
		"gt_Gun",
		"gt_Bomb",
		"gt_Heart",
		"gt_Cake",
		"gt_GreenDiamond",
		"gt_Stone",
		
		"gt_Rainbow",
		"gt_Princess",
		"gt_Castle",
		"mega"
	};

	/// <summary>
	/// Holds the most recently instantiated particle object; StopSpecialParticles destroys whatever
	/// this references.
	/// </summary>
	protected Transform	m_kParticles = null;

	// M5 Specific
	public Vector3[]	m_kCurvePoints = null;

	/// <summary>
	/// Stored by FlyToQueue and handed to QueueAttack when the flight ends; it may be null.
	/// </summary>
	protected M3HeroAttack m_kAttack=null;

	// Moving Falling
	public bool	m_bMoving= false;
	/// <summary>
	/// Set by MoveDown; JobMoveDown lands on its y, and ExitPosition moves the tile to it.
	/// </summary>
	public Vector3		targetPosition;
	[NonSerialized]
	static public Vector3	ZERO_VECTOR= new Vector3(0, 0, 0);

	[NonSerialized]
	static public Vector3	FALL_VECTOR= new Vector3(0, 3.5f, 0);

	/// <summary>
	/// Generation counter for JobMoveDown: each run increments it, so an older coroutine still
	/// running sees a mismatch, stops, and skips MoveComplete.
	/// </summary>
	protected int		m_nCurrentId;

	public virtual void Awake()
	{
		m_id = s_nextId;
		m_iSpecial = TileMatchSpecial.SPECIAL_NONE;
		m_iExit = TileExit.EXIT_NOTHING;
		
		s_nextId++;
		bDestroyed = false;
	}

	public virtual void Start()
	{
		// Start runs once per component, so the touch-down handler is subscribed once.
		eventTouchDown += delegate(EventData kEvent) { OnTouchDown(); };
	}

	public virtual void OnDestroy()
	{
		bDestroyed = true;
	}

	public virtual void InitStatic(int tileNum)
	{
		// Resetting to TILE_EMPTY first makes ChangeMaterial see a change, so the sprite refreshes
		// even when tileNum equals the previous type.
		tileType = TileType.TILE_EMPTY;
		ChangeMaterial(tileNum);
		bClickable = false;
		if(txtLabel!=null) txtLabel.gameObject.SetActive(false);
	}

	/// <summary>
	/// Writes both the plain slot and its first special group. For example, iHero 2 sets slots 2
	/// and 12 to "gt_Bomb" or "gt_Orange". Tiles already showing those types keep their old sprite
	/// until UpdateSprite runs.
	/// </summary>
	public static void SetHeroSprite(HeroIndex iHero, bool bAlive)
	{
		if (bAlive)
		{
			aSpriteNames[(int)iHero] = aHeroAliveSpriteNames[(int)iHero];
			aSpriteNames[10 + (int)iHero] = aHeroAliveSpriteNames[(int)iHero];
		}
		else
		{
			aSpriteNames[(int)iHero] = aHeroDeadSpriteNames[(int)iHero];
			aSpriteNames[10 + (int)iHero] = aHeroDeadSpriteNames[(int)iHero];
		}
	}

	/// <summary>
	/// Same swap for slots 4 and 14, using entry 4 of the alive or dead name table.
	/// </summary>
	public static void SetCakeSpriteMode(bool bActive)
	{
		if (bActive)
		{
			aSpriteNames[4] = aHeroAliveSpriteNames[4];
			aSpriteNames[14] = aHeroAliveSpriteNames[4];
		}
		else
		{
			aSpriteNames[4] = aHeroDeadSpriteNames[4];
			aSpriteNames[14] = aHeroDeadSpriteNames[4];
		}
	}

	/// <summary>
	/// Same swap for slots 5 and 15, using entry 5.
	/// </summary>
	public static void SetWoodSpriteMode(bool bActive)
	{
		if (bActive)
		{
			aSpriteNames[5] = aHeroAliveSpriteNames[5];
			aSpriteNames[15] = aHeroAliveSpriteNames[5];
		}
		else
		{
			aSpriteNames[5] = aHeroDeadSpriteNames[5];
			aSpriteNames[15] = aHeroDeadSpriteNames[5];
		}
	}

	public virtual void  InitTile(Match3Board kBoard, int tileNum, float fDelay)
	{
		StopSpecialParticles();
		isPotentialMatch = false;
		bClickable = true;
		m_bSplitter = false;
		
		// The board reference is assigned only here; OnTouchDown, potential-match scaling,
		// FlyToQueueDone and MoveComplete all dereference it.
		m_kBoard = kBoard;
		
		HideSelected();
		HideHighlight();
		
		tileType = TileType.TILE_EMPTY;
		ChangeMaterial(tileNum);
		bSliding = false;
		
		ClearBonus();
		
		float fScale = m_kBoard.m_fBoardScale;
		Vector3 kMaxScale = new Vector3(fScale, fScale, fScale);
		
		// With a delay the tile starts at near-zero scale, and LeanTween grows it to the board
		// scale over 0.3s once the delay has passed.
		if (fDelay > 0)
		{
			transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
			LeanTween.scale(this.gameObject, kMaxScale, 0.3f).setDelay(fDelay);
		}
		else
		{
			transform.localScale = new Vector3(fScale, fScale, fScale);
		}
	}

	public virtual void ClearBonus()
	{
		if(txtLabel!=null) txtLabel.gameObject.SetActive(false);
		m_bonusCount = 0;
		
		m_bonusMultiplier = 1;
	}

	/// <summary>
	/// The label shows count+1 and is visible only for count &gt; 0; count 2 shows "3". txtLabel
	/// must be assigned.
	/// </summary>
	public virtual void SetBonusCount(int count)
	{
		m_bonusCount = count;
		
		txtLabel.gameObject.SetActive(m_bonusCount>0);
		count++;
		txtLabel.text = count.ToString();
	}

	// Track simultaneous bonus updates
	public virtual void IncrementBonusCount(int delta)
	{
		// The count is clamped at zero: a count of 1 with delta -3 becomes 0, which hides the
		// label.
		m_bonusCount += delta;
		if(m_bonusCount<0) m_bonusCount = 0;
		SetBonusCount(m_bonusCount);
	}

	/// <summary>
	/// Shares txtLabel with the bonus count, so whichever setter runs last decides the text; 3
	/// shows "x3", and values of 1 or below hide the label.
	/// </summary>
	public virtual void SetBonusMultiplier(int count)
	{
		m_bonusMultiplier = count;
		txtLabel.gameObject.SetActive(count>1);
		txtLabel.text = "x" + count.ToString();
	}

	public virtual void ChangeMaterial(int iMatNum)
	{
		// For an unchanged type only the ready and sliding flags are reset. Otherwise the old
		// particles are removed, the sprite and base type are refreshed, and types 10-37 (the four
		// seven-wide groups) get particles.
		if (tileType != (TileType)iMatNum)
		{
			StopSpecialParticles();
			tileType = (TileType)iMatNum;
			
			UpdateSprite();
			
			SetBaseTileType();
			
			if (iMatNum >= 10 && iMatNum <= 37)
			{
				AddSpecialParticles();
			}
		}
		m_bReady = true;
		bSliding = false;
	}
	
	public virtual void UpdateSprite()
	{
		spriteScript.spriteName = aSpriteNames[(int)tileType];
	}
	
	public virtual TileType GetBaseTileType()
	{
		return baseTileType;
	}
	
	/// <summary>
	/// Folds a grouped type back to its plain type. For example, 26 falls in 24-30 and becomes 2;
	/// types below 10 or at 38 and above stay as they are.
	/// </summary>
	protected virtual void SetBaseTileType()
	{
		if ((int)tileType >= 38)
		{
			baseTileType = tileType;
		}
		else if ((int)tileType >= 31)
		{
			baseTileType = tileType - 31;
		}
		else if ((int)tileType >= 24)
		{
			baseTileType = tileType - 24;
		}
		else if ((int)tileType >= 17)
		{
			baseTileType = tileType - 17;
		}
		else if ((int)tileType >= 10)
		{
			baseTileType = tileType - 10;
		}
		else
		{
			baseTileType = tileType;
		}
	}
	
	/// <summary>
	/// Instantiates the particle prefab, parents it to the tile at a fixed local offset and turns
	/// it 180 degrees about y; it does the same steps as AddSpecialParticles.
	/// </summary>
	public virtual void AddComboParticles()
	{
		m_kParticles = Instantiate(specialTileParticles, new Vector3(0,0,0), Quaternion.identity) as Transform;
		m_kParticles.parent = gameObject.transform;
		m_kParticles.transform.position = gameObject.transform.position;
		Vector3 kLocalPos = m_kParticles.transform.localPosition;
		kLocalPos.x = -0.005f;
		kLocalPos.y = 0.080f;
		m_kParticles.transform.localPosition = kLocalPos;
		m_kParticles.transform.Rotate(new Vector3(0, 180, 0));
	}

	public virtual void AddSpecialParticles()
	{
		m_kParticles = Instantiate(specialTileParticles, new Vector3(0,0,0), Quaternion.identity) as Transform;
		m_kParticles.parent = gameObject.transform;
		m_kParticles.transform.position = gameObject.transform.position;
		Vector3 kLocalPos = m_kParticles.transform.localPosition;
		kLocalPos.x = -0.005f;
		kLocalPos.y = 0.080f;
		m_kParticles.transform.localPosition = kLocalPos;
		m_kParticles.transform.Rotate(new Vector3(0, 180, 0));
	}
	
	public virtual void StopSpecialParticles()
	{
		// Destroy is deferred to the end of the frame; afterwards Unity's overloaded bool test on
		// the reference reads false.
		if (m_kParticles)
		{
			Destroy(m_kParticles.gameObject);
		}
	}
	
	public virtual void Matched()
	{
		m_bReady = false;
	}
	
	public virtual void M5Split()
	{
		m_bSplitter = true;
	}
	
	public virtual bool CanCombine()
	{
		return(!m_bSplitter);
	}
	
	public virtual void SetMatchSpecial(TileMatchSpecial type)
	{
		m_iSpecial = type;
	}
	
	public virtual TileMatchSpecial GetMatchSpecial()
	{
		return m_iSpecial;
	}
	
	public virtual void SetTileLocation(Vector2 loc)
	{
		tileLocation = loc;
		tempTileLocation = new Vector2(loc.x, loc.y);
	}
	
	public virtual void ShowAsSelected(bool bSelected)
	{
		if (bSelected)
		{
			Vector3	kTargetScale = new Vector3(PRESSEDSCALE, PRESSEDSCALE, PRESSEDSCALE);
			iTween.ScaleTo(gameObject, iTween.Hash("scale", kTargetScale, "time", 0.2f));
		}
		else
		{
			Vector3	kTargetScale = new Vector3(FSCALE, FSCALE, FSCALE);
			iTween.ScaleTo(gameObject, iTween.Hash("scale", kTargetScale, "time", 0.2f));
		}
	}

	// For board state where clicks can be performed
	public virtual void OnTouchDown()
	{
		// Both flags must be true before the board hears of the click; the world position goes
		// with the tile.
		if (bClickable)
		{
			if (m_bReady)
			{
				m_kBoard.TileClicked(this, gameObject.transform.position);
			}
		}
	}
	
	public virtual void OnTouchUp()
	{
	}
	
	public virtual void ShowPotentialMatch()
	{
		if (!isPotentialMatch)
		{
			isPotentialMatch = true;
			Vector3 kLocalPos = transform.localPosition;
			// Shifts the tile 1.8 units along local z, then starts the pulsing after 0.5s;
			// CancelPotentialMatch undoes both.
			kLocalPos.z -= 1.8f;
			transform.localPosition = kLocalPos;
			Invoke("JobPotentialMatch", 0.5f);
		}
	}
	
	public virtual void JobPotentialMatch()
	{
		float nScale = m_kBoard.m_fBoardScale;
		Vector3 kMaxScale = new Vector3(1f*2, 1f*2, 1f*2);
		
		// Pulses between the current scale and 2 in a ping-pong loop until iTween.Stop; the depth
		// raise draws it over neighbouring sprites.
		iTween.ScaleTo(gameObject, iTween.Hash("time", 0.5f, "delay", 0, "scale", kMaxScale, "easeType", "easeOutQuad", "looptype", "pingPong"));

		spriteScript.depth = 4;
	}
	
	public virtual void CancelPotentialMatch()
	{
		if (isPotentialMatch)
		{
			// Cancels a pulse that has not started yet, stops any running tween, scales back to
			// the board scale, restores z and depth 1.
			CancelInvoke("JobPotentialMatch");
			float nScale = m_kBoard.m_fBoardScale;
			Vector3 kScale = new Vector3(nScale, nScale, nScale);
			
			iTween.Stop(gameObject);
			iTween.ScaleTo(gameObject, iTween.Hash("time", 0.3f, "delay", 0, "scale", kScale));
			
			Vector3 kLocalPos = transform.localPosition;
			kLocalPos.z += 1.8f;
			transform.localPosition = kLocalPos;
			
			spriteScript.depth = 1;
			
			isPotentialMatch = false;
		}
	}
	
	public virtual void CancelTween()
	{
		iTween.Stop(this.gameObject);
	}

	public virtual void ShowHighlight()
	{
		if (!tileSelected)
		{
		}
	}
	
	public virtual void HideHighlight()
	{
		if (!tileSelected)
		{
		}
	}
	
	public virtual void MakeSelected()
	{
		tileSelected = true;

		// Sets the selected flag and quickly scales to a fixed 1.3.
		iTween.ScaleTo(this.gameObject, iTween.Hash("scale", new Vector3(1.3f, 1.3f, 1.3f), "time", 0.1f));
	}

	public virtual void HideSelected()
	{
		tileSelected = false;
	}
	
	public virtual void HideTile()
	{
		HideSelected();
		HideHighlight();
		
		gameObject.SetActive(false);
	}
	
	public virtual void ShowTile()
	{
		gameObject.SetActive(true);
	}
	
	public virtual void DestroyTile(bool bAnimate)
	{
		// The animated path moves the tile 100 units up over 1 second and destroys it on
		// completion; otherwise it is destroyed at once.
		if (bAnimate)
		{
			var newPos = transform.position;
			newPos.y += 100;
			LeanTween.move(this.gameObject, newPos, 1).setOnComplete(DestroyObject);	// slide off top of stage
		}
		else
		{
			DestroyObject();
		}
	}
	
	public virtual void  DestroyObject()
	{
		// Both tween libraries are stopped first so no running tween keeps targeting the destroyed
		// object.
		iTween.Stop(gameObject);
		LeanTween.cancel(gameObject);
		Destroy(this.gameObject);
	}

	//////////////////////////////////////////////////////////
	// Exit Stage
	/////////////////////////////////////////////////////////
	public virtual void ExitStage()
	{
		HideHighlight();
		
		// Scale-out, pop, position and resource exits end in DestroyObject. EXIT_CHANGE keeps the
		// tile and retypes it. EXIT_NOTHING, the value Awake sets, only logs an error.
		TileExit	exitType = m_iExit;
		if (exitType == TileExit.EXIT_SCALEOUT)
		{
			ExitScaleOutTile();
		}
		else if (exitType == TileExit.EXIT_POP)
		{
			ExitPop();
		}
		else if (exitType == TileExit.EXIT_POSITION)
		{
			ExitPosition();
		}
		else if (exitType == TileExit.EXIT_RESOURCE)
		{
			ExitResource();
		}
		else if (exitType == TileExit.EXIT_CHANGE)
		{
			Invoke("ExitChange", EXITCHANGE_DURATION);
		}
		else if (exitType == TileExit.EXIT_NOTHING)
		{
			DebugInternal.LogError("Exit nothing");
		}
	}

	protected virtual void ExitChange(){
		// Casts the special value straight to a tile type, so TileMatchSpecial values must line up
		// with TileType numbers.
		ChangeMaterial((int)m_iSpecial);

		ClearBonus();
	}

	public virtual void ExitScaleOutTile()
	{
		LeanTween.scale (this.gameObject, new Vector3(0.3f, 0.3f, 0.3f), 0.4f).setEase(LeanTweenType.easeOutQuad).setOnComplete(DestroyObject);
	}

	protected virtual void ExitPop()
	{
		iTween.ScaleTo(gameObject, POP_HASH);
	}

	protected virtual void ExitPosition()
	{
		iTween.MoveTo(gameObject,
		iTween.Hash("position", targetPosition,
				"time", EXITSTAGE_DURATION,
				"onComplete", "DestroyObject"));
	}

	protected virtual void ExitResource()
	{
		iTween.ScaleTo(this.gameObject, SCALE_OUT_HASH);
	}
	
	public virtual void FlyToQueue(Vector3 kEndLoc, M3HeroAttack attack)
	{
		// NOTE: parameter attack may be null. If it's not null, tile would use it without modifying it.
		m_kAttack = attack;
		
		// Builds a cubic Bezier from A to D. B lies 1 below A and left of it by max(0.15, 10% of
		// A.x-D.x); C lies right of D by the same amount and 0.5 below it. For A=(2,0) and
		// D=(0,3), the offset is 0.2, B=(1.8,-1) and C=(0.2,2.5).
		gameObject.transform.localScale = new Vector3(0.012f, 0.012f, 0.012f);
		Vector3 A = gameObject.transform.position;
		Vector3 D = kEndLoc;
		Vector3 B= A;
		Vector3 C= D;
		B.y = A.y-1;
		B.x = A.x-Mathf.Max(0.15f, (A.x-D.x)*0.1f);
		C.x = Mathf.Max(0.15f, (A.x-D.x)*0.1f)+D.x;
		C.y = D.y-0.5f;
		m_kCurvePoints = CreateCurve(A, B, C, D, 20);
		LeanTween.move(this.gameObject, m_kCurvePoints, 0.7f).setEase(LeanTweenType.easeInQuad).setOnComplete(FlyToQueueDone);
		Mgr<SoundMgr>.inst.PlayFx("QueueBegin");
	}
	
	public virtual Vector3[] CreateCurve(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4, int iterations)
	{
		// The array always has 20 slots whatever iterations is; the points are spread evenly from
		// 0 to 1 inclusive over those 20 entries.
		Vector3[] curve = new Vector3[20];
        int c = 0;
        
		for (c = 0; c < curve.Length; c++)
        {
            // t runs c/19, so entry 0 is exactly p1 and entry 19 is exactly p4.
            float i = (float)c / (curve.Length - 1);
            Vector3 ab = Vector3.Lerp(p1, p2, i);
            Vector3 bc = Vector3.Lerp(p2, p3, i);
            Vector3 cd = Vector3.Lerp(p3, p4, i);

            Vector3 abbc = Vector3.Lerp(ab, bc, i);
            Vector3 bccd = Vector3.Lerp(bc, cd, i);

            // Three levels of Lerp (de Casteljau) give the cubic Bezier point at t.
            Vector3 dest = Vector3.Lerp(abbc, bccd, i);
            curve[c] = dest;
        }
		return curve;
	}
	
	public virtual void UpdatePosOnCurve(float kPercent)
	{
		// Needs m_kCurvePoints, which only FlyToQueue fills.
		iTween.PutOnPath (gameObject, m_kCurvePoints, kPercent);
	}

	protected virtual void FlyToQueueDone ()
	{
		// The attack is queued before the board is told the flight is done.
		Mgr<SoundMgr>.inst.PlayFx("QueueEnd");
		M3Model.instance.QueueAttack(m_kAttack);
		m_kBoard.DoneFlying (this);
	}

	public virtual void ShowMatchAnim()
	{

	}
	
	public virtual bool MoveDown(Vector3 tilePosition, float fDelay)
	{
		// Returns false when a fall was already running; the new coroutine then supersedes it
		// through m_nCurrentId. A random start delay of 0-0.1s staggers tiles falling together.
		bool	bMovingWasAlreadyTrue = m_bMoving;
		
		if (m_bMoving) DebugInternal.LogError("STOP TWEENS"+this);
		m_bMoving = true;

		targetPosition = tilePosition;
		HideHighlight();
		float nTweenDelay = UnityEngine.Random.Range(0, 0.1f);

		StartCoroutine (JobMoveDown (nTweenDelay));

		return !bMovingWasAlreadyTrue;
	}

	protected virtual IEnumerator JobMoveDown (float nDelay)
	{
		int nId = ++m_nCurrentId;
		yield return new WaitForSeconds(nDelay);
		float nTimeBegin = Time.time;
		while (nId == m_nCurrentId)
		{
			// The step is taken per frame and grows with elapsed time, reaching 3.5 at 7s. At 1.4s
			// each frame moves 0.7 units. A step that would pass the target snaps to its y.
			float nMove = Mathf.Lerp(0, 3.5f, (Time.time - nTimeBegin) / 7);
			float nNewY = gameObject.transform.position.y - nMove;
			if (nNewY <= targetPosition.y)
			{
				Vector3 kLandPos = gameObject.transform.position;
				kLandPos.y = targetPosition.y;
				gameObject.transform.position = kLandPos;
				break;
			}
			Vector3 kNewPos = gameObject.transform.position;
			kNewPos.y = nNewY;
			gameObject.transform.position = kNewPos;
			yield return null;
		}
		if (nId == m_nCurrentId)
		{
			// Bounces 0.2 units up and back, 0.1s each way, then finishes.
			float nHomeY = gameObject.transform.localPosition.y;
			float nBumpY = nHomeY + 0.2f;

			LeanTween.moveLocalY(this.gameObject, nBumpY, 0.1f).setEase(LeanTweenType.easeOutQuad);

			yield return new WaitForSeconds (0.1f);
			LeanTween.moveLocalY(this.gameObject, nHomeY, 0.1f).setEase(LeanTweenType.easeInQuad);

			yield return new WaitForSeconds (0.1f);
			
			MoveComplete();
		}
	}
	
	protected virtual void MoveComplete()
	{
		// Applies any pending special type and clears it, and clears m_bMoving before DoneFalling
		// so the board sees the tile settled.
		m_bReady = true;
		if ( m_iSpecial != TileMatchSpecial.SPECIAL_NONE )
		{
			ChangeMaterial((int)m_iSpecial);
			m_iSpecial = TileMatchSpecial.SPECIAL_NONE;
		}
		m_bMoving= false;
		m_kBoard.DoneFalling(this);
		Mgr<SoundMgr>.inst.PlayFx("Cascade");
	}
	
	public override string ToString()
	{
		// Used in the MoveDown error log.
		return "{ T " + m_id + ": " + tileType + " " + tileLocation + " pos=" + transform.position.ToString() + " target=" + targetPosition.ToString() + "}";
	}

	public virtual void HideSprite()
	{
		// Assumes the particle object carries a ParticleSystem; particles pause rather than being
		// destroyed.
		spriteScript.alpha = 0;
		if(m_kParticles)
		{
			ParticleSystem tmpSys = m_kParticles.gameObject.GetComponent<ParticleSystem>();
			tmpSys.Stop();
		}
	}

	public virtual void ShowSprite()
	{
		spriteScript.alpha = 1;
		if(m_kParticles)
		{
			ParticleSystem tmpSys = m_kParticles.gameObject.GetComponent<ParticleSystem>();
			tmpSys.Play();
		}
	}
}
