/*
 * Runs a 7x7 match-three board in Unity. It builds tiles and backings from level data, turns
 * touches into selections and swaps, finds runs of three or more, and resolves them into attacks,
 * resource flights and powerups that it reports to M3Model. Control passes from
 * TileClicked/TileRelease to Swap and OnSwapOver, then to ResolveMatchesNow. That starts the
 * ResolveMatches_Match coroutine, which hands off to ResolveMatches_Tiles to drop and respawn
 * tiles. DoneFalling and DoneFlying callbacks lead to CheckForCascades and finally MoveComplete.
 * m_aGrid is indexed col + row * numCols with row 0 at the bottom. m_aClicked holds single-tile
 * removals that CheckForMatches adopts, m_aMagic holds powerup events drained between cascades,
 * and the m_falling and m_flying counters hold MoveComplete back until every animation has
 * reported in.
 */
using UnityEngine;
using DordaZo;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Derives from InputHandler, whose eventTouchDown, eventTouchMove and eventTouchUp are subscribed
/// in Start and removed in OnDestroy.
/// </summary>
[System.Serializable]
public class Match3Board : InputHandler
{
    /// <summary>
    /// AddTile instantiates tilePrefab. flyPrefab supplies the pooled copies that fly from a match
    /// to the attack queue or a resource icon. A particleTrails instance follows each princess tile
    /// as it flies.
    /// </summary>
    public Transform tilePrefab, flyPrefab, particleTrails;
    /// <summary>
    /// Template for the pooled floating labels shown by ShowDamageIndicator.
    /// </summary>
    public DamageText damagePrefab;

    /// <summary>
    /// Overlay that BlockBoard fades in to cover the board and fades out to reveal it.
    /// </summary>
    public UISprite hideBoardLayer;
    public Transform backingPrefab;
    /// <summary>
    /// HideSelector parks the selection marker off-board at world x = -100, and TileRelease moves
    /// it onto the selected tile.
    /// </summary>
    public Transform selector;
    /// <summary>
    /// Shows both the "no more matches" popup and, during autoplay, a text dump of the stats; Start
    /// records its designed scale.
    /// </summary>
    public UILabel noMoreMatches;
    public UILabel txtInstructions;
    /// <summary>
    /// World positions of ResourceWood and ResourceCake are the flight targets for matched wood and
    /// cake tiles.
    /// </summary>
    public Transform ResourceWood;
    public Transform ResourcePrincess;
    public Transform ResourceCake;
    /// <summary>
    /// Parent object for every fly tile, both pooled and created on demand.
    /// </summary>
    public Transform attackQueue;
    /// <summary>
    /// Supplies the queue slot positions that fly tiles head to; GetFlyPosition(true) is used only
    /// for construction tiles.
    /// </summary>
    public CombatAttackQueueDisplay queueScript;
    public UILabel chainText;
    public BoardIcons boardIcons;

    protected List<EffectsHandler> m_aTileEffects;
	/// <summary>
	/// The attack being built up across the runs of one resolve. AddMatch replaces it when a run's
	/// powerup cannot combine with what it already holds, and the cake, wood and princess specials
	/// swap in fresh ones.
	/// </summary>
	protected M3HeroAttack m_kAttack;
	
	// setup, tear down
	protected float m_fTimeUntilDisplayHint = 10.0f;
	/// <summary>
	/// How many basic tile types random picks draw from, so Random.Range(0, numOfTiles) gives
	/// 0..numOfTiles-1. It is set per level in OnPreStart.
	/// </summary>
	protected int numOfTiles = 6;
	/// <summary>
	/// LEFT, RIGHT, UP and DOWN (0..3) double as indexes into m_kAdjacentTiles. X and Y are
	/// axis-only states, set once a drag has a dominant axis but no sign yet. X, Y and UNKNOWN are
	/// all at or below -1, so "&gt; SLIDE_DIR_UNKNOWN" means a concrete direction is known.
	/// </summary>
	public static int SLIDE_DIR_LEFT = 0;
	public static int SLIDE_DIR_X = -3;
	public static int SLIDE_DIR_Y = -2;
	public static int SLIDE_DIR_UNKNOWN = -1;
	public static int SLIDE_DIR_RIGHT = 1;
	public static int SLIDE_DIR_UP = 2;
	public static int SLIDE_DIR_DOWN = 3;

	/// <summary>
	/// A fraction of screen width; Start multiplies it by Screen.width, so 0.05 on a
	/// 1080-pixel-wide screen gives a 54-pixel drag threshold.
	/// </summary>
	public static float DEFAULT_MOVE_SENSITIVITY = 0.05f;
	public static float m_fDecelerationMultiplier = 0.5f;
	public static float TILE_DROP_DURATION = 0.4f;
	public static float CHECK_CASCADE_INTERVAL = 0.05f;
	public static float SLIDER_SNAP_DURATION = 0.2f;
	/// <summary>
	/// Durations here are in seconds. RESOLVE_CASCADE_INTERVAL is the Invoke delay before most
	/// resolves, and DELAY_PER_COL staggers successive falling tiles in the same column.
	/// </summary>
	public static float RESOLVE_CASCADE_INTERVAL = 0.09f;
	public static float SWAP_DURATION = 0.2f;
	public static float DELAY_PER_COL = 0.05f;
	/// <summary>
	/// Time the "no more matches" popup stays up before EndNoMoreMatches rebuilds, that is
	/// reshuffles, the board.
	/// </summary>
	public static float NO_MORE_MATCHES_DELAY = 2f;
	public static float SHUFFLE_DURATION = 0.5f;
	public static float DARK_ALPHA = 0.5f;

	/// <summary>
	/// Negative markers that may appear in m_tutorialMoves instead of a grid index. ShowHelp shows
	/// no tile hint for them, and GetWrongClick picks a dedicated localisation key. A -1 in the
	/// second slot of a step accepts any partner tile.
	/// </summary>
	public static int HINT_FP = -2;
	public static int HINT_CONS01 = -3;
	public static int HINT_CONS02 = -4;
	public static int HINT_CONS03 = -5;
	public static int HINT_CONS04 = -6;
	
	/// <summary>
	/// Pixel thresholds after Start scales them. MOVE_SENSITIVITY decides the axis during a drag,
	/// and FLICK_SENSITIVITY decides it on release.
	/// </summary>
	protected float MOVE_SENSITIVITY = 0.05f;
	protected float FLICK_SENSITIVITY = 0.05f;

	/// <summary>
	/// Every per-cell array is sized numRows * numCols = 49 and indexed col + row * numCols, so
	/// cell (3, 2) is index 17.
	/// </summary>
	private int numRows = 7;
	private int numCols = 7;
	
	/// <summary>
	/// Tile type integers index this table. Names drive powerup, chain, stat and first-time
	/// lookups. Index 10 + base type is the super variant (10 + 1 = 11, "super_bow"), and 38 is
	/// "five".
	/// </summary>
	protected string[] m_aTileTypes = { "sword", "bow", "bomb", "heal", "cake", "wood", "stone", "death", "ash", "rainbow", 
		"super_sword", "super_bow", "super_bomb", "super_heal", "super_cake", "super_wood", "super_stone",
		"t_sword", "t_bow", "t_bomb", "t_heal", "t_cake", "t_wood", "t_stone",
		"l_sword", "l_bow", "l_bomb", "l_heal", "l_cake", "l_wood", "l_stone",
		"mega_sword", "mega_bow", "mega_bomb", "mega_heal", "mega_cake", "mega_wood", "mega_stone",
		"five", "princess", "construction", "mega" };

	/// <summary>
	/// Stays null until the first JobCreateBoard. Once it is set, any later CreateBoard call
	/// shuffles the existing tiles instead of building new ones.
	/// </summary>
	private Match3Tile[] m_aGrid = null;
	/// <summary>
	/// Same indexing as m_aGrid. A slot is null when no backing was placed in that cell.
	/// </summary>
	private TileBacking[] m_aBackings;
	
	/// <summary>
	/// Set in Awake and cleared in OnDestroy.
	/// </summary>
	[System.NonSerialized]
	public static Match3Board instance;

	/// <summary>
	/// Spacing between cell centres in board-local units, and the uniform scale given to tiles and
	/// backings.
	/// </summary>
	public float m_fBoardScale = 1.4f;

	/// <summary>
	/// True only while the combat state is PlayerWaitMatch. Swap and the powerup tap path clear it
	/// as soon as a move starts.
	/// </summary>
	protected bool m_bPlayerCanSwap = false;
	/// <summary>
	/// Gates everything that feeds the model from a match: attacks, stats, four-match specials and
	/// fly tiles.
	/// </summary>
	protected bool m_bPlayerTurn = false;
	private int m_iBoardOffset = 10;
	/// <summary>
	/// Tracks the current drag: UNKNOWN, then an axis, then a concrete direction.
	/// </summary>
	private int m_iSlideDirection = SLIDE_DIR_UNKNOWN;

	/// <summary>
	/// Captured in Start so StartNoMoreMatches can grow the popup back to its designed size after
	/// the autoplay path rescales it.
	/// </summary>
	protected Vector3 noMoreMatchesScale;
	
	/// <summary>
	/// Non-zero while a hint is pending. CancelHelpTimer zeroes it, so a scheduled CheckMoveTimer
	/// that fires later does nothing.
	/// </summary>
	protected float m_fMoveTimer = 0f;

	/// <summary>
	/// Always four slots, indexed by the SLIDE_DIR values; a slot is null at the board edge or
	/// where the neighbour cell is blocking.
	/// </summary>
	protected List<Match3Tile> m_kAdjacentTiles = null;
	/// <summary>
	/// Set when cell backings are created. The next PlayerWaitMatch state then runs a full move
	/// search, because new blocking cells may have removed the last legal move.
	/// </summary>
	protected bool m_bCheckForNoMoves = false;
	
	// mouse
	private Match3Tile m_kSelectedTile = null;
	/// <summary>
	/// The B tile of the last forward swap; with m_kSelectedTile it decides which tile of a
	/// four-or-more run becomes the special tile.
	/// </summary>
	private Match3Tile m_kSecondTile = null;
	/// <summary>
	/// The last tile handled by ResolveMatches_Tiles' move loop; CreateMagicTile recolours it.
	/// </summary>
	private Match3Tile m_kLastTileToDrop = null;
	/// <summary>
	/// True between a TileClicked that selected a tile and the TileRelease that ends the press.
	/// </summary>
	private bool m_bMouseDown = false;
	/// <summary>
	/// Screen-space start of the current press. Drag distances are measured from it.
	/// </summary>
	private Vector2 m_pStartMouseLoc = new Vector2(0,0);
	
	// detect and remove matches
	
	private List<List<Match3Tile>> m_aMatches = new List<List<Match3Tile>>();
	/// <summary>
	/// Single-tile removals queued by powerups, princess and construction tiles. When it is
	/// non-empty, CheckForMatches copies it into m_aMatches and skips the board scan.
	/// </summary>
	private List<List<Match3Tile>> m_aClicked = new List<List<Match3Tile>>();
	/// <summary>
	/// Created in StartCombat; OnPowerup and QueueMagic fill it, and DequeueMagic empties it one
	/// event at a time between cascades.
	/// </summary>
	protected Queue<M3PowerupEvent> m_aMagic = null;
	private bool m_bReady = false;
	/// <summary>
	/// True from the moment ResolveMatchesNow commits to a resolve until ResolveMatches_Tiles
	/// finishes, which blocks re-entrant resolves.
	/// </summary>
	protected bool m_bResolvePending = false;
	/// <summary>
	/// The tile currently pulsing as a hint. CancelHelpTimer stops its pulse.
	/// </summary>
	protected Match3Tile m_PotentialMatchTile = null;
	protected bool m_bDroppedSpecialTile = false;
	
	// fall down
	protected bool m_bFalling = false;
    /// <summary>
    /// When set, CheckForCascades picks a quick-time tile instead of completing the move once the
    /// board settles.
    /// </summary>
    protected bool m_bPickQuickTimeTile = false;

    // powerups
    protected bool m_bNoSpecials = false;
	/// <summary>
	/// One-shot targeting modes started by consumables. While one is set, TileClicked sends the
	/// next tap to SpecialSmash, SpecialPickRow or SpecialPickCol; ClearPowerups resets all three.
	/// </summary>
	protected bool m_bSmash = false;
	protected bool m_bPickRow = false;
	protected bool m_bPickCol = false;

    // cascades / chains / combos
    protected float m_fVelocity       = 0f;
    protected float m_fPrevLoc        = 0f;
    /// <summary>
    /// m_cascades counts multi-tile runs in the current chain and drives the chain label. m_matches
    /// counts matched tiles and picks the escalating combo sound. ClearCascades resets both.
    /// </summary>
    protected int   m_cascades        = 0;
    protected int   m_matches         = 0;
    protected string m_cascadeMatch = string.Empty;//record the string of tile types in the chain of cascades
	
	private List<Transform> m_aAvailableAreaIndicators = null;
	/// <summary>
	/// Move finder. Start(grid) loads the current board, then GetMatch returns one suggestion or
	/// null and HasMatch answers whether any move exists.
	/// </summary>
	protected M3ComputerPlayer m_computer = null;
	
	// Special tiles
	private int m_iSpecialTileChance = 0;
	/// <summary>
	/// When false, matched tiles of that resource do not fly to its icon, and the T/L crossing
	/// bonus falls back to wood, or to nothing.
	/// </summary>
	private bool m_bAllowCake = true;
	private bool m_bAllowWood = true;

	/// <summary>
	/// Scripted tile types consumed in order by GetRandomTileType; a negative entry leaves that
	/// pick random, and the array is dropped to null once used up.
	/// </summary>
	protected int[] m_aSetupTiles = null;
	protected int m_iSetupTile = 0;

	// princess tile
	private int m_iPrincessTileChance = 0;
	/// <summary>
	/// Princess tiles still required. When it reaches zero, PrincessTileAtBottom sets the spawn
	/// chance to 0.
	/// </summary>
	private int m_iPrincessTilesLeft = 0;
	/// <summary>
	/// Princess tiles currently on the board. CheckForCascades scans it for any that reached row 0.
	/// </summary>
	private List<Match3Tile> m_aPrincessTilesOnBoard = null;
	private int MAX_PRINCESSTILES_ON_BOARD = 2;

	// construction tile
	private int m_iConstructionTileChance = 0;
	/// <summary>
	/// A non-zero m_iConstructionTileChance also marks construction as active. OnConstructionTile
	/// sets it, and OnConstructionEnd clears it.
	/// </summary>
	private List<Match3Tile> m_aConstructionTilesOnBoard = null;
	private int MAX_CONSTRUCTIONTILES_ON_BOARD = 2;

	public EventAgent eventBoardReady;
	public EventAgent eventAttackRange;

	/// <summary>
	/// Flat list of index pairs, one pair per scripted move; m_tutorialMoveIndex points at the
	/// first index of the current pair and advances by 2.
	/// </summary>
	protected int[] m_tutorialMoves;
	protected int m_tutorialMoveIndex;
	protected bool m_npcShuffle;
	/// <summary>
	/// World bounds of the board's widgets, measured once the board is built; damage labels are
	/// clamped horizontally inside them.
	/// </summary>
	protected Bounds BOUNDS;
	/// <summary>
	/// Pool of backings that AddBacking reuses before instantiating new ones.
	/// </summary>
	protected Queue<TileBacking> m_aUnusedBackings;

	/// <summary>
	/// Per-resolve working state. aTilesToMove holds tiles that must animate into place,
	/// aMatchedTilesToMove holds each removed tile once, aNumMatchesInColumn counts removals per
	/// column, and m_iResolveMatch is the run the coroutine is on.
	/// </summary>
	public List<Match3Tile> aTilesToMove;
	public List<Match3Tile> aMatchedTilesToMove;
	public int[] aNumMatchesInColumn;
	public int m_iResolveMatch;

	protected Queue<Match3Tile> m_aFlyTiles;
	/// <summary>
	/// Fly tiles in the air and tiles still falling. DoneFlying and DoneFalling decrement them, and
	/// MoveComplete waits for both to reach zero.
	/// </summary>
	protected int m_flying;
	protected int m_falling;
	/// <summary>
	/// Set when MoveComplete had to wait for fly tiles; DoneFlying then calls MoveComplete once the
	/// last one lands.
	/// </summary>
	protected bool m_moveCompleteWaitingOnFlying;

	protected Queue<DamageText> m_aDamageIndicators;
	protected float DAMAGE_INDICATOR_DURATION = 1.2f;
	/// <summary>
	/// Labels start at half scale and grow to full scale while rising. The full scale is also
	/// applied briefly to measure their width for clamping.
	/// </summary>
	protected Vector3 DAMAGE_INDICATOR_SCALE = new Vector3(0.5f, 0.5f, 0.5f);
	protected Vector3 DAMAGE_INDICATOR_ENDSCALE = new Vector3(1f, 1f, 1f);

	/// <summary>
	/// No tile type equals 99, so FindATile accepts any matchable type the first time.
	/// </summary>
	protected int m_lastQuickTimeTile = 99;
	/// <summary>
	/// The chain label appears once m_cascades exceeds this value, from five runs onward with the
	/// default of 4.
	/// </summary>
	public int SHOW_CHAIN = 4;

	public Match3Board()
	{
		// Created in the constructor so the agents exist as soon as the component does, before
		// Awake or Start run.
		eventBoardReady = new EventAgent(this);
		eventAttackRange = new EventAgent(this);
	}
	
	// Use this for initialization
    protected virtual void Awake ()
	{
		// Publishes the singleton, then adds a 50 x 60 box collider centred at local (4.5, 7), far
		// wider than the roughly 8.4-unit span of the 7 cells at 1.4 spacing.
		instance=this;
        BoxCollider temp = gameObject.AddComponent<BoxCollider>();
        temp.center = new Vector3(4.5f, 7, 0.5f);
        temp.size = new Vector3(50, 60, 0.5f);
	}
	
	// Use this for initialization
	protected virtual void Start ()
	{
		// Resets per-scene state, subscribes to input and model events, and reads tunables. It
		// then covers the board until a combat state allows swapping, and preloads match effects.
		noMoreMatchesScale = noMoreMatches.gameObject.transform.localScale;
		
		m_aGrid = null;
        m_bReady = false;
		m_bFalling = false;
        m_bPickQuickTimeTile = false;

		m_tutorialMoves=null;
		m_bAllowCake = true;
		m_bAllowWood = true;

		noMoreMatches.gameObject.SetActive(false);

		ClearInstructions();
		m_computer = new M3ComputerPlayer(numRows, numCols);
		
		// setup event handling
		eventTouchMove+=OnTouchMove;
        eventTouchUp+=OnTouchUp;
		eventTouchDown+=OnTouchDown;

		M3Model model = M3Model.instance;
		// Subscribes to slot 10 of the model's pre-start event table; OnDestroy removes it from
		// the same slot.
		model.eventPreStart[10] += OnPreStart;
        model.eventCellUpdate += OnCellUpdate;
		model.eventPowerup+=OnPowerup;
        model.eventPickQuickTimeTile+=OnPickQuickTimeTile;
		model.eventCombatState+=OnCombatState;
        model.eventHeroDeath += OnHeroDeath;
        model.eventHeroRevive += OnHeroRevive;
        model.eventFPMode += OnFPMode;
		model.eventConstructionBegin += OnConstructionBegin;
		model.eventConstructionTile += OnConstructionTile;
		model.eventConstructionEnd += OnConstructionEnd;
        model.eventSetup += OnSetup;
        model.eventStart += OnStart;
		model.eventLevelCompleted += OnLevelCompleted;

        // Each GetData call returns the stored value for the key, or the default passed in.
        m_fTimeUntilDisplayHint = model.GetData("HintDelay", m_fTimeUntilDisplayHint);
        m_bNoSpecials = model.IsDebugFeature("NoSpecialTiles");

		m_bSmash = false;
		m_bPickRow = false;
        m_iSpecialTileChance = 0;
		MOVE_SENSITIVITY = M3Model.instance.GetData("MOVE_SENSITIVITY", DEFAULT_MOVE_SENSITIVITY);
        MOVE_SENSITIVITY *= Screen.width;
		FLICK_SENSITIVITY = MOVE_SENSITIVITY;

		m_aFlyTiles = new Queue<Match3Tile>();
		m_aDamageIndicators = new Queue<DamageText>();
		m_aUnusedBackings = new Queue<TileBacking>();

		// These scales are static on Match3Tile and so are shared by every tile, fly tiles
		// included.
		Match3Tile.FSCALE = m_fBoardScale;
        Match3Tile.PRESSEDSCALE = m_fBoardScale * model.GetData("TILE_PRESSED_SCALE", 1.3f);
		BlockBoard(true);
        HideChainText();

        // effects
        PreloadAllMatchEffects();
	}

	// Destructor
	public virtual void OnDestroy()
	{
		// Mirrors every subscription made in Start, so a destroyed board receives no more model
		// events. Backings go back to the pool, and tiles are destroyed without animation.
		eventTouchMove-= OnTouchMove;
        eventTouchUp-=OnTouchUp;
		eventTouchDown-=OnTouchDown;

		M3Model model = M3Model.instance;
		model.eventPreStart[10] -= OnPreStart;
        model.eventCellUpdate -= OnCellUpdate;
		model.eventPowerup-=OnPowerup;
        model.eventPickQuickTimeTile -= OnPickQuickTimeTile;
		model.eventCombatState-=OnCombatState;
        model.eventHeroDeath -= OnHeroDeath;
        model.eventHeroRevive -= OnHeroRevive;
        model.eventFPMode -= OnFPMode;
		model.eventConstructionBegin -= OnConstructionBegin;
		model.eventConstructionTile -= OnConstructionTile;
		model.eventConstructionEnd -= OnConstructionEnd;
        model.eventSetup -= OnSetup;
        model.eventStart -= OnStart;
		model.eventLevelCompleted -= OnLevelCompleted;
		
		DestroyAllBackings();
        DestroyAllTiles(false);
        instance = null;
	}
	
	protected virtual void OnPreStart(EventData kEvent)
	{
		// Applies a level's M3LevelData. The order matters: hero sprites reset to alive before
		// setupHealth can mark some dead, tutorial setup adjusts flags, and m_aSetupTiles is set
		// before CreateBoard because board creation consumes it.
		M3LevelData kLevel = M3Model.instance.GetCurrentLevel();

        m_aPrincessTilesOnBoard = new List<Match3Tile>();
        m_iPrincessTileChance = kLevel.chancePrincessTile;
		m_aConstructionTilesOnBoard = new List<Match3Tile>();
        m_iConstructionTileChance = 0;
		
		numOfTiles = kLevel.numOfTiles;
        // The player's level bonus gems are used directly as the percent chance that a refill tile
        // is a super variant.
        m_iSpecialTileChance = M3Model.instance.m_kPlayer.m_levelBonusGems;
        m_bResolvePending = false;
        m_bDroppedSpecialTile = false;
		
		m_aMatches = new List<List<Match3Tile>>();
		m_aClicked = new List<List<Match3Tile>>();
		
		m_aBackings = new TileBacking[numRows * numCols];

		HideSelector();

		Match3Tile.SetHeroSprite(HeroIndex.HERO_WARRIOR, true);
		Match3Tile.SetHeroSprite(HeroIndex.HERO_RANGER, true);
		Match3Tile.SetHeroSprite(HeroIndex.HERO_WORKER, true);
		Match3Tile.SetHeroSprite(HeroIndex.HERO_PRIEST, true);

		Match3Tile.SetCakeSpriteMode(true);
		Match3Tile.SetWoodSpriteMode(true);

		m_tutorialMoves=kLevel.setupMoves;
		m_tutorialMoveIndex=0;
		string setup = kLevel.setup;
		
		// Only these three setup names get extra configuration; any other value builds a normal
		// board.
		if (setup == "TUTORIAL01")
			SetupTutorial01(kLevel);
		else if (setup == "TUTORIAL02")
			SetupTutorial02(kLevel);
		else if (setup == "TUTORIAL03")
			SetupTutorial03(kLevel);

		m_aSetupTiles = kLevel.setupTiles;
		m_iSetupTile = 0;

		// If setup cheats health sprites need to be corrected
		if (kLevel.setupHealth != null)
		{
			Match3Tile.SetHeroSprite(HeroIndex.HERO_WARRIOR, kLevel.setupHealth[(int)HeroIndex.HERO_WARRIOR] > 0);
			Match3Tile.SetHeroSprite(HeroIndex.HERO_RANGER, kLevel.setupHealth[(int)HeroIndex.HERO_RANGER] > 0);
			Match3Tile.SetHeroSprite(HeroIndex.HERO_WORKER, kLevel.setupHealth[(int)HeroIndex.HERO_WORKER] > 0);
			Match3Tile.SetHeroSprite(HeroIndex.HERO_PRIEST, kLevel.setupHealth[(int)HeroIndex.HERO_PRIEST] > 0);
		}

		CreateBoard(kLevel);
    }

    protected virtual IEnumerator JobCreateDamageIndicators(int n)
    {
        // Creates one hidden label per frame to spread instantiation cost, then parks it in the
        // pool.
        for (int i = 0; i < n; i++)
		{
			DamageText kDamageScript = null;
			GameObject kDamageObj = NGUITools.AddChild(gameObject, damagePrefab.gameObject);
			kDamageScript = kDamageObj.GetComponent<DamageText>();
			kDamageScript.gameObject.SetActive(false);
			m_aDamageIndicators.Enqueue(kDamageScript);
			yield return null;
		}
    }

    protected virtual IEnumerator JobCreateFlyTiles(int n)
    {
        // Same one-per-frame pooling for fly tiles, parented under attackQueue.
        for (int i = 0; i < n; i++)
		{
			Match3Tile kTileScript = null;
			GameObject kTileObj = NGUITools.AddChild(attackQueue.gameObject, flyPrefab.gameObject);
			kTileScript = kTileObj.GetComponent<Match3Tile>();
			kTileScript.gameObject.SetActive(false);
			m_aFlyTiles.Enqueue(kTileScript);
			yield return null;
		}
    }

    protected virtual void OnSetup(EventData kEvent)
    {
        // A "moves" entry in the setup event replaces the level's scripted tutorial moves and
        // restarts them from the first pair.
        if (kEvent.data["moves"] != null)
        {
            m_tutorialMoves = (int[])kEvent.data["moves"];
            m_tutorialMoveIndex = 0;
        }
    }

    protected virtual void SetupTutorial01(M3LevelData kLevel)
	{
		// The first tutorial removes cake and wood entirely: spawning flags, sprites and resource
		// icons. It also uses a shorter hint delay (3 s by default) and turns off super-tile
		// spawns.
		m_bAllowCake = false;
		m_bAllowWood = false;
		Match3Tile.SetCakeSpriteMode(false);
		Match3Tile.SetWoodSpriteMode(false);
		ResourceWood.gameObject.SetActive(false);
		ResourceCake.gameObject.SetActive(false);
		m_fTimeUntilDisplayHint = M3Model.instance.GetData("HintDelayTutorial", 3f);
		m_iSpecialTileChance = 0;
	}
	
	protected virtual void SetupTutorial02(M3LevelData kLevel)
	{ 
		m_fTimeUntilDisplayHint = M3Model.instance.GetData("HintDelayTutorial", 3f);
		m_iSpecialTileChance = 0;
	}

	protected virtual void SetupTutorial03(M3LevelData kLevel)
	{
		m_fTimeUntilDisplayHint = M3Model.instance.GetData("HintDelayTutorial", 3f);
		m_iSpecialTileChance = 0;
    }

    public virtual void StartCombat()
    {
        // Creates the powerup queue. OnPowerup, QueueMagic and CheckForCascades all dereference
        // m_aMagic, so this has to run first.
        m_bReady = true;
        m_aMagic = new Queue<M3PowerupEvent>();
    }

    public virtual void OnStart(EventData kEvent)
    {
        Autoplay(IsAutoplay());
    }

    public virtual void StopCombat()
    {
        // Drops any pending runs and queued clicks so nothing carries over into the next combat.
        m_bReady = false;
        m_aMatches = new List<List<Match3Tile>>();
        m_aClicked = new List<List<Match3Tile>>();
    }

    public virtual void PauseCombat()
    {
        m_bReady = false;
    }

    public virtual void ResumeCombat()
    {
        m_bReady = true;
        // Resuming under autoplay immediately looks for the next automatic move.
        if (IsAutoplay()) OnAutoplay();
    }

    protected virtual void OnCombatState(EventData kEvent)
	{
		// PlayerEnd covers the board, PlayerStart arms the hint timer, and PlayerWaitMatch
		// uncovers it and runs autoplay or the deferred no-moves check.
		M3CombatStateEvent evt = kEvent as M3CombatStateEvent;
		
		m_bPlayerTurn = (evt.m_state == M3CombatState.PlayerTurn);
		m_bPlayerCanSwap = (evt.m_state == M3CombatState.PlayerWaitMatch);
		
		if (evt.m_state == M3CombatState.PlayerEnd)
		{
			BlockBoard(true);
		}
        else if (evt.m_state == M3CombatState.PlayerStart)
		{
            StartHelpTimer(m_fTimeUntilDisplayHint);
		}
        else if (m_bPlayerCanSwap)
		{
			BlockBoard(false);

            if (IsAutoplay())
            {
                OnAutoplay();
            }

            if (m_bCheckForNoMoves)
                CheckForNoMoreMatches();
		}
	}

    public virtual void BlockBoard(bool block)
    {
        // Stops any fade still running first, so the new fade starts from its own first value
        // rather than fighting the old one.
        iTween.Stop(hideBoardLayer.gameObject);
        HideChainText();
        if (block)
        {
            hideBoardLayer.gameObject.SetActive(true);
            hideBoardLayer.alpha = 1;
            // iTween reaches FadeBoardUpdate and FadeBoardOff by name on this object, so renaming
            // those methods silently breaks the fade.
            iTween.ValueTo(hideBoardLayer.gameObject, iTween.Hash("from", 0f, "to", 1.0f, "time", 0.15f, "onupdate", "FadeBoardUpdate", "onupdatetarget", gameObject));
        }
        else
        {
            hideBoardLayer.alpha = 0;
            // Unblocking fades alpha from 1 to 0, and FadeBoardOff then deactivates the overlay.
            iTween.ValueTo(hideBoardLayer.gameObject, iTween.Hash("from", 1.0f, "to", 0f, "time", 0.15f, "onupdate", "FadeBoardUpdate", "onComplete", "FadeBoardOff", "onupdatetarget", gameObject, "oncompletetarget", gameObject));
        }
    }
    public virtual void FadeBoardUpdate(float fValue)
    {
        hideBoardLayer.alpha = fValue;
    }
    public virtual void FadeBoardOff()
    {
        hideBoardLayer.gameObject.SetActive(false);
    }

	protected virtual void OnHeroDeath(EventData kEvent)
	{
        // A hero's index doubles as its basic tile type, so hero 2 refreshes tiles of type 2 and
        // their super variants of type 12.
        M3DeathEvent kEvt = kEvent as M3DeathEvent;
		Match3Tile.SetHeroSprite(kEvt.hero, false);
		UpdateTileSprite((int)kEvt.hero);
		UpdateTileSprite(10 + (int)kEvt.hero);
	}
	
	protected virtual void OnHeroRevive(EventData kEvent)
	{
		M3HeroEvent kEvt = kEvent as M3HeroEvent;
		// Revives only when the model reports health 0 or above.
		if (M3Model.instance.GetHealth(kEvt.hero) >= 0)
		{
			Match3Tile.SetHeroSprite(kEvt.hero, true);
			UpdateTileSprite((int)kEvt.hero);
			UpdateTileSprite(10 + (int)kEvt.hero);
		}
	}
	
    protected virtual void OnFPMode( EventData kEvent )
	{
		// int.Parse throws a FormatException if the "turns" entry is not numeric.
		int iTurns = int.Parse(kEvent.data["turns"].ToString());
		string eventName = kEvent.data["event"].ToString();
    }

    protected virtual void UpdateTileSprite(int source)
    {
		// Selects every tile whose base type equals source and calls UpdateSprite on it.
		List<Match3Tile> aTiles = GetTileList(source, -1, false);
		Match3Tile kTile = null;
		int cnt = aTiles.Count;
        for (int i = 0; i < cnt; i++)
		{
			kTile = aTiles[i];
			kTile.UpdateSprite();
		}
	}

	protected virtual void ShuffleBoard()
	{
        // Pulls every tile except princess and construction tiles into a pool, leaving those in
        // place. It then fills each emptied cell in row-major order with a random pick from the
        // pool and tweens it there. The result is not checked for runs; ShuffleDone resolves any
        // after one second.
        if (m_bPlayerCanSwap)
        {
            M3Model.instance.GetCombat().StartForcedShuffle();
        }

        int iCol = 0;
        int iRow = 0;
		int iIndex;
        List<Match3Tile> aTiles = new List<Match3Tile>();

        // Collect all the tiles.
		for (iRow = 0; iRow < numRows; iRow++)
		{
			for (iCol = 0; iCol < numCols; iCol++)
			{
				iIndex = iCol + (iRow * numCols);
				Match3Tile kTile = m_aGrid[iIndex];
				if (kTile.tileType != TileType.TILE_PRINCESS && kTile.tileType != TileType.TILE_CONSTRUCTION)
				{
					aTiles.Add(kTile);
					m_aGrid[iIndex] = null;
				}
	
			}
		}
        for (iRow = 0; iRow < numRows; iRow++)
        {
            for (iCol = 0; iCol < numCols; iCol++)
            {
				iIndex = iCol + (iRow * numCols);
				if (m_aGrid[iIndex] == null)
				{
					// Random.Range with ints excludes the upper bound, so the pick is always a
					// valid index into the shrinking pool.
					int iPickRandom = Random.Range( 0, aTiles.Count );
					Match3Tile kTile = aTiles[iPickRandom];
					kTile.SetTileLocation(new Vector2(iCol, iRow));
					aTiles.RemoveAt(iPickRandom);
					m_aGrid[iIndex] = kTile;

					Vector3 vPos = GetLocationFromGridPoint(kTile.tileLocation.x, kTile.tileLocation.y);
					LeanTween.move(kTile.gameObject, vPos, SHUFFLE_DURATION).setEase( LeanTweenType.easeInQuad );
				}
			}
		}
		
		Mgr<SoundMgr>.inst.PlayFx("GemsPopulate");
		// Invoke reaches ShuffleDone by name; one second allows for the 0.5 s shuffle tween.
		Invoke("ShuffleDone", 1);
	}
	
	protected virtual void ShuffleDone()
	{
		ResolveMatchesNow();
	}
	
	// take in the number of rows and cols, actually only supports 7x7
	protected virtual void CreateBoard(M3LevelData kLevel)
	{
		// A board that exists is only shuffled, so it keeps its pools and backings.
		bool bShuffle = m_aGrid != null;
		// JobCreateBoard runs in both cases. The pools are filled only on the first build: 49 fly
		// tiles, one per cell, and 10 damage labels. These coroutines run alongside each other and
		// spread their work across frames.
		StartCoroutine(JobCreateBoard(kLevel));
		if (bShuffle)
			return;
		
        StartCoroutine(JobCreateFlyTiles(49));
        StartCoroutine(JobCreateDamageIndicators(10));
        StartCoroutine(JobCreateLevelBackings(kLevel));
	}
	
	protected virtual IEnumerator JobCreateBoard(M3LevelData kLevel)
	{
		// On the first build this creates 49 tiles, one per frame, each with a random appear delay
		// between 0 and 1 s. GetSafeRandomTileType keeps any run of three from forming, and an
		// error is logged if CheckForMatches still finds one.
		m_bCheckForNoMoves = false;
		if( m_aGrid != null )
		{
			ShuffleBoard();
			yield break;
		}
		
		
		m_aGrid = new Match3Tile[numRows * numCols];
		// The world position is zeroed first, then the local offset that places the board within
		// its parent is applied.
		transform.position = new Vector3(0,0,0);
		transform.localPosition = new Vector3(-0.832f, -1.35f,0);
	
		int col = 0;
		int row = 0;
		int index;
		for ( row = 0; row < numRows; row++ )
		{
			for ( col = 0; col < numCols; col++ )
			{
				index = col + (row * numCols);
				float fDelay = Random.Range( 0f, 1f );
				if( m_aGrid[index] == null )
				{
					Match3Tile kTile = AddTile(col, row, fDelay);
					m_aGrid[index] = kTile;
					yield return null;
				} 
			}
		}
		
		// With no runs on a fresh board this also dispatches eventAttackRange and resets the
		// cascade counters.
		CheckForMatches();

		if (m_aMatches.Count > 0)
			Debug.LogError("CreateBoard has matches " + m_aMatches.Count);
		
		AutoplayComputeMatches();

		BOUNDS = NGUIMath.CalculateAbsoluteWidgetBounds(transform);

		// princess tile
		if (m_iPrincessTileChance > 0)
		{
			m_iPrincessTilesLeft = kLevel.requiredPrincessTiles;
			CreatePrincessTile();
			m_bAllowCake = false;
			Match3Tile.SetCakeSpriteMode(false);
			ResourceCake.gameObject.SetActive(false);
			UpdateTileSprite(4);
		}

		// Listeners are told only after every tile exists and the princess tile, if any, is
		// placed.
		eventBoardReady.Dispatch();
	}
	
	protected virtual void CreatePrincessTile()
	{
		// Converts a random tile in the top row (numRows - 1 = 6) into a princess tile, which then
		// has the full board to travel down.
		int iCol = Random.Range(0, numCols);
		int iRow = numRows - 1;
        int iGridIndex = iCol + (iRow * numCols);
        Match3Tile kTile = m_aGrid[iGridIndex];
		kTile.ChangeMaterial((int)TileType.TILE_PRINCESS);
		m_aPrincessTilesOnBoard.Add(kTile);
		
		M3Model.instance.GetFirstTimeHandler().CheckFirstTime("FIRST_PRINCESS_TILE");
	}

    protected virtual IEnumerator JobCreateLevelBackings(M3LevelData kLevel)
    {
        // Places a backing for each cell covered by the level layout. Cells beyond the layout, or
        // every cell when there is no layout, still get a backing instantiated but parked at x =
        // -1000 in the unused pool for later AddBacking calls. One cell is handled per frame.
        string[] aLevelLayout = kLevel.tileBackings;
        int iCol = 0;
        int iRow = 0;
        int iPos;
        M3CellData cellData;
        TileBacking kClone;
        GameObject cloneObj;

        for (iRow = 0; iRow < numRows; iRow++)
        {
            for (iCol = 0; iCol < numCols; iCol++)
            {
                iPos = iCol + (iRow * numCols);
                if (aLevelLayout != null && iPos < aLevelLayout.Length)
                {
                    cellData = M3Model.instance.GetCell(aLevelLayout[iPos]);
                    kClone = AddBacking(iCol, iRow, cellData);
                    m_aBackings[iPos] = kClone;
                }
                else
                {
                    cloneObj = NGUITools.AddChild(gameObject, backingPrefab.gameObject);
                    kClone = cloneObj.GetComponent<TileBacking>();
                    float tempX;
                    Vector3 tempVector3;
                    tempX = -1000;
                    tempVector3 = cloneObj.gameObject.transform.localPosition;
                    tempVector3.x = tempX;
                    cloneObj.gameObject.transform.localPosition = tempVector3;
                    m_aUnusedBackings.Enqueue(kClone);
                }
                yield return null;
            }
        }
    }

    protected virtual void DestroyAllTiles(bool bAnimate)
    {
        // The Unity object test in the loop skips empty slots and already destroyed tiles.
        if (m_aGrid == null) return;

        for (int i = 0; i < m_aGrid.Length; i++)
        {
            Match3Tile kTile = m_aGrid[i];
            if (kTile)
                kTile.DestroyTile(bAnimate);
        }
    }

    protected virtual void DestroyAllBackings()
    {
        // Backings are not destroyed but returned to the pool, and a fresh empty array replaces
        // the old one.
        if (m_aBackings != null)
        {
            for (int i = 0; i < m_aBackings.Length; i++)
            {
                TileBacking kTile = m_aBackings[i];
                if (kTile)
                    m_aUnusedBackings.Enqueue(kTile);
            }
        }
        m_aBackings = new TileBacking[numRows * numCols];
    }

    protected virtual void RemoveAllBackings()
    {
        // Clears each backing's cell state but leaves it in its slot.
        if (m_aBackings != null)
        {
            for (int i = 0; i < m_aBackings.Length; i++)
            {
                TileBacking kTile = m_aBackings[i];
                if (kTile)
                    kTile.Clear();
            }
        }
    }

    protected virtual TileBacking AddBacking(int col, int row, M3CellData kCell)
    {
        // Reuses a pooled backing when one is available; only a newly instantiated one needs
        // GetSprite.
        TileBacking kClone = null;
        if (m_aUnusedBackings.Count > 0)
            kClone = m_aUnusedBackings.Dequeue();
        else
        {
            GameObject cloneObj = NGUITools.AddChild(gameObject, backingPrefab.gameObject);
            kClone = cloneObj.GetComponent<TileBacking>();
            kClone.GetSprite();
        }
        // Puts the backing at its cell's world position, 0.1 further along +z than the tile drawn
        // there.
        Vector3 vPosition = GetLocationFromGridPoint(col, row) + Vector3.forward * 0.1f;
        kClone.Init(col, row, kCell);
        kClone.transform.localScale = new Vector3(m_fBoardScale, m_fBoardScale, m_fBoardScale);
        kClone.transform.position = vPosition;
        return kClone;
    }

    protected virtual Match3Tile AddTile(int col, int row, float fDelay)
	{
		// Tiles are created row by row from the bottom-left, so the cells GetSafeRandomTileType
		// inspects to the left and below are already filled.
		Vector3 kPosition = GetLocationFromGridPoint(col, row);
        int iRandomTypePick = GetSafeRandomTileType(col, row, 99);
        
        Transform kObj = (Transform)Instantiate(tilePrefab, kPosition, Quaternion.identity);
		kObj.parent = transform;

		Match3Tile kTiles = kObj.GetComponent<Match3Tile>();
        kTiles.InitTile(this, iRandomTypePick, fDelay);
        kTiles.SetTileLocation(new Vector2(col, row));
				
		return kTiles;
	}
	
	// Use this to check for side by side tiles of same type at the start of a level
	protected virtual int GetSafeRandomTileType(int col, int row, int excludeType)
	{
        // The first loop rerolls while the pick equals excludeType, or equals both tiles to the
        // left (col > 1), so no horizontal run of three forms. If the pick then equals both tiles
        // below (row > 1), the method recurses with that type excluded. Example: with bows at cols
        // 1 and 2, a bow pick at col 3 is rerolled. Every reroll consumes a scripted setup tile
        // when one is active.
        int iRandomTypePick = GetRandomTileType(false, col, row);
		
		int prevTileType, twiceBackTileType;
		prevTileType = twiceBackTileType = (int)TileType.TILE_EMPTY;
		
        if (col > 1 || excludeType != (int)TileType.TILE_EMPTY)
        {
            if (col > 1)
            {
                prevTileType = (int)m_aGrid[col - 1 + row * numCols].tileType;
                twiceBackTileType = (int)m_aGrid[col - 2 + row * numCols].tileType;
            }
			while (iRandomTypePick == excludeType || (iRandomTypePick == prevTileType && iRandomTypePick == twiceBackTileType))
            {
                iRandomTypePick = GetRandomTileType(false, col, row);
            }
        }
		if (row > 1) 
		{
			prevTileType = (int)m_aGrid[col + (row - 1) * numCols].tileType;
			twiceBackTileType = (int)m_aGrid[col + (row - 2) * numCols].tileType;
			
			if (iRandomTypePick == prevTileType && iRandomTypePick == twiceBackTileType)
				iRandomTypePick = GetSafeRandomTileType(col, row, iRandomTypePick);
		}
		
		return iRandomTypePick;
	}

    public virtual int GetRandomTileType(bool bBonusTiles, int iCol, int iRow)
    {
        // Scripted setup tiles take precedence. A non-negative entry fixes the type, and the entry
        // is consumed either way.
        int randVal = Random.Range( 0, numOfTiles);
		
		if (m_aSetupTiles != null)
		{
			int tileTypeUsed = m_aSetupTiles[m_iSetupTile];
			if (tileTypeUsed >= 0)
				randVal = m_aSetupTiles[m_iSetupTile];
			
			m_iSetupTile++;
			if (m_iSetupTile >= m_aSetupTiles.Length)
				m_aSetupTiles = null;
		}
		else if(bBonusTiles)
		{
			// princess tile
			int val = Random.Range(0, 100);
			if (m_iPrincessTileChance > 0 && m_aPrincessTilesOnBoard.Count < MAX_PRINCESSTILES_ON_BOARD
				&& val < m_iPrincessTileChance && !IsTileInCol(TileType.TILE_PRINCESS, iCol))
			{
				randVal = (int)TileType.TILE_PRINCESS;
				M3Model.instance.GetFirstTimeHandler().CheckFirstTime("FIRST_PRINCESS_TILE");
			}

			// construction tile
			if (m_iConstructionTileChance > 0 && randVal < numOfTiles)
			{
				val = Random.Range(0, 100);
				if (m_aConstructionTilesOnBoard.Count < MAX_CONSTRUCTIONTILES_ON_BOARD
				    && val < m_iConstructionTileChance && !IsTileInCol(TileType.TILE_CONSTRUCTION, iCol))
					randVal = (int)TileType.TILE_CONSTRUCTION;
			}

			// specials
			if (m_iSpecialTileChance > 0 && randVal < numOfTiles)
			{
				val = Random.Range(0, 100);
				// Adds 10 to turn a basic type into its super variant, e.g. 2 ("bomb") becomes 12
				// ("super_bomb").
				if (val < m_iSpecialTileChance)
					randVal = 10 + randVal;
			}
		}

        return randVal;
    }

    public virtual void CreateMagicTile()
    {
        // Rolls a bonus-eligible type and paints it onto the last dropped tile.
        int iRandomTypePick = GetRandomTileType(true, -1, -1);

        if (m_kLastTileToDrop != null)
            m_kLastTileToDrop.ChangeMaterial(iRandomTypePick);
        else
            Debug.LogError("CreateMagicTile fails. LastTileToDrop is null");
    }

    protected virtual void OnLevelCompleted(EventData kEvent)
	{	
	}
	
	protected virtual void ShowHelp( bool forced )
	{
		Match3Tile kTile = null;
		int gridIndex;
		
		// Tutorial moves always used unless NPC moves
		if (m_tutorialMoves != null)
		{
			gridIndex = m_tutorialMoves[m_tutorialMoveIndex];
			if (gridIndex >= 0)
			{
				kTile = m_aGrid[gridIndex];
				CancelHelpTimer();
				if (forced || M3Model.instance.ShowHints())
				{
					kTile.ShowPotentialMatch();
					m_PotentialMatchTile = kTile;
				}

				return;
			}
			else if (gridIndex == HINT_FP)
			{
				return;
			}
			else if (gridIndex == HINT_CONS01 || gridIndex == HINT_CONS02 || gridIndex == HINT_CONS03 || gridIndex == HINT_CONS04)
			{
				return;
			}
		}

		// no tutorial, so ignore CheckForNoMoreMatches()
		m_bCheckForNoMoves = false;

		// A full move search runs here. A found move is hinted only if it is a different tile from
		// the current hint; no move at all starts the no-more-matches sequence.
		m_computer.Start(m_aGrid);
		M3PotentialMatch match = m_computer.GetMatch();

		if (match != null )
		{
			kTile = m_aGrid[match.sourceCol + (match.sourceRow * numCols)];
			if (kTile != m_PotentialMatchTile)
			{
				CancelHelpTimer();
				if (M3Model.instance.ShowHints())
				{
					kTile.ShowPotentialMatch();

					m_PotentialMatchTile = kTile;

					// Builds the first-time key from the hinted tile's base type name, e.g.
					// "FIRST_bow".
					M3Model.instance.GetFirstTimeHandler().CheckFirstTime("FIRST_" + m_aTileTypes[(int)kTile.GetBaseTileType()]); 
                }
			}
		}
		else
		{
            StartNoMoreMatches();
		}
    }

    protected virtual void CheckForNoMoreMatches()
    {
        // The deferred check requested by OnCellUpdate; it only acts when no move exists.
        m_bCheckForNoMoves = false;
        m_computer.Start(m_aGrid);
        M3PotentialMatch match = m_computer.GetMatch();

        if (match == null )
        {
            StartNoMoreMatches();
        }
    }

    protected virtual void CheckMoveTimer()
	{
		// The Invoke scheduled by StartHelpTimer always fires. A zero timer means the hint was
		// cancelled in between, so nothing is shown.
		if (m_fMoveTimer != 0)
		{
			ShowHelp(false);
		}
	}
	
	protected virtual void CancelHelpTimer()
	{
		// Stops the current hint pulse and zeroes the timer.
		if (m_PotentialMatchTile)
    		m_PotentialMatchTile.CancelPotentialMatch();
		
		m_PotentialMatchTile = null;
		m_fMoveTimer = 0;
	}
	
	public virtual void StartHelpTimer(float fDelay)
	{
		// Cancels any current hint before arming a new one after fDelay seconds.
		CancelHelpTimer();
		m_fMoveTimer = (Time.time + fDelay);
		Invoke ("CheckMoveTimer", fDelay);
	}
	
	public virtual bool IsAutoplay()
	{
		// Autoplay is on whenever the model's autoplay counter is positive.
		return M3Model.instance.m_autoplay > 0;
	}
	
	public virtual void Autoplay(bool on)
    {
        if (on) 
			M3Model.instance.AutoplayStart();
		else
			M3Model.instance.AutoplayStop();
    }
    
	protected virtual void OnAutoplay()
    {
		// Runs only while the player may swap. Unused hidden FP consumables are spent first.
		// Directions 0 and 1 are played as swaps, and any other direction is treated as a tap on a
		// powerup tile. The stats label is then rebuilt: entries starting with "level_" read level
		// stats, others read global stats, and empty entries become blank lines.
		if (IsAutoplay())
		{
			if (m_bPlayerCanSwap)
			{
				AutoplayComputeMatches();
				m_computer.Start(m_aGrid);
				M3PotentialMatch match = m_computer.GetMatch();

				if (match != null)
				{
                    M3ConsumableData kCon = M3Model.instance.GetConsumableByName("HIDDEN_FPMODE");
                    if (kCon != null && kCon.m_iCount > 0)
                    {
                        M3Model.instance.UseFatPrincess(kCon);
                    }
					else if (match.direction == 0)
						StartAutoplayMatch(match.sourceCol, match.sourceRow, match.col, match.row);
					else if (match.direction == 1)
						StartAutoplayMatch(match.sourceCol, match.sourceRow, match.col, match.row);
					else
					{
                        Match3Tile kTile = m_aGrid[match.sourceCol + (match.sourceRow * numCols)];
                        M3Model.instance.GetCombat().MakePlayerMove();
                        PowerupTileClicked(kTile);
					}
					noMoreMatches.gameObject.SetActive(true);
					string stats = M3Model.instance.GetLevelName() + "\n";
					foreach (string s in M3Model.instance.m_autoplayStats)
					{
						if (s != string.Empty)
						{
							if (s.IndexOf("level_") == 0)
								stats = stats + s + ":" + M3Model.instance.m_kLevelStats.GetStat(s, 0) + "\n";
							else
								stats = stats + s + ":" + M3Model.instance.m_kStats.GetStat(s, 0) + "\n";
						}
						else
							stats = stats + "\n";
					}
					noMoreMatches.text = stats;
					// Sets the label's x scale and then its y scale to 40, leaving z unchanged.
					noMoreMatches.gameObject.transform.localScale = new Vector3( 40, 
					                                                                noMoreMatches.gameObject.transform.localScale.y, 
					                                                                noMoreMatches.gameObject.transform.localScale.z );
					noMoreMatches.gameObject.transform.localScale = new Vector3( noMoreMatches.gameObject.transform.localScale.x, 
					                                                                40, 
					                                                                noMoreMatches.gameObject.transform.localScale.z );
				}
			}
		}
    }
	
	protected virtual void StartAutoplayMatch(int iCol, int iRow, int destCol, int destRow)
	{
		// A forward swap, so it goes through the same tutorial checks and move accounting as a
		// player swap.
		Swap( m_aGrid[iCol + (iRow * numCols)], m_aGrid[destCol + (destRow * numCols)], true);
	}

	protected virtual void AutoplayComputeMatches()
	{
		// Loads the current board into the move finder only when autoplay is on.
		if (IsAutoplay())
			m_computer.Start(m_aGrid);
	}

	// Debug methods
    
	protected virtual void DumpGrid(string reason)
	{
		// Walks rows from the top (numRows - 1) down to 0, building one string per row.
		int iRow;
		int iCol;
		string sTile = null;
		for (iRow = numRows - 1; iRow >= 0; iRow--)
		{
			sTile = "row " + iRow + ":";
			for (iCol = 0; iCol < numCols; iCol++)
			{
				sTile = sTile + m_aGrid[iCol + (iRow * numCols)].ToString();
			}
		}
	}

    // InputHandler methods
    public virtual bool TileClicked(Match3Tile kTile, Vector3 vPosition)
	{
		// Rejects the tap when swapping is not allowed, a press is already active, no tile was
		// hit, or the tile is mid-swap. A scripted tutorial step also rejects any tile that is
		// neither index of the current pair, unless the second index is -1. The method returns
		// true only when the tap was consumed.
		if (!m_bPlayerCanSwap)
			return false;
			
		if (m_bMouseDown)
		{
			Debug.LogError("Mouse down already");	
			return false;
		}
			
			
		if (kTile == null)
			return false;
			
		if (kTile.bSliding)
			return false;
		
		if (m_tutorialMoves != null)
		{
			int gridIndex = (int)(kTile.tileLocation.x + kTile.tileLocation.y * numCols);
			if(	gridIndex != m_tutorialMoves[m_tutorialMoveIndex] 
			    && gridIndex != m_tutorialMoves[m_tutorialMoveIndex + 1]
			    && m_tutorialMoves[m_tutorialMoveIndex + 1] != -1)
			{
				SetInstructions(GetWrongClick(M3Model.instance.GetCombat().m_tutorial,m_tutorialMoveIndex));
				return false;
			}
		}
		
        // A tile on a blocking cell is treated as armoured. Targeting modes still receive it and
        // decide for themselves; a normal tap on it fails with a sound.
        bool bArmored = false;
        M3CombatCell kCell = M3Model.instance.GetCombat().GetCombatCell((int)kTile.tileLocation.x, (int)kTile.tileLocation.y);
        if (kCell != null && kCell.IsBlocking())
            bArmored = true;

        if (m_bSmash)
            return SpecialSmash(kTile, bArmored);

		if (m_bPickRow)
			return SpecialPickRow(kTile, bArmored);

		if (m_bPickCol)
			return SpecialPickCol(kTile, bArmored);

        if (bArmored)
        {
            Mgr<SoundMgr>.inst.PlayFx("FailToMatch");
            return false;
        }

		CancelHelpTimer();

		// reset click/selected tile
		if (m_kSelectedTile == null || kTile == m_kSelectedTile)
		{
			m_kSelectedTile = kTile;
			m_bMouseDown = true;
			m_iSlideDirection = SLIDE_DIR_UNKNOWN;

            Vector3 vMousePoint = BoardCamera.inst.camera.WorldToScreenPoint(vPosition);
			m_pStartMouseLoc.x = vMousePoint.x;
			m_pStartMouseLoc.y = vMousePoint.y;

			SetAdjacentTiles();
			m_kSelectedTile.ShowAsSelected(true);
		}
		else
		{
			HideSelector();

			
			// A second tap on a neighbour starts a forward swap. A tap elsewhere clears the
			// selection and recurses, so the new tile becomes the first tap.
			if (IsTileInArray(m_kAdjacentTiles, kTile))
				Swap( m_kSelectedTile, kTile, true );
			else
			{
				M3Model.instance.GetAnalytics().SubmitAnalytics(M3Analytics.GA_DESIGN, "InvalidTile:TileClicked:NotAdjacent");
				ResetSwapClick();
				TileClicked(kTile, vPosition);
			}
		}

		return true;
	}
	
	protected virtual void SetAdjacentTiles()
	{
		// Fills four slots indexed by SLIDE_DIR. For the selected tile at (3, 2), index 17, the
		// slots are left 16, right 18, up 24 (row + 1) and down 10; each slot is left null at the
		// edge or when that cell is blocking.
		m_kAdjacentTiles = new List<Match3Tile>();
		m_kAdjacentTiles.Add(null);
		m_kAdjacentTiles.Add(null);
		m_kAdjacentTiles.Add(null);
		m_kAdjacentTiles.Add(null);
		int iLoc = (int)(m_kSelectedTile.tileLocation.x + m_kSelectedTile.tileLocation.y * numCols);
		M3CombatCell kCell = null;

		M3Combat combat = M3Model.instance.GetCombat();
        if (m_kSelectedTile.tileLocation.x - 1 >= 0)
		{
			kCell = combat.GetCombatCell((int)(m_kSelectedTile.tileLocation.x - 1), (int)(m_kSelectedTile.tileLocation.y));
			if (kCell == null || !kCell.IsBlocking())
                m_kAdjacentTiles[SLIDE_DIR_LEFT] = m_aGrid[iLoc - 1];
		}
        if (m_kSelectedTile.tileLocation.x + 1 < numCols)
		{
			kCell = combat.GetCombatCell((int)(m_kSelectedTile.tileLocation.x + 1), (int)(m_kSelectedTile.tileLocation.y));
			if (kCell == null || !kCell.IsBlocking())
                m_kAdjacentTiles[SLIDE_DIR_RIGHT] = m_aGrid[iLoc + 1];
		}
        if (m_kSelectedTile.tileLocation.y + 1 < numRows)
		{
			kCell = combat.GetCombatCell((int)(m_kSelectedTile.tileLocation.x), (int)(m_kSelectedTile.tileLocation.y + 1));
			if (kCell == null || !kCell.IsBlocking())
                m_kAdjacentTiles[SLIDE_DIR_UP] = m_aGrid[iLoc + numCols];
		}
        if (m_kSelectedTile.tileLocation.y - 1 >= 0)
		{
			kCell = combat.GetCombatCell((int)(m_kSelectedTile.tileLocation.x), (int)(m_kSelectedTile.tileLocation.y - 1));
			if (kCell == null || !kCell.IsBlocking())
                m_kAdjacentTiles[SLIDE_DIR_DOWN] = m_aGrid[iLoc - numCols];
		}
    }

    protected virtual void Swap( Match3Tile kTileA, Match3Tile kTileB, bool bForward )
    {
		// bForward marks a player or autoplay move; false is the bounce back after a swap that
		// made no run. Tiles already sliding or moving are ignored.
		CancelHelpTimer();
		if (kTileA.bSliding || kTileB.bSliding)
			return;
			
		if (kTileA.m_bMoving || kTileB.m_bMoving)
			return;

		if (bForward)
		{
			// A forward swap in a tutorial must include each non-(-1) index of the current pair,
			// otherwise the wrong-click instructions are shown and nothing moves.
			if (m_tutorialMoves != null)
			{
				int iLocA = (int)(kTileA.tileLocation.x + kTileA.tileLocation.y * numCols);
				int iLocB = (int)(kTileB.tileLocation.x + kTileB.tileLocation.y * numCols);
				int first = m_tutorialMoves[m_tutorialMoveIndex];
				int second = m_tutorialMoves[m_tutorialMoveIndex + 1];

				if( first != -1 && iLocA != first && iLocB != first)
				{
					SetInstructions(GetWrongClick(M3Model.instance.GetCombat().m_tutorial, m_tutorialMoveIndex));
					return;
				}
				if( second != -1 && iLocA != second && iLocB != second)
				{
					SetInstructions(GetWrongClick(M3Model.instance.GetCombat().m_tutorial, m_tutorialMoveIndex));
					return;
				}
			}
			
			kTileA.bSliding = true;
			kTileB.bSliding = true;
			
			// The move is committed here: further swaps are locked out and combat is told a move
			// is in progress.
			m_bPlayerCanSwap = false;
			M3Model.instance.GetCombat().MakePlayerMove();
		}

		// Captures B's cell before B takes A's cell, so A can then be given it.
		Vector2 vA = kTileB.tileLocation; // kTileA locations are old

		if (kTileA.bDestroyed || kTileB.bDestroyed)
		{
			return;
		}
			
		Vector3 vALocation = GetLocationFromGridPoint(kTileA.tileLocation.x, kTileA.tileLocation.y);
		Vector3 vBLocation = GetLocationFromGridPoint(kTileB.tileLocation.x, kTileB.tileLocation.y);

		kTileB.SetTileLocation(kTileA.tileLocation);
		kTileA.SetTileLocation(vA);
        
		// The grid is updated before the tweens start, so OnSwapOver's checks see the swapped
		// arrangement.
		m_aGrid[(int)(kTileA.tileLocation.x + (kTileA.tileLocation.y * numCols))] = kTileA;
		m_aGrid[(int)(kTileB.tileLocation.x + (kTileB.tileLocation.y * numCols))] = kTileB;
		
		
		iTween.MoveTo(kTileA.gameObject, iTween.Hash("position", vBLocation, "time", SWAP_DURATION, "easeType", "easeInQuad"));
		if (bForward)
		{
			// Only B's tween carries the completion callback, reached by name, with the pair
			// passed as a Match3Swap.
			iTween.MoveTo(kTileB.gameObject, iTween.Hash("position", vALocation, "time", SWAP_DURATION, "oncomplete", "OnSwapOver", "onCompleteParams", new Match3Swap(kTileA, kTileB), "oncompletetarget", gameObject, "easeType", "easeInQuad"));
		}
		else
		{
            Mgr<SoundMgr>.inst.PlayFx("FailToMatch");
            iTween.MoveTo(kTileB.gameObject, iTween.Hash("position", vALocation, "time", SWAP_DURATION, "oncomplete", "OnFailedSwapOver", "oncompletetarget", gameObject, "easeType", "easeInQuad"));
		}
	}

    protected virtual void OnFailedSwapOver()
    {
        // Hands control back to the player, lets combat undo the move it counted, and re-arms the
        // hint timer.
        m_bPlayerCanSwap = true;
        M3Model.instance.GetCombat().RetryPlayerMove();
		StartHelpTimer(m_fTimeUntilDisplayHint);
		M3Model.instance.GetAnalytics().SubmitAnalytics(M3Analytics.GA_DESIGN, "InvalidSwap");
	}

    protected virtual void ResetSwapClick()
    {
        m_kSelectedTile = null;
        HideSelector();
    }

    public virtual void OnSwapOver(Match3Swap kSwap)
    {
		// Mega and hyper swaps fire their own powerups; IsHyperSwap is evaluated only when
		// IsMegaSwap returned false. Otherwise each swapped tile is tested without recording, and
		// a hit triggers a full-board resolve, while a miss swaps the pair back.
		kSwap.m_kTileA.bSliding = false;
		kSwap.m_kTileB.bSliding = false;
		m_kSecondTile = kSwap.m_kTileB;
		
		bool hyper = IsMegaSwap(kSwap) || IsHyperSwap(kSwap);
		if (hyper)
		{

		}
		else
		{
			if (LookForMatches(kSwap.m_kTileA, false) || LookForMatches(kSwap.m_kTileB, false))
			{
				ResolveMatches();
				HideSelector();
			}
			else
			{
				Swap(kSwap.m_kTileA, kSwap.m_kTileB, false);
                ResetSwapClick();
			}
		}

		ClearInstructions();
		// This advance runs after both outcomes, including a swap that bounced back.
		if (m_tutorialMoves != null)
			GotoNextTutorialMove();
    }

    protected virtual void GotoNextTutorialMove()
    {
		if (m_tutorialMoves != null)
		{
            // Each scripted move uses two entries; with a four-entry list the index goes 0, 2, 4,
            // and 4 > 3 ends the tutorial.
            m_tutorialMoveIndex += 2;
		
			if (m_tutorialMoveIndex > m_tutorialMoves.Length - 1)
				m_tutorialMoves = null;
		}
    }

    public virtual string GetWrongClick(int iTutorial, int iMoveIndex)
    {
        // A one-based step number, so index 4 is step 3. The key becomes
        // "TUTORIAL_WRONGCLICK_<tutorial>_<step>" and falls back to the generic key when
        // localisation lacks it. Normal and FP steps also force their hint to show.
        int i = m_tutorialMoveIndex / 2 + 1;

        string sLocKey = null;
        int val = m_tutorialMoves[m_tutorialMoveIndex];

        if (val == HINT_FP)
        {
            sLocKey = "TUTORIAL_WRONGCLICK_FP";
            ShowHelp(true);
        }
        else if (val == HINT_CONS01)
            sLocKey = "TUTORIAL_WRONGCLICK_CONS01";
        else if (val == HINT_CONS02)
            sLocKey = "TUTORIAL_WRONGCLICK_CONS02";
        else if (val == HINT_CONS03)
            sLocKey = "TUTORIAL_WRONGCLICK_CONS03";
        else if (val == HINT_CONS04)
            sLocKey = "TUTORIAL_WRONGCLICK_CONS04";
        else
        {
            sLocKey = "TUTORIAL_WRONGCLICK_" + M3Model.instance.GetCombat().m_tutorial + "_" + i;
            ShowHelp(true);
        }

        if (!Mgr<LocalizationMgr>.inst.HasKey(sLocKey))
            sLocKey = "TUTORIAL_WRONGCLICK";

        return sLocKey;
    }

    public virtual void TileRelease(Match3Tile kTile, Vector2 vPosition)
	{
        // Ends the press and uses the release in one of three ways: a quick-time match, a powerup
        // tap, or a swap toward the release direction.
        if (!m_bMouseDown)
        {
            return;
        }

        m_bMouseDown = false;

        if (m_kSelectedTile != null)
		{
			m_kSelectedTile.ShowAsSelected(false);
			
			// check quick time event
			if (M3Model.instance.CheckQuickTimeMatch((int)m_kSelectedTile.tileType))
			{
				return;
			}
			
			// A press with no drag direction on a tile at or above TILE_CLICKING_ALLOWED activates
			// it as a powerup and uses up the move.
			if (m_iSlideDirection <= SLIDE_DIR_UNKNOWN && (int)m_kSelectedTile.tileType >= (int)Match3Tile.TILE_CLICKING_ALLOWED)
			{
				m_bPlayerCanSwap = false;
				M3Model.instance.GetCombat().MakePlayerMove();
				PowerupTileClicked(m_kSelectedTile);
				return;
			}
            selector.gameObject.transform.position = m_kSelectedTile.gameObject.transform.position;
        }

        // When the drag never passed MOVE_SENSITIVITY, the release point is tested once against
        // FLICK_SENSITIVITY.
        if (m_iSlideDirection <= SLIDE_DIR_UNKNOWN)
        {
            CheckSlideDirection(vPosition, FLICK_SENSITIVITY);
            SetSlideAmount(vPosition);
        }

        if (m_iSlideDirection > SLIDE_DIR_UNKNOWN)
        {
			if (m_kAdjacentTiles == null)
				Debug.LogError("Null adjacent");
            // m_bMouseDown is already false, so TileClicked accepts this as the second tap. A null
            // neighbour, at an edge or blocked cell, is rejected there.
            TileClicked(m_kAdjacentTiles[m_iSlideDirection], vPosition);
        }
        
    }

    protected virtual void OnTouchDown(EventData kEvent)
    {
        TouchEvent evt = kEvent as TouchEvent;
        // Records the raw touch position; TileClicked overwrites it with the selected tile's
        // projected screen position.
        m_pStartMouseLoc = evt.position;
    }

    protected virtual void CheckSlideDirection(Vector2 mp, float sensitivity)
    {
        // One axis must exceed twice the other and the threshold. Example: start (100, 100), now
        // (160, 110) gives x 60 > 20 and, with a threshold of 54, axis X. Now (130, 120) gives 30
        // <= 40 and 20 <= 60, so no axis yet.
        float x = Mathf.Abs(m_pStartMouseLoc.x - mp.x);
        float y = Mathf.Abs(m_pStartMouseLoc.y - mp.y);

        if (!(x <= y * 2)
            && x > sensitivity)
            m_iSlideDirection = SLIDE_DIR_X;
        else if (!(y <= x * 2)
            && y > sensitivity)
            m_iSlideDirection = SLIDE_DIR_Y;
    }

    protected virtual void SetSlideAmount(Vector2 mp)
    {
        // dif is start minus current. A positive x means the finger moved left, and a positive y
        // means it moved down because screen y grows upward. Values other than X and Y are left
        // unchanged.
        Vector2 dif = m_pStartMouseLoc - mp;
        if (m_iSlideDirection == SLIDE_DIR_X)
        {
            
            if (dif.x >= 0)
                m_iSlideDirection = SLIDE_DIR_LEFT;
            else
                m_iSlideDirection = SLIDE_DIR_RIGHT;
        }
        else if (m_iSlideDirection == SLIDE_DIR_Y)
        {
            if (dif.y >= 0)
                m_iSlideDirection = SLIDE_DIR_DOWN;
            else
                m_iSlideDirection = SLIDE_DIR_UP;
        }
	}
	
    protected virtual void OnTouchUp(EventData kEvent)
    {
		// catch the idle touch
		OnTouchMove(kEvent);

		if (m_bMouseDown)
        {
            TouchEvent evt = kEvent as TouchEvent;
            TileRelease(m_kSelectedTile, evt.position);
        }
    }

    protected virtual void OnTouchMove(EventData kEvent)
    {
        TouchEvent evt = kEvent as TouchEvent;
        if (m_bMouseDown)
        {
            // While a quick-time event is active, drags are ignored.
            Vector2 vMousePoint = evt.position;

			if( M3Model.instance.HasQuickTimeEvent() )
				return;
			
            // Once an axis is known, any further motion fixes a direction and releases at once, so
            // the swap starts mid-drag.
            if (m_iSlideDirection == SLIDE_DIR_UNKNOWN)
                CheckSlideDirection(vMousePoint, MOVE_SENSITIVITY);
            else if (vMousePoint != m_pStartMouseLoc)
            {
                SetSlideAmount(vMousePoint);

				//when arriving here, we know there is a slidedirection
                if (m_iSlideDirection > SLIDE_DIR_UNKNOWN)
                    TileRelease(null, vMousePoint);
            }
        }
	}
    
    protected virtual void HideSelector()
    {
		// Moves the marker's world x to -100, off the visible board.
		int tempInt;
		Vector3 tempVector3;
		tempInt = -100;
		tempVector3 = selector.gameObject.transform.position;
		tempVector3.x = tempInt;
        selector.gameObject.transform.position = tempVector3;
    }

    protected virtual void CheckForMatches()
    {
		// Starts from queued single-tile removals. When there are none, it scans every matchable
		// tile that is not yet in a run and not on a blocking cell. A tile where a horizontal and
		// a vertical run cross can appear in two runs.
		M3Combat combat = M3Model.instance.GetCombat();
        m_aMatches = new List<List<Match3Tile>>(m_aClicked);
        if (m_aMatches.Count == 0)
        {
            int len = numRows * numCols;
            int i;
            Match3Tile kTile = null;

            for (i = 0; i < len; i++)
            {
                kTile = m_aGrid[i];
				if ((int)kTile.tileType < (int)Match3Tile.TILE_MATCHING_ALLOWED && !IsTileInMatchesArray(kTile))
                {
					M3CombatCell kCell = combat.GetCombatCell((int)kTile.tileLocation.x, (int)kTile.tileLocation.y);
					if (kCell == null || !kCell.IsBlocking()) // this is added to prevent petrified tiles from causing the stalemate bug
                        LookForMatches(kTile, true);
                }
            }
        }
		
        if (m_aMatches.Count > 0)
            return;

		// No runs means the chain is over: listeners are told, and the cascade counters are reset.
		eventAttackRange.Dispatch(new M3AttackRangeEvent());

		ClearCascades();
    }

    protected virtual bool IsMegaSwap(Match3Swap kSwap)
    {
        bool result = false;
		
        // Both tiles must be in 10..16, the super_sword..super_stone range; both become TILE_MEGA
        // and "mega_trigger" fires at A's cell.
        if ( 	(int)kSwap.m_kTileA.tileType >= 10
         		&& (int)kSwap.m_kTileA.tileType <= 16
         		&& (int)kSwap.m_kTileB.tileType >= 10
         		&& (int)kSwap.m_kTileB.tileType <= 16)
        {
            kSwap.m_kTileA.tileType = TileType.TILE_MEGA;
            kSwap.m_kTileB.tileType = TileType.TILE_MEGA;
			
            string s = "mega_trigger";
            M3PowerupData kPowerUp = M3Model.instance.GetPowerup(s);
			M3Model.instance.UseMagic((int)kSwap.m_kTileA.tileLocation.x, (int)kSwap.m_kTileA.tileLocation.y, kPowerUp);
			M3Model.instance.IncrementStat(M3Stats.MEGA, s);

            result = true;
        }

        return result;
    }

    protected virtual bool IsHyperSwap(Match3Swap kSwap)
    {
        bool result = false;
        TileType iType = TileType.TILE_EMPTY;
        // When A is the five tile, B's base type must be below 6 or itself a five tile, otherwise
        // the swap is not hyper. A basic partner that also completes a run is resolved first, then
        // A is queued for removal. When both are five tiles, both branches run and iType ends up
        // as A's base type.
        if (kSwap.m_kTileA.tileType == TileType.TILE_M5)
        {
            iType = kSwap.m_kTileB.GetBaseTileType();
            if ((int)iType >= 6 && iType != TileType.TILE_M5)
                return false;

            if (iType != TileType.TILE_M5 && LookForMatches(kSwap.m_kTileB, false))
                ResolveMatches();
            SingleTileMatch(kSwap.m_kTileA);
        }

        if (kSwap.m_kTileB.tileType == TileType.TILE_M5)
        {
            iType = kSwap.m_kTileA.GetBaseTileType();
            if ((int)iType >= 6 && iType != TileType.TILE_M5 )
                return false;

            if (iType != TileType.TILE_M5 && LookForMatches(kSwap.m_kTileA, false))
                ResolveMatches();
            SingleTileMatch(kSwap.m_kTileB);
        }
		
        // Fires "five_" plus the partner's type name at A's cell, e.g. "five_bow" for a bow
        // partner. A partner at or above TILE_SIMPLE_COUNT is swapped for a random basic type
        // first.
        if (iType != TileType.TILE_EMPTY)
        {
            string sfx = "MatchWithM5";
            if (iType == TileType.TILE_M5)
                sfx = "MatchM5WithM5";
            else if ((int)iType >= (int)Match3Tile.TILE_SIMPLE_COUNT)
                iType = (TileType)Random.Range(0, numOfTiles);

            Mgr<SoundMgr>.inst.PlayFx(sfx);

            string s = "five_" + m_aTileTypes[(int)iType];
            M3PowerupData kPowerUp = M3Model.instance.GetPowerup(s);

            M3Model.instance.GetCombat().ExecutePowerup((int)kSwap.m_kTileA.tileLocation.x, (int)kSwap.m_kTileA.tileLocation.y, kPowerUp);
			M3Model.instance.IncrementStat(M3Stats.M5, s);
            result = true;
        }

        return result;
    }

    protected virtual void ConvertWildcards(List<Match3Tile> aMatch)
	{
		// The type is the first non-wild tile in the run, or the last tile's type when all are
		// wild, and it is written into every wild tile. Example: [wild, bow, bow] becomes three
		// bows, and the wild tile keeps the bow type afterwards.
		int i = 1;
		int cnt = aMatch.Count;
		Match3Tile kTile = aMatch[0];
        int iType = (int)kTile.tileType;
		while (iType == (int)TileType.TILE_WILD && i < cnt)
		{
			kTile = aMatch[i];
			iType = (int)kTile.tileType;
			i++;
		}
			
		i = 0;
        while (i < cnt)
        {
			kTile = aMatch[i];
			if (kTile.tileType == TileType.TILE_WILD)
				kTile.tileType = (TileType)iType;
			i++;
        }
    }

    protected virtual bool LookForMatches(Match3Tile kTile, bool bAdd)
    {
		// With bAdd false this is only a test. With bAdd true it records the horizontal and
		// vertical runs separately, so an L or T shape produces two runs that share a tile.
		if ((int)kTile.tileType < (int)Match3Tile.TILE_MATCHING_ALLOWED)
		{
			List<Match3Tile> aMatch = null;

			bool hasMatchAdded = false;
			aMatch = GetHorizMatches( kTile );
			if (aMatch.Count >= 3)
			{
				hasMatchAdded = true;
                if (bAdd)
				{
					ConvertWildcards(aMatch);
					m_aMatches.Add(aMatch);
				}
			}

			aMatch = GetVertMatches( kTile );
			if (aMatch.Count >= 3)
			{
				hasMatchAdded = true;
                if (bAdd)
				{
					ConvertWildcards(aMatch);
					m_aMatches.Add(aMatch);
				}
			}

			return hasMatchAdded;
		}

		return false;
	}
	
	protected virtual List<Match3Tile> GetVertMatches(Match3Tile kTile)
    {
        // For a wild tile the type is fixed by the first matching neighbour. The second pass skips
        // the first side so the other side's neighbour sets the type. The longer result wins, and
        // a tie keeps the first.
        List<Match3Tile> aMatches = GetVertMatches(kTile, true);
		
		// if this is a wildcard, try checking the other way
		if (kTile.tileType == TileType.TILE_WILD)
		{
			List<Match3Tile> aMatchesOther = GetVertMatches(kTile, false);
			if (aMatches.Count < aMatchesOther.Count)
				return aMatchesOther;
		}
		return aMatches;
	}
	
	protected virtual List<Match3Tile> GetVertMatches(Match3Tile kTile, bool checkright)
	{
		// Despite its name, this walks along the tile's row, first to higher columns and then to
		// lower ones, using tempTileLocation. It stops at the edge, a blocking cell or the first
		// non-matching tile. A wild origin adopts the first neighbour's base type. Example: row
		// [bow, bow, X] from col 0 returns two tiles, too few for a run.
		List<Match3Tile> aMatches = new List<Match3Tile>();
		// test if we're making a horiz match by swapping
		bool bCheckRight = checkright;
        int iPos = 1;
		Match3Tile kTestTile = null;
		M3Combat combat = M3Model.instance.GetCombat();
		int type = (int)kTile.GetBaseTileType();
        
		while (bCheckRight)
		{
			int newCol = (int)(kTile.tempTileLocation.x + iPos);
			if ( newCol < numCols )
			{
				M3CombatCell kCell = combat.GetCombatCell(newCol, (int)(kTile.tempTileLocation.y));
				if(kCell == null || !kCell.IsBlocking())
				{
					kTestTile = m_aGrid[newCol + (int)kTile.tempTileLocation.y * numCols];
					if (type == (int)TileType.TILE_WILD)
						type = (int)kTestTile.GetBaseTileType();
					bCheckRight = CompareTiles( type, kTile, kTestTile, aMatches );
				}
				else
					bCheckRight = false;
			}
			else
				bCheckRight = false;
			
			iPos++;
            
		}
        
        // test if we're making a horiz match by swapping
        bCheckRight = true;
        iPos = 1;
        
        while (bCheckRight)
		{
			int newCol = (int)(kTile.tempTileLocation.x - iPos);
			if ( newCol >= 0 )
            {
				M3CombatCell kCell = combat.GetCombatCell(newCol, (int)(kTile.tempTileLocation.y));
				if(kCell == null || !kCell.IsBlocking())
				{
					kTestTile = m_aGrid[newCol + (int)kTile.tempTileLocation.y * numCols];
					if (type == (int)TileType.TILE_WILD)
						type = (int)kTestTile.GetBaseTileType();
					bCheckRight = CompareTiles( type, kTile, kTestTile, aMatches );
				}
				else
					bCheckRight = false;
			}
			else
				bCheckRight = false;
			
			iPos++;
            
		}
        return aMatches;
    }

    protected virtual List<Match3Tile> GetHorizMatches(Match3Tile kTile)
    {
        // The same wild-tile handling as GetVertMatches, applied to the column walk.
        List<Match3Tile> aMatches = GetHorizMatches(kTile, true);
		
		// if this is a wildcard, try checking the other way
		if (kTile.tileType == TileType.TILE_WILD)
		{
			List<Match3Tile> aMatchesOther = GetHorizMatches(kTile, false);
			if (aMatches.Count < aMatchesOther.Count)
				return aMatchesOther;
		}
		return aMatches;
    }

    protected virtual List<Match3Tile> GetHorizMatches(Match3Tile kTile, bool checkup)
    {
		// Walks up the tile's column (higher rows), then down, with the same stopping rules and
		// wild-type adoption as the row walk.
		M3Combat combat = M3Model.instance.GetCombat();
		List<Match3Tile> aMatches = new List<Match3Tile>();
        // test if we're making a horiz match by swapping
        bool bCheckUp = checkup;
		int iPos = 1;
		Match3Tile kTestTile = null;
		int type = (int)kTile.GetBaseTileType();
		while (bCheckUp)
		{
			int newRow = (int)(kTile.tempTileLocation.y + iPos);
			if ( newRow < numRows )
			{
				M3CombatCell kCell = combat.GetCombatCell((int)(kTile.tempTileLocation.x), newRow);
				if(kCell == null || !kCell.IsBlocking())
				{
		            kTestTile = m_aGrid[(int)kTile.tempTileLocation.x + (newRow * numCols)];
					if (type == (int)TileType.TILE_WILD)
						type = (int)kTestTile.GetBaseTileType();
					bCheckUp = CompareTiles( type, kTile, kTestTile, aMatches );
				}
				else
					bCheckUp = false;
			}
			else
				bCheckUp = false;
			iPos++;
		}
		
        // test if we're making a horiz match by swapping
        bCheckUp = true;
        iPos = 1;
        while (bCheckUp)
		{
			int newRow = (int)(kTile.tempTileLocation.y - iPos);
			if ( newRow >= 0 )
			{
				M3CombatCell kCell = combat.GetCombatCell((int)(kTile.tempTileLocation.x), newRow);
				if(kCell == null || !kCell.IsBlocking())
				{
		            kTestTile = m_aGrid[(int)kTile.tempTileLocation.x + (newRow * numCols)];
					if (type == (int)TileType.TILE_WILD)
						type = (int)kTestTile.GetBaseTileType();
					bCheckUp = CompareTiles( type, kTile, kTestTile, aMatches );
				}
				else
					bCheckUp = false;
			}
			else
				bCheckUp = false;
			
			iPos++;
        }
        return aMatches;
    }
    
    protected virtual bool CompareTiles( int type, Match3Tile tile1, Match3Tile tile2, List<Match3Tile> aMatches )
    {
		// A wild tile2 or an equal base type matches. The first match adds the grid tile at
		// tile1's temp cell and then tile2, so a non-empty list holds at least two tiles. The
		// return value tells the caller whether to keep walking.
		bool hasMatched = false;
        if ((int)tile2.GetBaseTileType() == type || tile2.tileType == TileType.TILE_WILD)
        {
            if (aMatches.Count == 0)
            {
                Match3Tile grid = m_aGrid[(int)(tile1.tempTileLocation.x + tile1.tempTileLocation.y * numCols)];
                if (grid != tile1)
				    Debug.LogError("Not sure why T1 and Grid differ" + tile1 + " grid=" + grid);
                aMatches.Add(grid);
                aMatches.Add(tile2);
            }
            else
                aMatches.Add(tile2);
			hasMatched = true;
		}
		return hasMatched;
    }
	
	protected virtual void PowerupTileClicked(Match3Tile kTile)
	{
		// m_bReady false marks a tile already consumed by a match; it is not queued twice.
		if (!kTile.m_bReady)
		{
            Debug.LogError("Tile was previously matched");
            return;
		}
		
		SingleTileMatch(kTile);

		ResolveMatchesNow();
        ResetSwapClick();
    }

    protected virtual void ResolveCascades()
	{
        // Invoked by name from CheckForCascades after RESOLVE_CASCADE_INTERVAL.
        m_bFalling = false;
        ResolveMatches();
    }

    protected virtual void ResolveMatches()
    {
        // Silently ignores the call while a resolve is running, whereas ResolveMatchesNow logs a
        // warning.
        if (m_bResolvePending)
            return;

		ResolveMatchesNow();
	}
	
    protected virtual void ResolveMatchesNow()
	{
        if (m_bResolvePending)
        {
            Debug.LogWarning("resolve in progress");
            return;
        }

        // No runs sends control to CheckForCascades, which may run queued magic or finish the
        // move.
        CheckForMatches();
		if( m_aMatches.Count == 0 )
		{
            CheckForCascades();
			return;
		}
		
		m_bResolvePending = true;
        // The queued clicks already sit in m_aMatches, so they are cleared here to avoid being
        // picked up again.
        m_aClicked = new List<List<Match3Tile>>();
		m_bFalling = true;
		
		aTilesToMove = new List<Match3Tile>();
        aMatchedTilesToMove = new List<Match3Tile>();
		// The per-column removal counters are fresh for each resolve; nine slots cover all seven
		// columns.
		aNumMatchesInColumn = new int[9];
		
		m_kAttack = new M3HeroAttack();
		
		m_iResolveMatch = 0;
        StartCoroutine(ResolveMatches_Match());
    }

    protected virtual IEnumerator ResolveMatches_Match()
	{
		bool bValid;
		
		bool bAllTilesMatched = false;
		// Counts runs, not tiles: this only holds when every cell was queued as its own
		// single-tile run, at least 49 runs.
		if (m_aMatches.Count >= numRows * numCols)
			bAllTilesMatched = true;

		// For each addition in M3Match to m_aMatches		
		while (m_iResolveMatch < m_aMatches.Count)
		{
            // give a graphical indication that a cascade is occurring
			// remember m_cascades gets cleared every time the level is reset
			List<Match3Tile> aMatch = m_aMatches[m_iResolveMatch];
			int matchLength = aMatch.Count;
			
			// Single-tile removals do not add to the chain.
			if(matchLength > 1)
			{
				m_cascades++;
                ShowChainText();
			}

			// Add the match to the model, giving a chance to the player to do a powerup
			bValid = AddMatch(aMatch, m_cascades);
			bool bSpecial4 = false;
			int j;
			int iSpecial;
			Match3Tile kTile = null;
			// The middle index is count / 2: tile 1 of 3, tile 2 of 4 or 5. Only this tile
			// launches a fly tile.
			Match3Tile middleTile = aMatch[matchLength / 2];
			kTile = middleTile;
				
			// Clear the Tiles in the match, and setup the tiles to fly to the queue, while the rest fall down
			for (j = 0; j < matchLength; j++)
			{
                bool bTandL = false;

                kTile = aMatch[j];

				bool bNPCGenerated = kTile.tileType == TileType.TILE_DEATH || kTile.tileType == TileType.TILE_ASH;// popaction tiles or ashing
				// A tile already removed by an earlier run is where two runs cross; that branch
				// further down grants the crossing bonus instead of a second removal.
				if (!IsTileInArray(aMatchedTilesToMove, kTile))
				{
					kTile.Matched();
					aMatchedTilesToMove.Add(kTile);

					if (matchLength > 0)
						AddMatchEffect(kTile, matchLength);

					if (m_bPlayerTurn)
					{
						// 4 matches spawn an extra turn
						if (!bSpecial4 && matchLength > 3 && !bNPCGenerated)
						{
							if (kTile == m_kSelectedTile || kTile == m_kSecondTile)
							{
								QueueMagic(new M3PowerupEvent(M3Model.instance.GetPowerup("four_extra"), (int)kTile.tileLocation.x, (int)kTile.tileLocation.y));
								ShowDamageIndicator(kTile, Mgr<LocalizationMgr>.inst.StringLookup("ExtraTurn"));
								
								iSpecial = matchLength == 4 ? 10 + (int)kTile.GetBaseTileType() : 38;
								kTile.SetMatchSpecial((TileMatchSpecial)iSpecial);
								bSpecial4 = true;
								
								SetExitPosition(aMatch, kTile);
                                M3Model.instance.GetFirstTimeHandler().CheckFirstTime("FIRST_" + m_aTileTypes[iSpecial]); 
							}
							else if (j == matchLength -1)// always give it to middle tile
							{
								// kTile is rebound to the middle tile, so the powerup, sound and
								// fly-tile steps of this iteration act on it.
								kTile = aMatch[matchLength / 2];
								QueueMagic(new M3PowerupEvent(M3Model.instance.GetPowerup("four_extra"), (int)kTile.tileLocation.x, (int)kTile.tileLocation.y));
								ShowDamageIndicator(kTile, Mgr<LocalizationMgr>.inst.StringLookup("ExtraTurn"));
								
								iSpecial = matchLength == 4 ? 10 + (int)kTile.GetBaseTileType() : 38;
								kTile.SetMatchSpecial((TileMatchSpecial)iSpecial);
								bSpecial4 = true;
								
								SetExitPosition(aMatch, kTile);
                                M3Model.instance.GetFirstTimeHandler().CheckFirstTime("FIRST_" + m_aTileTypes[iSpecial]); 
							}
						}

						// special tile powerups
						M3PowerupData kPowerUp = M3Model.instance.GetPowerup(m_aTileTypes[(int)kTile.tileType]);
						if (kPowerUp != null)
						{
							M3Model.instance.GetCombat().ExecutePowerup((int)kTile.tileLocation.x, (int)kTile.tileLocation.y, kPowerUp);
						}
					}
				}
				else if (matchLength > 1 && m_bPlayerTurn && !bNPCGenerated)
				{
					// A crossing tile of two runs queues "tocake" at that cell, or "towood" when
					// cake is off, and shows the matching label.
					if (m_bAllowCake)
					{
						QueueMagic(new M3PowerupEvent(M3Model.instance.GetPowerup("tocake"), (int)kTile.tileLocation.x, (int)kTile.tileLocation.y));
						ShowDamageIndicator(kTile, Mgr<LocalizationMgr>.inst.StringLookup("ToCake"), -0.2f);
					}
					else if (m_bAllowWood)
					{
						QueueMagic(new M3PowerupEvent(M3Model.instance.GetPowerup("towood"), (int)kTile.tileLocation.x, (int)kTile.tileLocation.y));
						ShowDamageIndicator(kTile, Mgr<LocalizationMgr>.inst.StringLookup("ToWood"), -0.2f);
					}
                    bTandL = true;
				}

                if (bTandL)
                    Mgr<SoundMgr>.inst.PlayFx("MatchTandL");
                else if (matchLength <= 3 || bNPCGenerated)
                    Mgr<SoundMgr>.inst.PlayFx("Match3");
                else if (matchLength == 4)
                    Mgr<SoundMgr>.inst.PlayFx("Match4");
                else
                    Mgr<SoundMgr>.inst.PlayFx("Match5");

				// The counter goes up once per matched tile, so later tiles in a chain play higher
				// combo sounds.
				switch (m_matches++)
				{
					case 0: break;
					case 1: Mgr<SoundMgr>.inst.PlayFx("Match3Level1"); break;
					case 2: Mgr<SoundMgr>.inst.PlayFx("Match3Level2"); break;
					case 3: Mgr<SoundMgr>.inst.PlayFx("Match3Level3"); break;
					default: Mgr<SoundMgr>.inst.PlayFx("Match3Level4"); break;
				}

                // queue a fly tile effect based on the match type/attack
                if (m_bPlayerTurn)
				{
                    // In the all-tiles case no fly tile will carry the attack, so each tile is
                    // moved off-screen and the attack is queued directly.
                    if (bAllTilesMatched) // if the match all-at-once trick is true...
                    {
                        // off-screen it
                        Vector3 vOffscreen = kTile.transform.position;
                        vOffscreen.x = -1000;
                        kTile.transform.position = vOffscreen;

						M3Model.instance.QueueAttack(m_kAttack);// always queue the attack since the tiles wont
					}
					else
					{
						// if were in a valid match...
						// update the board and model
						if (bValid && kTile == middleTile)
						{
							if ((int)kTile.tileType < (int)Match3Tile.TILE_MATCHING_ALLOWED || kTile.tileType == TileType.TILE_CONSTRUCTION || kTile.tileType == TileType.TILE_PRINCESS)
							{
								// The fly tile starts at the cell. Wood and cake head to their
								// icons, construction to its queue slot, and everything else to
								// the attack queue.
								Match3Tile kTileScript = GetNewFlyTile(kTile);
								Vector3 kFinalLoc = new Vector3();

								bool bWood = false;
								bool bCake = false;
								
								switch (kTile.tileType)
								{
									case TileType.TILE_WOOD:
										bWood = true;
										kFinalLoc = ResourceWood.position;
										break;
									case TileType.TILE_CAKE:
										bCake = true;
										kFinalLoc = ResourceCake.position;
										break;
									case TileType.TILE_CONSTRUCTION:						
										kFinalLoc = queueScript.GetFlyPosition(true);
										break;
									default:
										kFinalLoc = queueScript.GetFlyPosition(false);
										break;
								}

								// When the resource is switched off, the fly tile is counted and
								// immediately returned through DoneFlying, keeping m_flying
								// balanced.
								if (!m_bAllowCake && bCake == true)//not define in m3 mode
								{
									m_flying += 1;
									DoneFlying(kTileScript);
								}
								else if (!m_bAllowWood && bWood == true)//not define in m3 mode
								{
									m_flying += 1;
									DoneFlying(kTileScript);
								}
								else
								{
									kFinalLoc.z = -2;
									kTileScript.FlyToQueue( kFinalLoc, m_kAttack );
									m_flying += 1;
								}
								if (kTile.tileType == TileType.TILE_PRINCESS)
								{
									Mgr<SoundMgr>.inst.PlayFx("PrincessTileCollected");
									AddParticleTrail(kTileScript, kFinalLoc);
								}
							}
						}
					}
				}

                // One frame passes per tile and per run, so effects and sounds are spread out. The
                // tile shift starts only after every run is processed.
                yield return null;
			}
			m_iResolveMatch++;
            yield return null;
		}

        // shift tiles 
        ResolveMatches_Tiles();
    }

    protected virtual string GetMatchTileSuffix(TileType kTileType)
	{
        // Maps each basic colour to an effect-name suffix; other types return an empty suffix,
        // which selects the plain effect.
        string match_suffix = string.Empty;
		switch (kTileType)
		{
		    case TileType.TILE_SWORD:	match_suffix = "RED"; break;
		    case TileType.TILE_BOW:		match_suffix = "YLW"; break;
		    case TileType.TILE_BOMB:	match_suffix = "ORN"; break;
		    case TileType.TILE_HEAL:	match_suffix = "BLU"; break;
		    case TileType.TILE_CAKE:	match_suffix = "PRP"; break;
		    case TileType.TILE_WOOD:	match_suffix = "GRN"; break;
		}
        return match_suffix;
    }

    protected virtual void PreloadAllMatchEffects()
    {
        // Acquires every effect for run lengths 3 to 5, e.g. "MatchEffect_4RED", before play needs
        // them.
        for (int i = 3; i <= 5; i++)
        {
            Mgr<EffectsMgr>.inst.AcquireEffect("MatchEffect_" + i );
            Mgr<EffectsMgr>.inst.AcquireEffect("MatchEffect_" + i + GetMatchTileSuffix(TileType.TILE_SWORD));
            Mgr<EffectsMgr>.inst.AcquireEffect("MatchEffect_" + i + GetMatchTileSuffix(TileType.TILE_BOW));
            Mgr<EffectsMgr>.inst.AcquireEffect("MatchEffect_" + i + GetMatchTileSuffix(TileType.TILE_BOMB));
            Mgr<EffectsMgr>.inst.AcquireEffect("MatchEffect_" + i + GetMatchTileSuffix(TileType.TILE_HEAL));
            Mgr<EffectsMgr>.inst.AcquireEffect("MatchEffect_" + i + GetMatchTileSuffix(TileType.TILE_CAKE));
            Mgr<EffectsMgr>.inst.AcquireEffect("MatchEffect_" + i + GetMatchTileSuffix(TileType.TILE_WOOD));
        }
    }

    protected virtual void AddMatchEffect(Match3Tile kTile, int matchLength)
    {
        // A single-tile removal uses the length-4 effect. If no effect is found for the built
        // name, for instance a length of 6, the plain "MatchEffect_3" is used.
        if (matchLength == 1)
            matchLength = 4;
        string prefix = "MatchEffect_" + matchLength + GetMatchTileSuffix(kTile.GetBaseTileType());
        EffectsHandler kEffect = Mgr<EffectsMgr>.inst.AcquireEffect(prefix);
        if (!kEffect)
            kEffect = Mgr<EffectsMgr>.inst.AcquireEffect("MatchEffect_3");
        kEffect.transform.position = kTile.transform.position;
        kEffect.Pulse();
    }
	
	/// <summary>
	/// Orders tiles top row first, then left to right, with nulls last. ResolveMatches_Tiles
	/// depends on this so that higher removals are handled before the tiles above lower ones shift
	/// onto the rows where matched tiles still wait.
	/// </summary>
	protected virtual int SortMatches(Match3Tile a, Match3Tile b)
	{
		// Example order: (2, 5), then (0, 3), then (4, 3).
		if (a == b)
			return 0;

		if (a == null && b == null)
			return 0;

		if (b == null)
			return -1;

		if (a == null)
			return 1;

		if (a.tileLocation.y > b.tileLocation.y)
			return -1;

		if (a.tileLocation.y < b.tileLocation.y)
			return 1;

		if (a.tileLocation.x < b.tileLocation.x)
			return -1;

		if (a.tileLocation.x > b.tileLocation.x)
			return 1;

		return 0;
	}

    // Swap, fall, and respawn tiles that were matched
    protected virtual void ResolveMatches_Tiles()
    {
        // Removes matched tiles, drops the tiles above them and respawns the removed objects above
        // the board. Special tiles exit and stay on the board. Each other removal moves every
        // non-matched tile above it down one row, and the removed object is reused at row numRows
        // - 1 + the column's removal count.
        int i;
        int j;
        Match3Tile kTile = null;

        aMatchedTilesToMove.Sort(SortMatches);
		// Move the matched tiles and replace them with new ones

		for (i = 0; i < aMatchedTilesToMove.Count; i++)
		{
			kTile = aMatchedTilesToMove[i];

            // track the number of consecutive tile matches in a column
			TileMatchSpecial specialCell = kTile.GetMatchSpecial();
			if (specialCell != TileMatchSpecial.SPECIAL_NONE)
			{
				kTile.ExitStage();
				aMatchedTilesToMove[i] = null;
				if (!IsTileInArray(aTilesToMove, kTile))
					aTilesToMove.Add(kTile);
			}
			else
			{
				aNumMatchesInColumn[(int)kTile.tileLocation.x]++;

				// move tiles above iTile down to it
				int iFallTileDist = 1;
				Match3Tile nextTile = null;

				// Trace for column 3 with removals at rows 4 and 2. Row 4 is handled first: rows 5
				// and 6 drop to 4 and 5, and the removed tile goes to row 7. Row 2 is next: rows
				// 3, 4 and 5 drop to 2, 3 and 4, and the second removed tile goes to row 8.
				for (j = (int)kTile.tileLocation.y; j < numRows; j++)
				{
					nextTile = m_aGrid[(int)kTile.tileLocation.x + (j * numCols)];
					TileBacking kBacking = m_aBackings[(int)kTile.tileLocation.x + (j * numCols)];

					if (nextTile == null)
						continue;
					
					if (nextTile.GetMatchSpecial() != TileMatchSpecial.SPECIAL_NONE || !IsTileInMatchesArray(nextTile))
					{
						m_aGrid[(int)nextTile.tileLocation.x + ((int)nextTile.tileLocation.y * numCols)] = null;
						nextTile.tileLocation.y -= iFallTileDist;
						if (!IsTileInArray(aTilesToMove, nextTile))
							aTilesToMove.Add(nextTile);
						m_aGrid[(int)nextTile.tileLocation.x + ((int)nextTile.tileLocation.y * numCols)] = nextTile;
						iFallTileDist = 1;
					}
				}
				// add new tile to the column
				int iNewTileLocY = numRows - iFallTileDist + aNumMatchesInColumn[(int)kTile.tileLocation.x];
				Match3Tile kReplacedTile = ReplaceTile(kTile, iNewTileLocY);
				aMatchedTilesToMove[i] = kReplacedTile;
				aTilesToMove.Add(kReplacedTile);
			}
        }
		
      
		// Move all affected tiles
		// These tiles are shifted and spawned above the column but the EXIT_MOVE causes them to move
		for (i = 0; i < aMatchedTilesToMove.Count; i++)
		{
			// if a tile was already removed, don't try removing it again!
			kTile = aMatchedTilesToMove[i];
			
			if(kTile)
				kTile.tileLocation.y -= aNumMatchesInColumn[(int)kTile.tileLocation.x];
		}		
		
		
        // setup the tile fall delays

        float[] aColDelay = new float[numCols];

		// This doesn't just move tiles down anymore, tiles can also be spawned above the board
        for (i = 0; i < aTilesToMove.Count; i++)
        {
            kTile = aTilesToMove[i];
			Vector3 kFinalLoc = GetLocationFromGridPoint(kTile.tileLocation.x, kTile.tileLocation.y);

			if (kTile.MoveDown( kFinalLoc, aColDelay[(int)kTile.tileLocation.x] ))
				m_falling += 1;
            m_aGrid[(int)(kTile.tileLocation.x + (kTile.tileLocation.y * numCols))] = kTile;
            kTile.tempTileLocation = kTile.tileLocation; // update the temp loc as well, so swaps still work

            aColDelay[(int)kTile.tileLocation.x] += DELAY_PER_COL;
        }
		
		m_aMatches = new List<List<Match3Tile>>();

        m_kLastTileToDrop = kTile;
		// Releases the resolve lock. If nothing animates, cascades are checked now; otherwise the
		// last DoneFalling does it.
		m_bResolvePending = false;
		
		if (m_falling == 0)
		{
			Debug.LogError("None falling. Check for cascades");
			CheckForCascades();
		}

	}
	
	protected virtual void AddParticleTrail(Match3Tile kTileScript, Vector3 kFinalLoc)
	{
		// Attaches a particle trail that follows the fly tile's transform.
		Transform kTrailParticle = (Transform)Instantiate(particleTrails, new Vector3(0,0,0), Quaternion.identity);
		kTrailParticle.parent = gameObject.transform;
		TrailParticles kParticleScript = (TrailParticles)kTrailParticle.GetComponent<TrailParticles>();
		kParticleScript.EnableTrailParticles(kTileScript.gameObject.transform);
	}
	
	protected virtual Match3Tile GetNewFlyTile(Match3Tile kTile)
	{
		// Takes a pooled fly tile when one is available, places it on the source cell at z = -2
		// and gives it the source tile's type and cell.
		Match3Tile kTileScript = null;
		if (m_aFlyTiles.Count > 0)
		{
			kTileScript = m_aFlyTiles.Dequeue();
		}
		else
		{
			GameObject kTileObj = NGUITools.AddChild(attackQueue.gameObject, flyPrefab.gameObject);
			kTileScript = kTileObj.GetComponent<Match3Tile>();
		}
		kTileScript.transform.position = GetLocationFromGridPoint(kTile.tileLocation.x, kTile.tileLocation.y);
		float tempFloat = -2;
		Vector3 tempVector = kTileScript.transform.position;
		tempVector.z = tempFloat;
		kTileScript.transform.position = tempVector;
		kTileScript.InitTile(this, (int)kTile.tileType, 0);
		kTileScript.SetTileLocation(new Vector2(kTile.tileLocation.x, kTile.tileLocation.y));
		kTileScript.ShowTile();
		return kTileScript;
	}
	
	protected virtual void SetExitPosition(List<Match3Tile> aMatch, Match3Tile kTargetTile)
	{
		int i;
		int cnt = aMatch.Count;
		// Every other tile in the run heads to the kept tile's position, and the kept tile changes
		// in place.
		for (i = 0; i < cnt; i++)
		{
			Match3Tile kTile = aMatch[i];
			if (kTile != kTargetTile)
			{
				kTile.m_iExit = TileExit.EXIT_POSITION;
				kTile.targetPosition = kTargetTile.transform.position;
			}
			else
			{
				kTile.m_iExit = TileExit.EXIT_CHANGE;
			}
		}
	}

    public virtual void DoneFlying(Match3Tile kTile)
    {
        // Returns the fly tile to the pool. When MoveComplete had been deferred and this was the
        // last fly tile, the move finishes now.
        m_flying -= 1;
		
		if (m_flying <= 0 && m_moveCompleteWaitingOnFlying)
			MoveComplete();
        kTile.HideTile();
        m_aFlyTiles.Enqueue(kTile);
    }

    public virtual void DoneFalling(Match3Tile kTile)
    {
        // The last falling tile to land starts the cascade check.
        m_falling -= 1;
		
		if (m_falling == 0)
			CheckForCascades();
    }
	
	protected virtual Match3Tile ReplaceTile(Match3Tile kTile, int iRow)
    {
        // Reuses the removed tile object at iRow above the board with a new bonus-eligible type.
        // Princess and construction tiles are registered, and wood and cake tiles get their level
        // bonuses.
        int col = (int)kTile.tileLocation.x;
        kTile.transform.position = GetLocationFromGridPoint(col, iRow);
        kTile.InitTile(this, GetRandomTileType(true, col, iRow), 0);
        kTile.SetTileLocation(new Vector2(col, iRow));
		TileType temp = kTile.tileType;
		if (temp == TileType.TILE_PRINCESS)
			m_aPrincessTilesOnBoard.Add(kTile);
		else if (temp == TileType.TILE_CONSTRUCTION)
			m_aConstructionTilesOnBoard.Add(kTile);
		else if (temp == TileType.TILE_WOOD)
        	AddTileBonus(kTile,M3Model.instance.GetWoodMultiplier());
		else if (temp == TileType.TILE_CAKE)
        	AddTileBonus(kTile,M3Model.instance.GetCakeMultiplier());
        return kTile;
    }

    protected virtual void AddTileBonus(Match3Tile kTile, float multiplier)
    {
        // A bonus count is scaled by the multiplier and truncated, so 5 * 1.5 gives 7. Without a
        // count, a per-level multiplier is applied instead when one is set.
        M3LevelData kLevel = M3Model.instance.GetCurrentLevel();
        int iBonusCount = kLevel.GetTileBonusCount(kTile.tileType);
        if (iBonusCount > 0)
        {
            kTile.SetBonusCount((int)((float)iBonusCount * multiplier));

            // first time tile counter tile
            M3Model.instance.GetFirstTimeHandler().CheckFirstTime("FIRST_TILE_COUNTER");
        }
        else
        {
            int iBonusMult = kLevel.GetTileBonusMultiplier(kTile.tileType);
            if (iBonusMult > 0)
            {
                kTile.SetBonusMultiplier(iBonusMult);

                // first time tile counter tile
                M3Model.instance.GetFirstTimeHandler().CheckFirstTime("FIRST_TILE_MULTIPLIER");
            }
        }
    }

    protected virtual void CheckForCascades()
    {
        m_bFalling = false;
		// Queued magic runs before anything else. A special that ran returns true and schedules
		// its own resolve; an empty special returns false and the next event is tried.
		if (m_aMagic.Count > 0)
		{
			if (DequeueMagic())
				return;
			else
				CheckForCascades();
		}
        else
        {
			bool bShowHint = false;
			int j;
			Match3Tile kTile;
			int row;

            // Princess and construction tiles on row 0 are queued as single-tile removals, and the
            // CheckForMatches call below picks them up.
            if (m_aPrincessTilesOnBoard.Count > 0)
            {
                for (j = m_aPrincessTilesOnBoard.Count - 1; j >= 0; j--)
                {
                    kTile = m_aPrincessTilesOnBoard[j];
					row = (int)kTile.tileLocation.y;
					if (row == 0)
					{
						bShowHint = true;
						PrincessTileAtBottom(kTile);
						m_aPrincessTilesOnBoard.RemoveAt(j);
					}
				}
			}

			// construction tile
			if (m_aConstructionTilesOnBoard.Count > 0)
			{
				for (j = m_aConstructionTilesOnBoard.Count - 1; j >= 0; j--)
				{
					kTile = m_aConstructionTilesOnBoard[j];
					row = (int)kTile.tileLocation.y;
					if (row == 0 && m_iConstructionTileChance != 0)
					{
						bShowHint = true;
						m_aConstructionTilesOnBoard.RemoveAt(j);
						ConstructionTileAtBottom(kTile);
					}
				}
			}

            // look for cascades and resolve them
            CheckForMatches();
			// Further runs are resolved after a short pause. Otherwise a pending quick-time pick
			// runs, or the move completes.
			if( m_aMatches.Count > 0)
			{
				m_bFalling = true;
				Invoke( "ResolveCascades", RESOLVE_CASCADE_INTERVAL );
			}
            else if (m_bPickQuickTimeTile)
                OnPickQuickTimeTile(null);
			else
			{
                MoveComplete();
			}
        }
    }
	
	
	protected virtual void MoveComplete()
	{
		// Waits for fly tiles by setting a flag that DoneFlying honours. While tiles are still
		// falling it returns, because DoneFalling leads back here through CheckForCascades.
		if (m_flying > 0)
		{
			m_moveCompleteWaitingOnFlying = true;
		}
		else
		{
			if (m_falling > 0)
				return;
			
		
			m_moveCompleteWaitingOnFlying = false;
            ResetSwapClick();
            // A board with no legal move is rebuilt; otherwise the board is covered and combat is
            // told the move is complete.
            if (!m_computer.HasMatch(m_aGrid))
				StartNoMoreMatches();
            else
            {
                BlockBoard(true);
                M3Model.instance.GetCombat().MoveComplete();
            }
        }
	}
    
    protected virtual void PrincessTileAtBottom(Match3Tile kTile)
    {
		// Removing the princess tile as a one-tile run makes it the middle tile, so it flies with
		// a trail like any collected tile.
		Mgr<SoundMgr>.inst.PlayFx("PrincessTile");
        m_iPrincessTilesLeft -= 1;
        if (m_iPrincessTilesLeft <= 0)
            m_iPrincessTileChance = 0; // disable generation of new princess tiles

        // pop the tile, or in this case just treat it like a match
        List<Match3Tile> aTiles = new List<Match3Tile>();
        aTiles.Add(kTile);
        m_aClicked.Add(aTiles);
    }

	
	protected virtual void OnConstructionBegin(EventData kEvent)
	{

	}

    protected virtual void OnConstructionTile(EventData kEvent)// create construction tile, runs for every swap, so need protection
	{
		// Runs on every such event but acts only once per construction phase: when the model has
		// construction and none is active here. The tile appears in a random top-row cell, or row
		// 1 during tutorial 8, which also clears that tutorial flag.
		if (M3Model.instance.HasConstruction() && m_iConstructionTileChance == 0)
		{
			M3LevelData kLevel = M3Model.instance.GetCurrentLevel();
			m_aConstructionTilesOnBoard = new List<Match3Tile>();
			m_iConstructionTileChance = kLevel.chanceConstructionTile;

			int iCol = Random.Range(0, numCols);
			int iRow = numRows - 1;
			if (M3Model.instance.GetCombat().m_tutorial == 8)
			{
				iRow = 1;
				M3Model.instance.GetCombat().m_tutorial = 0;
			}
			int iGridIndex = iCol + (iRow * numCols);
			Match3Tile kTile = m_aGrid[iGridIndex];
			kTile.ChangeMaterial((int)TileType.TILE_CONSTRUCTION);
			kTile.ClearBonus();

			m_aConstructionTilesOnBoard.Add(kTile);
        }
	}

    protected virtual void OnConstructionEnd(EventData kEvent)
    {
		// Stops construction spawns and removes every construction tile without the readiness
		// checks, then resolves after a short delay.
		m_iConstructionTileChance = 0;
		foreach(Match3Tile kTile in m_aConstructionTilesOnBoard)
		{
            ForcedSingleTileMatch(kTile);
		}
        m_aConstructionTilesOnBoard = new List<Match3Tile>();
        Invoke("ResolveMatchesNow", RESOLVE_CASCADE_INTERVAL);
    }

    protected virtual void ConstructionTileAtBottom(Match3Tile kTile)
    {
		// Construction tiles reaching the bottom are ignored once construction has ended.
		if (m_iConstructionTileChance != 0)
		{
        	List<Match3Tile> aTiles = new List<Match3Tile>();
        	aTiles.Add(kTile);
        	m_aClicked.Add(aTiles);
		}
    }

    public virtual void SetInstructions(string sKey)
    {
        // An empty key clears the panel; a key missing from localisation leaves the current text
        // untouched.
        if (sKey == string.Empty)
        {
            ClearInstructions();
            return;
        }
        if (Mgr<LocalizationMgr>.inst.HasKey(sKey))
        {
            txtInstructions.text = Mgr<LocalizationMgr>.inst.StringLookup(sKey);
            txtInstructions.gameObject.SetActive(true);
        }
    }

    public virtual void ClearInstructions()
    {
        txtInstructions.text = string.Empty;
        txtInstructions.gameObject.SetActive(false);
    }

    protected virtual void ShowDamageIndicator(Match3Tile kTile, string sResult)
    {
		ShowDamageIndicator(kTile, sResult, 0);
    }

    protected virtual void ShowDamageIndicator(Match3Tile kTile, string sResult, float shiftY)
    {
        // Shows a pooled label at the tile's cell, shifted by shiftY. The label is measured at
        // full scale, and its target x is clamped so it stays inside BOUNDS. Example: a label 2
        // units wide whose left edge is past a board min x of 0 gets x = 1. It then grows from
        // half to full scale while rising 0.1.
        if (sResult != string.Empty)
        {

            Vector3 vLoc = GetLocationFromGridPoint(kTile.tileLocation.x, kTile.tileLocation.y);
            vLoc.y += shiftY;
            vLoc.z = 0;

            DamageText kLabel = null;
            if (m_aDamageIndicators.Count > 0)
            {
                kLabel = m_aDamageIndicators.Dequeue();
                kLabel.gameObject.SetActive(true);
            }
            else
            {
                GameObject kLabelObj = NGUITools.AddChild(gameObject, damagePrefab.gameObject);
                kLabel = kLabelObj.GetComponent<DamageText>();
            }
			
			kLabel.transform.position = vLoc;
			kLabel.ShowText(sResult);

			vLoc.y += 0.1f;
			float endval = 1.0f;
			
			// show damage label
			kLabel.transform.localScale = DAMAGE_INDICATOR_ENDSCALE;
            Bounds kBounds = NGUIMath.CalculateAbsoluteWidgetBounds(kLabel.transform);
			if (kBounds.min.x < BOUNDS.min.x)
				vLoc.x = BOUNDS.min.x + kBounds.size.x/2;

			if (kBounds.max.x > BOUNDS.max.x)
				vLoc.x = BOUNDS.max.x - kBounds.size.x/2;
			
			kLabel.transform.localScale = DAMAGE_INDICATOR_SCALE;
	        iTween.ScaleTo(kLabel.gameObject, iTween.Hash("x", endval, "y", endval, "time", DAMAGE_INDICATOR_DURATION, "islocal", true, "easeType", "easeInQuad"));
	        // DestroyDamageObject is reached by name when the move tween ends and returns the
	        // label to the pool.
	        iTween.MoveTo(kLabel.gameObject, iTween.Hash("position", vLoc, "time", DAMAGE_INDICATOR_DURATION, "easeType", "easeOutQuad", "onComplete", "DestroyDamageObject", "onCompleteParams", kLabel, "onCompleteTarget", gameObject));
		}
    }

    protected virtual void DestroyDamageObject(DamageText kLabel)
    {
        m_aDamageIndicators.Enqueue(kLabel);
        kLabel.gameObject.SetActive(false);
    }

    protected virtual void StartNoMoreMatches()
    {
		// Cancels targeting modes and tells combat a forced shuffle is starting when the player
		// could swap. The popup grows from 0.1 scale, and the board is rebuilt after
		// NO_MORE_MATCHES_DELAY.
		ClearPowerups();
		if(m_bPlayerCanSwap)
		    M3Model.instance.GetCombat().StartForcedShuffle();

        noMoreMatches.gameObject.SetActive(true);
		noMoreMatches.gameObject.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
		iTween.ScaleTo( noMoreMatches.gameObject,  iTween.Hash("scale",noMoreMatchesScale,"islocal",true,"time",0.9f,"easeType","easeOutElastic"));
        Invoke("EndNoMoreMatches", NO_MORE_MATCHES_DELAY);
    }

    protected virtual void EndNoMoreMatches()
    {
        M3LevelData kLevel = M3Model.instance.GetCurrentLevel();
		// The grid already exists, so CreateBoard shuffles rather than rebuilds.
		CreateBoard( kLevel );
        noMoreMatches.gameObject.SetActive(false);
    }

    protected virtual void ClearCascades()
    {
		// Only chains of two or more runs are recorded, and chains longer than four play an extra
		// sound.
		if (m_cascades > 1)
		{
			M3Model.instance.IncrementStat(M3Stats.CASCADE, string.Empty, m_cascades);
			M3Model.instance.SetStat(M3Stats.MAX_CASCADE, string.Empty, m_cascades, StatsCondition.GREATER);

            if(m_cascades>4)
                Mgr<SoundMgr>.inst.PlayFx("BigCascades");
        }

		m_matches = 0;
		m_cascades = 0;
        m_cascadeMatch = string.Empty;
	}

	// gets converted match type from tile type
	protected virtual int GetMatchType(List<Match3Tile> aMatch)
	{
		// A slider index of -1 never matches, so no override applies.
		return GetMatchType(aMatch, -1, 0);
	}

	// Gets converted match type from tile type
	protected virtual int GetMatchType(List<Match3Tile> aMatch, int sliderIndex, int sliderType)
	{
		// Returns the base type of the first non-wild tile. A tile at sliderIndex counts as
		// sliderType. If every tile is wild, the result stays wild.
		int i = 0;
		Match3Tile kTile = aMatch[i];
		int iType = (int)kTile.GetBaseTileType();
		if (i == sliderIndex)
			iType = sliderType;

		while (kTile && iType == (int)TileType.TILE_WILD)
		{
			i++;
			if (i < aMatch.Count)
			{
				kTile = aMatch[i];
				iType = (int)kTile.GetBaseTileType();
			}
			else
				kTile = null;
			if (i == sliderIndex)
				iType = sliderType;
		}

		return iType;
	}
	// Add a match to the model
	// Model does the work of finding powerups and weapons
	protected virtual bool AddMatch(List<Match3Tile> aMatch, int cascades)
	{
		// Reports one run to the model and returns false only outside the player's turn or for a
		// "SKIP" name. Types at or above TILE_CLICKING_ALLOWED fire their powerup at the run's
		// first tile. Basic runs feed stats under a key like "bow3", combine chain data, sum bonus
		// counts and multiply bonus multipliers into the current attack.
		M3Model kModel = M3Model.instance;
		// add result to player stats
		int iMatches = aMatch.Count;
		if (iMatches > 0)
		{
            int type = GetMatchType(aMatch);
            string s = "none";
			int bonus = 0;
            string match_name = m_aTileTypes[type];
            if (match_name == null)
            {
                Debug.LogError("Unknown match type: " + type);
                match_name = "cake";// This prevents crash
            }

            // During FP mode, cake runs use the "fpcake" entry instead of "cake".
            if (type == (int)TileType.TILE_CAKE && kModel.GetCombat().IsFPMode())
                match_name = "fpcake";

			if (match_name == "SKIP")
                return false;

			if (!m_bPlayerTurn)
                return false;

			M3PowerupData kPowerUp = null;
			if (type >= (int)Match3Tile.TILE_CLICKING_ALLOWED)
			{
				kPowerUp = M3Model.instance.GetPowerup(match_name);
				if (kPowerUp != null)
					kModel.UseMagic((int)aMatch[0].tileLocation.x, (int)aMatch[0].tileLocation.y, kPowerUp);
				else
					Debug.LogError("Missing powerup" + match_name);
			}
			else
			{
				s = match_name + iMatches;
				kModel.IncrementStat(M3Stats.MATCH + "_" + s);
				kModel.IncrementStat(M3Stats.MATCH + "_" + iMatches);

				Match3Tile kTile = aMatch[0];
				// store the match
				kPowerUp = M3Model.instance.GetMatch(s);
                // A run joins the current attack only if its match data combines, is the same as
                // the attack's first powerup, and its tile allows combining; otherwise a fresh
                // attack starts.
                if (m_kAttack.aPowerups.Count > 0)
                {
                    // attack queue doesn't match type of current powerup
                    if (!kPowerUp.bCombine || kPowerUp != m_kAttack.aPowerups[0] || !kTile.CanCombine())
                    {
                        m_kAttack = new M3HeroAttack();
                    }
                }

                // combine chain data if necessary
                M3ChainData kChain = new M3ChainData("live");
                for (int i = 0; i < iMatches; i++)
                {
                    kTile = aMatch[i];
                    M3ChainData c = kModel.GetChain(m_aTileTypes[(int)kTile.tileType]);
                    kChain.Combine(c);

                    kModel.MatchAt(match_name, (int)kTile.tileLocation.x, (int)kTile.tileLocation.y);
					m_kAttack.m_bonusCount += kTile.m_bonusCount;
					m_kAttack.m_bonusMultiplier *= kTile.m_bonusMultiplier;
                    bonus += kTile.m_bonusCount;
                }
				
				kModel.MatchAttack(m_kAttack, type, s, iMatches, cascades, kChain);
			}
			
			// Outside level 1, wood and cake runs show their yield. For example, wood 3 plus bonus
			// 2 times multiplier 2 shows 10, with a colour tag in the label text.
			if (kPowerUp != null && M3Model.instance.GetCurrentLevel().iLevel != 1 )
            {
                if (kPowerUp.wood > 0)
                {
                    Match3Tile toolTipTile = aMatch[iMatches / 2];
                    int matchValue = (kPowerUp.wood + bonus)*m_kAttack.m_bonusMultiplier;
					ShowDamageIndicator(toolTipTile, "[fec838]"+matchValue.ToString());
                }
                else if (kPowerUp.cake > 0)
                {
                    Match3Tile toolTipTile = aMatch[iMatches / 2];
                    int matchValue = (kPowerUp.cake + bonus)*m_kAttack.m_bonusMultiplier;
					ShowDamageIndicator(toolTipTile, "[e6a2ff]"+matchValue.ToString());
                }
			}
            // Add the match to the model
            if (iMatches > 1)
                kModel.IncrementStat(M3Stats.MATCH, match_name);
            kModel.IncrementStat(M3Stats.TILE, match_name, iMatches);
        }
		
		return true;
	}
	
	// single cell state change - ice, armor, hex, tileblock, powerup, civstone, timecrystal
    protected virtual void OnCellUpdate(EventData kEvent)
	{
		// CREATE places backings for a mob layout or a single cell and requests a moves check.
		// UPDATE refreshes a backing, playing a sound when it was armour and scheduling a resolve
		// when it was "ice1". REMOVE clears the backing.
		M3CellEvent evt = kEvent as M3CellEvent;
		M3CombatCell kCell = null;
        TileBacking kClone = null;
        string sCellType = null;
		M3CellAction action = evt.m_action;
        if (action == M3CellAction.CREATE)
		{
			M3Mob kMob = evt.m_mob;
			if (kMob != null)
				CreateBackings(kMob);
			else
			{
                kCell = evt.m_cell;
                CreateTileBacking(kCell.index, kCell.kCell);
			}
            m_bCheckForNoMoves = true;
		}
        else if (action == M3CellAction.UPDATE)
		{
			kCell = evt.m_cell;
			
            kClone = m_aBackings[kCell.index];
            sCellType = kClone.GetCellType();
            kClone.UpdateCell(kCell.kCell);
            if (sCellType == "armor") 
                Mgr<SoundMgr>.inst.PlayFx("ArmoredGemDestroyed");
            else if (sCellType == "ice1")
                Invoke("ResolveMatches", RESOLVE_CASCADE_INTERVAL); // added this so that the wildcards don't briefly go back to normal gems before shifting
		}
		else if (action == M3CellAction.REMOVE)
		{
			kCell = evt.m_cell;
			kClone = m_aBackings[kCell.index];
	        if (kClone)
	            kClone.Clear();
		}
    }

    protected virtual void CreateTileBacking(int index, M3CellData kCell)
    {
        // Fills an empty slot or refreshes an empty backing; a backing that already holds a cell
        // is left alone. Index 17 maps to row 2, col 3.
        TileBacking kClone = null;

        if (m_aBackings[index] == null)
        {
            int iRow = index / numCols;
            int iCol = index % numCols;
            kClone = AddBacking(iCol, iRow, kCell);
            m_aBackings[index] = kClone;
        }
        else if (m_aBackings[index].IsEmpty())
        {
            kClone = m_aBackings[index];
            kClone.UpdateCell(kCell);
        }
    }

    protected virtual void CreateBackings(M3Mob kMob)
    {
        // Walks column by column but uses the same col + row * numCols index. Empty cells are
        // skipped, and the mob is notified afterwards.
        string[] aLevelLayout = kMob.tileBackings;
        int iCol = 0;
        int iRow = 0;
        int iPos;
        for (iCol = 0; iCol < numCols; iCol++)
        {
            for (iRow = 0; iRow < numRows; iRow++)
            {
                iPos = iCol + (iRow * numCols);
                if (aLevelLayout != null && iPos < aLevelLayout.Length)
                {
                    M3CellData cellData = M3Model.instance.GetCell(aLevelLayout[iPos]);
                    if (!cellData.bEmpty)
                    {
                        CreateTileBacking(iPos, cellData);
                    }
                }
            }
        }
        kMob.GridStarted();
    }

    public virtual void OnPickQuickTimeTile(EventData kEvent)
    {
        // Clears the pending flag and hands the model a random matchable tile type.
        m_bPickQuickTimeTile = false;
        int type = FindATile();
        M3Model.instance.SetQuickTimeTile(type);
    }

    protected virtual int FindATile()
    {
        // Redraws random cells until one holds a matchable type different from the previous pick,
        // then remembers it.
        int len = numRows * numCols;
        int i = Random.Range(0, len);
        int type = (int)m_aGrid[i].tileType;
        while (type >= (int)Match3Tile.TILE_MATCHING_ALLOWED || type == m_lastQuickTimeTile)
        {
            i = Random.Range(0, len);
            type = (int)m_aGrid[i].tileType;
        }

        m_lastQuickTimeTile = type;
        return type;
    }

    protected virtual void OnPowerup(EventData kEvent)
	{
        // "explosion" runs at once into m_aMatches. Other events are queued, and run immediately
        // only when no resolve or cascade is in progress.
        M3PowerupEvent kEvt = kEvent as M3PowerupEvent;
        M3PowerupData kData = kEvt.m_kPowerup;
        if (kData != null && kData.special == "explosion")
            InstantExplosion(kData, kEvt.m_col, kEvt.m_row);
        else
        {
            m_aMagic.Enqueue(kEvt);
            if (!m_bFalling)
                DequeueMagic();
        }
    }

	protected virtual void QueueMagic(M3PowerupEvent kEvent)
	{
		// Queues without running; CheckForCascades drains the queue once the board settles.
		m_aMagic.Enqueue(kEvent);
	}

    protected virtual bool DequeueMagic()
    {
        // Dequeues one event and grants an extra move when its data asks for one. It then
        // dispatches on the special name and returns false only for an empty name. The smash,
        // pickcol and pickrow entries toggle: a second use cancels the mode. Arming a mode drops
        // any scripted tutorial.
        bool bRetVal = true;
		M3PowerupEvent kEvt = m_aMagic.Dequeue();
        M3PowerupData kData = kEvt.m_kPowerup;
        if (kData != null)
        {
            if (kData.extraTurn > 0) // tiles that give an extra turn (mega, 4x, ?)
            	M3Model.instance.GetCombat().AddPlayerMove(true);

            // execute powerup
            string sMagicType = kData.special;
            if (sMagicType == string.Empty)
                bRetVal = false;
			else if (sMagicType == "construction")
				SpecialConstruction(kData);
            else if (sMagicType == "princess")
                SpecialPrincess(kData);
            else if (sMagicType == "revive")
            {
                SpecialRevive(kData);
				ClearPowerups();
            }
            else if (sMagicType == "downgradeTile")
                SpecialDowngradeTile(kData);
            else if (sMagicType == "removeTileType")
                SpecialRemoveTileType(kData);
            else if (sMagicType == "removeAll")
                SpecialRemoveAll(kData);
            else if (sMagicType == "explosion") // explode off of Priest Fat Cake match
                SpecialExplosion(kData, kEvt.m_col, kEvt.m_row);
            else if (sMagicType == "row") // row (renamed to colomn, removed sword fat cakes)
                SpecialCol(kData, kEvt.m_col, kEvt.m_row);
            else if (sMagicType == "col") // column (renamed to row, removed bomb fat cakes)
                SpecialRow(kData, kEvt.m_col, kEvt.m_row);
            else if (sMagicType == "3x3") // bomb
                Special3x3(kData, kEvt.m_col, kEvt.m_row);
            else if (sMagicType == "changeTileType")
                SpecialChangeTileType(kData);
            else if (sMagicType == "cakeAttack") // cake fat cake match
                SpecialCakeAttack(kData, kEvt.m_col, kEvt.m_row);
			else if (sMagicType == "woodAttack")// wood fat cake match
				SpecialWoodAttack(kData, kEvt.m_col, kEvt.m_row);
            else if (sMagicType == "boom")
                SpecialBoom(kData);
            else if (sMagicType == "damagex2")
            {
                SpecialDamagex2(kData);
				ClearPowerups();
            }
            else if (sMagicType == "wild") // wild tile
                SpecialWild(kData);
			else if (sMagicType == "callFP") // princess call tile
				SpecialCallPrincess(kData);
			else if (sMagicType == "fpmode") // princess FP mode tile
				SpecialFPMode(kData);
			else if (sMagicType == "shuffle") // shuffle tile
				SpecialShuffle(kData);
			else if (sMagicType == "smash") // Exterminate tile
			{
				if (m_bSmash)
				{
					m_bSmash = false;
					SetInstructions("specialSmashCancel");
				}
				else
				{
					ClearPowerups();
					m_bSmash = true;
					CancelHelpTimer();
					m_tutorialMoves = null;
					m_tutorialMoveIndex = 0;
					SetInstructions("specialSmash");
				}
			}
			else if (sMagicType == "pickcol")
			{
				if (m_bPickCol)
				{
					m_bPickCol = false;
					SetInstructions("specialPickColCancel");
				}
				else
				{
					ClearPowerups();
					m_bPickCol = true;
					CancelHelpTimer();
					m_tutorialMoves = null;
					m_tutorialMoveIndex = 0;
					SetInstructions("specialPickCol");
				}
			}
			else if (sMagicType == "pickrow")
			{
				if (m_bPickRow)
				{
					m_bPickRow = false;
					SetInstructions("specialPickRowCancel");
				}
				else
				{
					ClearPowerups();
					m_bPickRow = true;
					CancelHelpTimer();
					m_tutorialMoves = null;
					m_tutorialMoveIndex = 0;
					SetInstructions("specialPickRow");
				}
			}
			else if (sMagicType == "buff")// buff consumable
			{
				ClearInstructions();
				ClearPowerups();//cancel any other consumable launced;
				m_tutorialMoves = null;
				m_tutorialMoveIndex = 0;
			}
            else
                Debug.LogError("Unknown special: " + kData.sId);
        }
        else
            Debug.LogError("Unknown magic powerup");
		
        return bRetVal;
    }

    protected virtual void ClearPowerups()
	{
		// Leaves every targeting mode.
		m_bPickRow = false;
		m_bPickCol = false;
		m_bSmash = false;
	}

    protected virtual bool SingleTileMatch(Match3Tile kTile)
    {
        // Refuses tiles at or above TILE_OFFBOTTOM and tiles already matched. Otherwise it marks
        // the tile matched and queues it; the caller must start a resolve.
        if ((int)kTile.tileType >= (int)Match3Tile.TILE_OFFBOTTOM || !kTile.m_bReady)
            return false;
        kTile.Matched();
        List<Match3Tile> aTiles = new List<Match3Tile>();
        aTiles.Add(kTile);
        m_aClicked.Add(aTiles);
        return true;
    }

	protected virtual void ForcedSingleTileMatch(Match3Tile kTile)
    {
        // Same as SingleTileMatch but without the type and readiness checks.
        kTile.Matched();
        List<Match3Tile> aTiles = new List<Match3Tile>();
        aTiles.Add(kTile);
        m_aClicked.Add(aTiles);
        return;
    }

    protected virtual void InstantSingleTileMatch(Match3Tile kTile)
    {
        // Adds the tile straight to m_aMatches instead of the click queue, so it joins the next
        // resolve without waiting for a CheckForMatches copy.
        if ((int)kTile.tileType >= (int)Match3Tile.TILE_OFFBOTTOM || !kTile.m_bReady)
            return;
        kTile.Matched();
        List<Match3Tile> aTiles = new List<Match3Tile>();
        aTiles.Add(kTile);
        this.m_aMatches.Add(aTiles);
        return;
    }
	protected virtual void SpecialConstruction(M3PowerupData kPowerup)
	{
		// Tells the model a construction tile reached the bottom. Once construction has ended,
		// leftover construction tiles become cake.
		M3Model.instance.ConstructionTileAtBottom();
		if (m_iConstructionTileChance == 0)
		{
			ChangeTileType((int)TileType.TILE_CONSTRUCTION, (int)TileType.TILE_CAKE, 0, false);
			boardIcons.ShowTowerIcon();
		}
	}

    protected virtual void SpecialPrincess(M3PowerupData kPowerup)
    {
		// Reports the princess arrival to the model and shows the icon.
		M3Model.instance.PrincessTileAtBottom();
        boardIcons.ShowPrincessIcon();
    }

    protected virtual void SpecialRemoveTileType(M3PowerupData powerup)
    {
        // Args are "type,count[,stones]". The type is "random" for any type, a name from
        // m_aTileTypes, or a number; count is "all" or a number, and 0 means all. With more than
        // five tiles and a stones value, every iStoneSplit-th picked tile gets M5Split first.
        // Example: count 7, stones 3 gives 7 / 3 = 2 with a remainder, so the step is 3 and picks
        // 0, 3 and 6 split.
        string[] args = powerup.specialArgs.Split(","[0]);
        int source = (int)TileType.TILE_EMPTY;
        if (args[0] != "random")
        {
            source = System.Array.LastIndexOf(m_aTileTypes, args[0]);
			if (source < 0 && !int.TryParse(args[0], out source))
				source = (int)TileType.TILE_EMPTY;
        }
        int count = 0;
        if (args[1] != "all")
            int.TryParse(args[1], out count);

        List<Match3Tile> aTiles = GetTileList(source, (int)TileType.TILE_EMPTY, false);
        if (count == 0)
            count = aTiles.Count;
			
        // "every nth tile turns into a stone tile"
        int iStoneSplit = 0;
        if (count > 5 && args.Length>2)
        {
            int iStones = int.Parse(args[2]);
			iStoneSplit = count / iStones;
			if (count % iStones != 0)
				iStoneSplit++;
        }
        
        List<Match3Tile> aPickedTiles = PickTileList(aTiles, count);
		for (int i = 0; i < aPickedTiles.Count; i++)
		{
			if (iStoneSplit > 0 && i % iStoneSplit == 0)
				aPickedTiles[i].M5Split();
		    SingleTileMatch(aPickedTiles[i]);
		}

        Mgr<SoundMgr>.inst.PlayFx("GemDestroyed");
        Invoke("ResolveMatchesNow", RESOLVE_CASCADE_INTERVAL);
    }

	protected virtual void SpecialRemoveAll(M3PowerupData powerup)
	{
        // Removes every basic tile of types 0 to 5; simpleOnly limits the candidates to types
        // below TILE_SIMPLE_COUNT.
        int iTile = 0;
        for (iTile = 0; iTile < 6; iTile++)
        {
            List<Match3Tile> aTiles = GetTileList(iTile, (int)TileType.TILE_EMPTY, true);
            int count = aTiles.Count;
            List<Match3Tile> aPickedTiles = PickTileList(aTiles, count);
            for (int i = 0; i < aPickedTiles.Count; i++)
                SingleTileMatch(aPickedTiles[i]);
        }

        Invoke("ResolveMatchesNow", RESOLVE_CASCADE_INTERVAL);
    }

    protected virtual void SpecialDowngradeTile(M3PowerupData powerup)
    {
        // Collects tiles whose type lies strictly between TILE_SIMPLE_COUNT and TILE_OFFBOTTOM.
        // The "count" argument limits the picks ("all" or 0 means all). A five tile becomes a
        // random basic type, and others revert to their base type. The NPC bonus ends one second
        // later.
        string[] args = powerup.specialArgs.Split(","[0]);
        List<Match3Tile> aSuperColoredTiles = new List<Match3Tile>();
        Match3Tile kTile = null;
		int i;
		int type;
		int cnt = numRows * numCols;
        for (i = 0; i < cnt; i++)
        {
            kTile = m_aGrid[i];
            type = (int)kTile.tileType;
            if (type < (int)Match3Tile.TILE_OFFBOTTOM && type > (int)Match3Tile.TILE_SIMPLE_COUNT)// skip basic tiles
                aSuperColoredTiles.Add(kTile);
        }

        int count = 0;
        if (args[0] != "all")
            int.TryParse(args[0], out count);

        if (count == 0)
            count = aSuperColoredTiles.Count;

        List<Match3Tile> aPickedTiles = PickTileList(aSuperColoredTiles, count);
		for( i = 0; i < aPickedTiles.Count; i++)
        {
            kTile = aPickedTiles[i];
            // actually just remove the superness by m5 only, not exterminate
            if (kTile.tileType == TileType.TILE_M5)
                kTile.ChangeMaterial(Random.Range(0, numOfTiles));
            else
                kTile.ChangeMaterial((int)kTile.GetBaseTileType());
        }

        Invoke("ResolveMatchesNow", RESOLVE_CASCADE_INTERVAL);
        Invoke("EndNPCBonus", 1f);
    }

    protected virtual void SpecialRevive(M3PowerupData powerup)
    {
		// When everyone is already at full health, the consumable is not spent and a message shows
		// for three seconds.
		if (M3Model.instance.GetCombat().IsEveryoneAtMaxHealth())
		{
			SetInstructions("specialReviveCancel");
			Invoke("ClearInstructions", 3f);
			return;
		}

		// Otherwise it grants, makes and completes a move, heals fully, marks the tutorial step
		// done and spends CONS02 both locally and on the server.
		m_tutorialMoves = null;
		m_tutorialMoveIndex = 0;
		ClearInstructions();
		M3Model.instance.GetCombat().AddPlayerMove(true);
		M3Model.instance.GetCombat().MakePlayerMove();
		M3Model.instance.GetCombat().MoveComplete();
		
		M3Model.instance.AddHealth(M3Combat.HEAL_FULL, M3Combat.REVIVE_FULL, powerup.hero);
		M3Model.instance.GetFirstTimeHandler().Completed("FIRST_CONS02_USED"); // Hack for tutorial 2
		M3ConsumableData kCon = M3Model.instance.GetConsumableByName("CONS02");
		M3Model.instance.UseConsumable(kCon);

        StartCoroutine(M3Server.inst.UseConsumable(kCon, OnConsumableSuccess, OnConsumableError));
    }
	
    // smash a single tile
    protected virtual bool SpecialSmash(Match3Tile kTile, bool bArmored)
    {
		// Smash accepts only basic tiles on non-blocking cells that SingleTileMatch takes; any
		// failure ends the mode with a message. On success it grants and makes a move, resolves
		// shortly after and spends CONS01.
		if (bArmored || (int)kTile.GetBaseTileType() >= (int)Match3Tile.TILE_SIMPLE_COUNT ||  !SingleTileMatch(kTile))
		{
			m_bSmash = false;
			SetInstructions("specialSmashInvalid");
			Invoke("ClearInstructions", 3f);
            Mgr<SoundMgr>.inst.PlayFx("FailToMatch");
                return false;
        }
		
		M3Model.instance.GetCombat().AddPlayerMove(true);
		m_bSmash = false;
		ClearInstructions();
        Invoke("ResolveMatchesNow", RESOLVE_CASCADE_INTERVAL);
        // end the turn
        M3Model.instance.GetCombat().MakePlayerMove();
        M3ConsumableData kCon = M3Model.instance.GetConsumableByName("CONS01");
        M3Model.instance.UseConsumable(kCon);
        StartCoroutine(M3Server.inst.UseConsumable(kCon, OnConsumableSuccess, OnConsumableError));
        return true;
    }

	protected virtual bool SpecialTest(Match3Tile kTile, bool bArmored)
	{
		// Removes every tile of the tapped type; with a split step of 1, each one is split first.
		int type = (int)kTile.tileType;
		List<Match3Tile> aTiles = GetTileList(type, (int)TileType.TILE_EMPTY, false);
		int count = aTiles.Count;
		int iStoneSplit = 1;
		List<Match3Tile> aPickedTiles = PickTileList(aTiles, count);
		for (int i = 0; i < aPickedTiles.Count; i++)
		{
			if (iStoneSplit > 0 && i % iStoneSplit == 0)
				aPickedTiles[i].M5Split();
		    SingleTileMatch(aPickedTiles[i]);
		}
		
		M3Model.instance.GetCombat().AddPlayerMove(true);
		m_bSmash = false;
		ClearInstructions();
		Invoke("ResolveMatchesNow", RESOLVE_CASCADE_INTERVAL);
		M3Model.instance.GetCombat().MakePlayerMove();
		return true;
	}

    protected virtual bool SpecialPickRow(Match3Tile kTile, bool bArmored)
	{
        // An armoured tap ends the mode; otherwise it clears the tapped tile's row and spends
        // CONS03.
        if (bArmored)
        {
			m_bPickRow = false;
			SetInstructions("specialPickInvalid");
			Invoke("ClearInstructions", 3f);
            Mgr<SoundMgr>.inst.PlayFx("FailToMatch");
            return false;
		}
		M3Model.instance.GetCombat().AddPlayerMove(true);
        m_bPickRow = false;
		ClearInstructions();
		SpecialRow(null, (int)kTile.tileLocation.x, (int)kTile.tileLocation.y);

		M3Model.instance.GetCombat().MakePlayerMove();
		M3ConsumableData kCon = M3Model.instance.GetConsumableByName("CONS03");
		M3Model.instance.UseConsumable(kCon);
		StartCoroutine(M3Server.inst.UseConsumable(kCon, OnConsumableSuccess, OnConsumableError));
        return true;
	}
	
	protected virtual bool SpecialPickCol(Match3Tile kTile, bool bArmored)
	{
        // An armoured tap ends the mode; otherwise it clears the tapped tile's column and spends
        // CONS03.
        if (bArmored)
        {
			m_bPickCol = false;
			SetInstructions("specialPickInvalid");
			Invoke("ClearInstructions", 3f);
            Mgr<SoundMgr>.inst.PlayFx("FailToMatch");
            return false;
		}
		M3Model.instance.GetCombat().AddPlayerMove(true);
        m_bPickCol = false;
		ClearInstructions();
		SpecialCol(null, (int)kTile.tileLocation.x, (int)kTile.tileLocation.y);

		M3Model.instance.GetCombat().MakePlayerMove();
		M3ConsumableData kCon = M3Model.instance.GetConsumableByName("CONS03");
		M3Model.instance.UseConsumable(kCon);
		StartCoroutine(M3Server.inst.UseConsumable(kCon, OnConsumableSuccess, OnConsumableError));
        return true;
	}

    protected virtual void SpecialDamagex2(M3PowerupData powerup)
    {
		ClearInstructions();
    }

    protected virtual void SpecialBoom(M3PowerupData powerup)
    {
		// The loops run to numCols and numRows inclusive; CanTileBeRemoved returns false for those
		// out-of-range values, so every other removable tile is queued.
		ClearInstructions();
        int iCol = 0;
        int iRow = 0;
        for (iCol = 0; iCol <= numCols; iCol++)
        {
            for (iRow = 0; iRow <= numRows; iRow++)
            {
                if (CanTileBeRemoved(iCol, iRow))
                    SingleTileMatch(m_aGrid[iCol + (iRow * numCols)]);
            }
        }
        Invoke("ResolveMatchesNow", RESOLVE_CASCADE_INTERVAL);

    }

    // handles fat cat bomb
    protected virtual void SpecialExplosion(M3PowerupData powerup, int col, int row)
    {
        // Queues the matchable, removable tiles in the 3x3 block around (col, row). Basic tiles
        // are first recoloured to the type named in the args, and the explosion counts as one
        // chain step.
        string[] args = powerup.specialArgs.Split(","[0]);

        int type = GetTileTypeFromName(args[0]);

        int iCol = 0;
        int iRow = 0;
        for (iCol = col - 1; iCol <= col + 1; iCol++)
        {
            for (iRow = row - 1; iRow <= row + 1; iRow++)
            {
                if (CanTileBeRemoved(iCol, iRow))
                {
                    Match3Tile kTile = m_aGrid[iCol + (iRow * numCols)];
					if ((int)kTile.tileType < (int)Match3Tile.TILE_MATCHING_ALLOWED)
					{
						// bad combo matches get converted to m4 superspecial
						if ((int)kTile.tileType < (int)Match3Tile.TILE_SIMPLE_COUNT)
							kTile.ChangeMaterial(type);

						SingleTileMatch(kTile);
					}
                }
            }
        }

        m_cascades++; // explosion/col/row
        ShowChainText();
        Invoke("ResolveMatchesNow", RESOLVE_CASCADE_INTERVAL);
    }
	
	// handles col/row powerups
    protected virtual void SpecialRow(M3PowerupData powerup, int col, int row)
    {
        // Defaults to cake when the centre tile is not a basic tile or one of its variants.
        TileType type = TileType.TILE_CAKE;
        // Every matchable, removable tile in the row is queued. Basic ones are first recoloured to
        // the centre type, so they count as that colour.
        Match3Tile centerTile = m_aGrid[col + (row * numCols)];
        if ((int)centerTile.GetBaseTileType() < (int)Match3Tile.TILE_SIMPLE_COUNT)
            type = centerTile.GetBaseTileType();

        for (int iCol = 0; iCol < numCols; iCol++)
        {
            if (CanTileBeRemoved(iCol, row))
            {
                int iLoc = iCol + (row * numCols);
                Match3Tile kTile = m_aGrid[iLoc];
                if ((int)kTile.tileType < (int)Match3Tile.TILE_MATCHING_ALLOWED)
                {
                    // bad combo matches get converted to m4 superspecial
                    if ((int)kTile.tileType < (int)Match3Tile.TILE_SIMPLE_COUNT)
                        kTile.ChangeMaterial((int)type);

                    SingleTileMatch(kTile);
                }
            }
        }

        Invoke("ResolveMatchesNow", RESOLVE_CASCADE_INTERVAL);
    }

    protected virtual void SpecialCol(M3PowerupData powerup, int col, int row)
    {
        TileType type = TileType.TILE_CAKE;
        // The column version of SpecialRow; centre and cell tiles are null-checked here.
        Match3Tile centerTile = m_aGrid[col + (row * numCols)];
        if (centerTile && (int)centerTile.GetBaseTileType() < (int)Match3Tile.TILE_SIMPLE_COUNT)
            type = centerTile.GetBaseTileType();

        for (int iRow = 0; iRow < numRows; iRow++)
        {
            if (CanTileBeRemoved(col, iRow))
            {
                int iLoc = col + (iRow * numCols);
                Match3Tile kTile = m_aGrid[iLoc];
                if (kTile && (int)kTile.tileType < (int)Match3Tile.TILE_MATCHING_ALLOWED)
                {
                    // bad combo matches get converted to m4 superspecial
                    if ((int)kTile.tileType < (int)Match3Tile.TILE_SIMPLE_COUNT)
						kTile.ChangeMaterial( (int)type );
					
                    SingleTileMatch(kTile);
                }
            }
        }

        Invoke("ResolveMatchesNow", RESOLVE_CASCADE_INTERVAL);
    }

    protected virtual void Special3x3(M3PowerupData powerup, int col, int row)
    {
        // Queues every removable tile in rows row-1 to row+1 across the full width, then in
        // columns col-1 to col+1 down the full height, a cross three cells thick.
        int iCol = 0;
        int iRow = 0;

        for (iCol = 0; iCol < numCols; iCol++)
        {
            if (CanTileBeRemoved(iCol, row))
                SingleTileMatch(m_aGrid[iCol + (row * numCols)]);
            if (CanTileBeRemoved(iCol, row + 1))
                SingleTileMatch(m_aGrid[iCol + ((row + 1) * numCols)]);
            if (CanTileBeRemoved(iCol, row - 1))
                SingleTileMatch(m_aGrid[iCol + ((row - 1) * numCols)]);
        }

        for (iRow = 0; iRow < numRows; iRow++)
        {
            if (CanTileBeRemoved((col), iRow))
                SingleTileMatch(m_aGrid[(col) + (iRow * numCols)]);
            if (CanTileBeRemoved(col + 1, iRow))
                SingleTileMatch(m_aGrid[(col + 1) + (iRow * numCols)]);
            if (CanTileBeRemoved(col - 1, iRow))
                SingleTileMatch(m_aGrid[(col - 1) + (iRow * numCols)]);
        }

        Invoke("ResolveMatchesNow", RESOLVE_CASCADE_INTERVAL);
    }

    protected virtual void SpecialCakeAttack(M3PowerupData powerup, int col, int row)
    {
        // Queues a cake attack at once, named by the powerup args, as a three-tile run at cascade
        // 2. A cosmetic cake fly tile then heads for the cake icon with a fresh empty attack.
        // Counting it in m_flying holds MoveComplete until it lands.
        m_kAttack = new M3HeroAttack();
        M3Model.instance.MatchAttack(m_kAttack, (int)TileType.TILE_CAKE, powerup.specialArgs, 3, 2, null);
		M3Model.instance.QueueAttack(m_kAttack);
		
		m_kAttack = new M3HeroAttack();
		Match3Tile kTile = m_aGrid[col + (row * numCols)];
		
        Match3Tile kTileScript = GetNewFlyTile(kTile);
		kTileScript.ChangeMaterial( (int)TileType.TILE_CAKE );
		Vector3 kFinalLoc = ResourceCake.position;
        kFinalLoc.z = -2;
        kTileScript.FlyToQueue(kFinalLoc, m_kAttack);
		
        m_flying++;
        Invoke("ResolveMatchesNow", RESOLVE_CASCADE_INTERVAL);
    }

	protected virtual void SpecialWoodAttack(M3PowerupData powerup, int col, int row)
    {
        // Wood counterpart of SpecialCakeAttack, flying to the wood icon.
        m_kAttack = new M3HeroAttack();
        M3Model.instance.MatchAttack(m_kAttack, (int)TileType.TILE_WOOD, powerup.specialArgs, 3, 2, null);
		M3Model.instance.QueueAttack(m_kAttack);
		
		m_kAttack = new M3HeroAttack();
		Match3Tile kTile = m_aGrid[col + (row * numCols)];
        Match3Tile kTileScript = GetNewFlyTile(kTile);
		kTileScript.ChangeMaterial( (int)TileType.TILE_WOOD );
		Vector3 kFinalLoc = ResourceWood.position;
        kFinalLoc.z = -2;
        kTileScript.FlyToQueue(kFinalLoc, m_kAttack);
		
        m_flying++;
        Invoke("ResolveMatchesNow", RESOLVE_CASCADE_INTERVAL);
    }

    protected virtual void SpecialChangeTileType(M3PowerupData powerup)
    {
        // Args are "source,dest,count". Source accepts "random", a name or a number, as in
        // SpecialRemoveTileType; dest goes through GetTileTypeFromName, and count "all" means
        // every match.
        string[] args = powerup.specialArgs.Split(","[0]);
        int source = (int)TileType.TILE_EMPTY;
        if (args[0] != "random")
        {
            source = System.Array.LastIndexOf(m_aTileTypes, args[0]);
			if (source < 0 && !int.TryParse(args[0], out source))
				source = (int)TileType.TILE_EMPTY;
        }
        int dest = GetTileTypeFromName(args[1]);
        int count = 0;
        if (args[2] != "all")
            int.TryParse(args[2], out count);

        ChangeTileType(source, dest, count, true);
        Invoke("EndNPCBonus", 1f);
    }

	// For fat cat explosion event tile
    protected virtual void InstantExplosion(M3PowerupData powerup, int col, int row)
    {
        // Same 3x3 recolour-and-remove as SpecialExplosion, but tiles go straight into m_aMatches
        // and no resolve is scheduled here.
        string[] args = powerup.specialArgs.Split(","[0]);

        int type = GetTileTypeFromName(args[0]);

        int iCol = 0;
        int iRow = 0;
        for (iCol = col - 1; iCol <= col + 1; iCol++)
        {
            for (iRow = row - 1; iRow <= row + 1; iRow++)
            {
                if (CanTileBeRemoved(iCol, iRow))
                {
                    Match3Tile kTile = m_aGrid[iCol + (iRow * numCols)];
                    if ((int)kTile.tileType < (int)Match3Tile.TILE_MATCHING_ALLOWED)
                    {
                        // bad combos converted to m4        
                        if ((int)kTile.tileType < (int)Match3Tile.TILE_SIMPLE_COUNT)
                            kTile.ChangeMaterial(type);

                        InstantSingleTileMatch(kTile);
                    }
                }
            }
        }

        m_cascades++; // tile event
        ShowChainText();
        Mgr<SoundMgr>.inst.PlayFx("MatchWithM4");
    }

	protected virtual void OnConsumableSuccess()
	{
	}

	protected virtual void OnConsumableError(string error)
	{
	}
	
	public virtual int GetTileTypeFromName(string name)
	{
		// "random" gives a random basic type. Otherwise it returns the first index whose name
		// equals the argument, or TILE_EMPTY when none does.
		int iRetVal = (int)TileType.TILE_EMPTY;

		if (name == "random")
		{
			iRetVal = Random.Range(0, numOfTiles);
		}
		else
		{
			int i;
			int cnt = m_aTileTypes.Length;
			for (i = 0; i < cnt; i++)
				if (m_aTileTypes[i] == name)
					return i;
		}

		return iRetVal;
	}
	
    protected virtual List<Match3Tile> GetTileList(int source, int dest, bool simpleOnly)
    {
        // Tiles whose base type equals source, or any type when source is TILE_EMPTY, are kept
        // when below the limit and not already dest. The default limit is 42, the length of
        // m_aTileTypes.
        List<Match3Tile> aTiles = new List<Match3Tile>();
        int i;
        Match3Tile kTile = null;
		int cnt = numRows * numCols;
		int iMax = 42; // get all tiles, even the barely-weird ones
        if (simpleOnly)
            iMax = (int)Match3Tile.TILE_SIMPLE_COUNT; // get only the basic tiles
        for (i = 0; i < cnt; i++)
        {
            kTile = m_aGrid[i];
            int iType = (int)kTile.GetBaseTileType();
            if ((source == (int)TileType.TILE_EMPTY || source == iType) && iType < iMax && iType != dest)
                aTiles.Add(kTile);
        }
        return aTiles;
    }

    // pick a random subset of tiles
    protected virtual List<Match3Tile> PickTileList(List<Match3Tile> kArray, int iCount)
    {
        // iCount is capped at the list length, then random picks are taken. A pick already taken
        // moves to the next index, wrapping at iCount.
        List<Match3Tile> aTiles = new List<Match3Tile>();
        int iLength = kArray.Count;
        if (iLength < iCount)
            iCount = iLength;

        for (int i = 0; i < iCount; i++)
        {
            int iPick = Random.Range(0, iLength);
            Match3Tile kTile = kArray[iPick];
            while (aTiles.IndexOf(kTile) != -1)
            {
                iPick = (iPick + 1) % iCount;
                kTile = kArray[iPick];
            }
            aTiles.Add(kTile);
        }

        return aTiles;
    }

    // pick a random tile of a certain type and set it to dest
    protected virtual void ChangeTileType(int source, int dest, int count, bool simpleOnly)
    {
        // A count of 0 converts every candidate. The sound depends on the destination, and a
        // resolve follows after a short delay.
        List<Match3Tile> aTiles = GetTileList(source, dest, simpleOnly);
        Match3Tile kTile = null;
        if (count == 0)
            count = aTiles.Count;
        List<Match3Tile> aPickedTiles = PickTileList(aTiles, count);
		int len = aPickedTiles.Count;
        for (int i = 0; i < len; i++)
        {
            kTile = aPickedTiles[i];
            kTile.ChangeMaterial(dest);
        }
        string sfx = "GemConverted";
		switch (dest)
		{
			case (int)TileType.TILE_DEATH :	sfx = "DeathGem"; break;
			case (int)TileType.TILE_ASH :	sfx = "GemAshed"; break;
		}

        Mgr<SoundMgr>.inst.PlayFx(sfx);
        Invoke("ResolveMatches", RESOLVE_CASCADE_INTERVAL);
    }
	
	protected virtual void SpecialWild(M3PowerupData powerup)
	{
		int source = (int)TileType.TILE_EMPTY;
		int dest = (int)TileType.TILE_WILD;

		// The argument is the number of basic tiles to turn wild; int.Parse throws if it is not
		// numeric.
		int iCount = int.Parse(powerup.specialArgs);
		
		ChangeTileType(source, dest, iCount, true);
	}
	
	protected virtual void SpecialShuffle(M3PowerupData powerup)
	{
		// With the grid already built, CreateBoard shuffles it.
		m_npcShuffle = true;
		M3LevelData kLevel = M3Model.instance.GetCurrentLevel();
        CreateBoard(kLevel);
	}

    protected virtual void EndNPCBonus()
    {
        M3Model.instance.GetCombat().EndNPCBonusAttack();
    }

	protected virtual void SpecialFPMode(M3PowerupData powerup)
	{
		// Makes the move, queues one cake attack per FP turn, each in its own attack object,
		// completes the move and starts FP mode.
		M3Model.instance.GetCombat().MakePlayerMove();
		m_kAttack = new M3HeroAttack();
		int iTurns = M3Model.instance.GetCombat().GetFPTurns();
		string attack = M3Model.instance.GetCombat().GetFPAttack();
		for(int i = 0; i < iTurns; i++)
		{
		    M3Model.instance.MatchAttack(m_kAttack, (int)TileType.TILE_CAKE, attack, 3, 2, null);
			M3Model.instance.QueueAttack(m_kAttack);
			m_kAttack = new M3HeroAttack();
		}

		MoveComplete();
		ClearPowerups();
		M3Model.instance.GetCombat().StartFPMode(iTurns, true);
		GotoNextTutorialMove();
	}


	protected virtual void SpecialCallPrincess(M3PowerupData powerup) // harvest powerup
	{
		M3Model.instance.GetCombat().MakePlayerMove();
		m_kAttack = new M3HeroAttack();

		// Two turns plus the player's FP attack upgrades, so 3 upgrades give 5 queued cake
		// attacks.
		int iTurns = 2 + M3Model.instance.m_kPlayer.m_fpAttacks;
		string attack = M3Model.instance.GetCombat().GetFPAttack();
		for(int i = 0; i < iTurns; i++)
		{
		    M3Model.instance.MatchAttack(m_kAttack, (int)TileType.TILE_CAKE, attack, 3, 2, null);
			M3Model.instance.QueueAttack(m_kAttack);
			m_kAttack = new M3HeroAttack();
		}

		MoveComplete();
		ClearPowerups();
		M3Model.instance.GetCombat().StartFPMode(iTurns, false);
        M3Model.instance.GetCombat().AddPlayerMove(true);
        M3Model.instance.GetCombat().m_iTurns--; // revert turns so we don't have a negative turn counter
		
		M3ConsumableData kCon = M3Model.instance.GetConsumableByName("CONS05");
		M3Model.instance.UseConsumable(kCon);

        StartCoroutine(M3Server.inst.UseConsumable(kCon, OnConsumableSuccess, OnConsumableError));
	}
    #region Animations and useful functions


    protected virtual void ShowChainText()
    {
        // Shows the count once it exceeds SHOW_CHAIN. The punch animation and the one-second hide
        // are scheduled only when the label first appears.
        if (m_cascades > SHOW_CHAIN)
        {
            chainText.text = Mgr<LocalizationMgr>.inst.StringLookup("ChainCount", new Hashtable() { {"chains", m_cascades}});
            if (!chainText.gameObject.activeSelf)
            {
                chainText.gameObject.SetActive(true);
                iTween.PunchScale(chainText.gameObject, iTween.Hash("x", 2, "y", 2, "time", 1));
                Invoke("HideChainText", 1);
            }
        }
        else
        {
            HideChainText();
		}
    }

    protected virtual void HideChainText()
    {
        // Hides only while the chain is below 4, so the scheduled hide does nothing while a long
        // chain continues.
        if (m_cascades < 4)
        {
            chainText.gameObject.SetActive(false);
            iTween.Stop(chainText.gameObject);
        }
    }

	// Used when moving room for mini games
    public virtual IEnumerator RemoveAllTilesFromBoard()
    {
        // Clears backings, then scales tiles out one per frame.
        int i = 0;
        int iLength = m_aGrid.Length;
        HideSelector();
        RemoveAllBackings();
        while (i < iLength)
        {
            m_aGrid[i].ExitScaleOutTile();
            yield return null;
            i++;
        }
    }

	protected virtual Vector3 GetLocationFromGridPoint(float col, float row)
	{
		// Converts a cell to board-local units and then to world space; cell (2, 3) at scale 1.4
		// is local (2.8, 4.2).
		float x = col * m_fBoardScale;
		float y = row * m_fBoardScale;
		return transform.TransformPoint(new Vector3(x, y, 0));
	}

    protected virtual bool IsTileInCol(TileType iType, int iCol)
    {
        // A column outside the board, such as -1, never contains the type.
        if (iCol < 0 || iCol >= numCols)
            return false;

        for (int i = 0; i < numCols; i++)
        {
            int iTileLoc = iCol + (i * numCols);
            Match3Tile kTile = m_aGrid[iTileLoc];
            if (kTile && kTile.tileType == iType)
                return true;
        }

        return false;
    }

    protected virtual bool IsTileInArray(List<Match3Tile> kArray, Match3Tile kTile)
    {
        return kArray.IndexOf(kTile) >= 0;
    }

    protected virtual bool IsTileInMatchesArray(Match3Tile kTile)
    {
        // Scans every recorded run for the exact tile object.
        for (int i = 0; i < m_aMatches.Count; i++)
        {
            List<Match3Tile> kArray = m_aMatches[i];
            for (int j = 0; j < kArray.Count; j++)
                if (kArray[j] == kTile)
                    return true;
        }
        return false;
    }

    protected virtual bool IsTileInPlayArea(int col, int row)
    {
        if (col < 0 || col > numCols - 1 || row < 0 || row > numRows - 1)
            return false;
		
        return true;
    }

    protected virtual bool CanTileBeRemoved(int col, int row)
    {
        // Cells off the board cannot be removed, and neither can cells whose backing is
        // stationary; a cell with no backing can.
        if (col < 0 || col > numCols - 1 || row < 0 || row > numRows - 1)
            return false;

        int index = col + (row * numCols);
        TileBacking kTile = m_aBackings[index];

        if (kTile != null)// hex, filled tile etc
        {
            return !kTile.IsStationary();
        }
        return true;
    }

#endregion
}
