/*
 * Drives the HUD and menus of the match-3 game scene by reacting to events from the shared M3Model
 * and from the board. Start subscribes the handlers and hides the HUD. Update then runs StartScene
 * once, after BootMgr reports ready; StartScene starts the level in the model and on the server
 * and reveals the HUD after a delay. The pause, options, quit, restart and continue flows push and
 * pop InputMgr dialogs and toggle bCanPause, while PauseGame and ResumeGame pause the board and
 * dispatch the model's pause and resume events. Many steps are scheduled by method name through
 * Invoke or iTween callbacks, so those names must stay in step with the methods.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

[System.Serializable]
public class SceneGame : RBWindow
{
	public CombatBanner m_kCombatBanner;

	public Match3Board m_kBoard;

	public PauseMenu m_kPauseMenu;

	public OptionsMenu m_kOptionsMenu;

	public ContinueMenu m_kContinueMenu;

	public QuitDialog m_kQuitMenu;

	public EndOfLevelDialog m_kEndOfLevelDialog;

	public LegendPopup m_kLegendMenu;

	public GoldStorePrefab m_kGoldStore;

	public BaseballCard m_kEnemyCard;

	public BuyPowerupDialog m_kBuyPowerUpDialog;

	public UILabel m_kVersionNumber;

	public Transform m_kRestartDialog;

	public Transform m_kPauseButton;

	public DiamondMeter m_kDiamondsHUD;

	public FatPrincessButton m_kPrincessButton;

	public SpringScale m_kPrincessHUD;

	public Transform m_kMultiplierHUD;

	public UILabel m_kMultiplierText;

	public SpringScale m_kTowerHUD;

	public VitaExtras m_kVitaObjectives;

	public Transform m_kRoundsLeftHUD;

	public UILabel txtWood;

	public UILabel txtCake;

	public UISlider distanceMeter;

	public UILabel txtPrincessTilesLeft;

	public UILabel txtTowerTilesLeft;

	public VictoryText txtVictory;

	public UILabel txtRoundsLeft;

	public Transform m_kTickMarkPrefab;

	public Transform m_kTickMarkParent;

	public ParticleSystem m_kVictoryConfetti;

	public ParticleSystem m_kBurstConfetti;

	/// <summary>
	/// Built in Start from consumable1 to consumable4. OnConsumable indexes it up to
	/// MAX_CONSUMABLES, so both must stay at four entries.
	/// </summary>
	protected ConsumableButton[] consumableButtons;

	public ConsumableButton consumable1;

	public ConsumableButton consumable2;

	public ConsumableButton consumable3;

	public ConsumableButton consumable4;

	/// <summary>
	/// Set by OnTowerModeBegin and read by ShowUIElements to decide whether the tower HUD is shown.
	/// </summary>
	protected bool m_bTowerLevel;

	/// <summary>
	/// Set only when rounds run out on a level that has a round limit; ShowGameOverMenu uses it to
	/// pick the out-of-moves text over the died text.
	/// </summary>
	protected bool m_bOutOfMoves;

	/// <summary>
	/// False until GameInProgress runs five seconds after the board is ready; until then
	/// ShowPauseButton does nothing.
	/// </summary>
	protected bool m_bGameInProgress;

	/// <summary>
	/// Armed in Awake so that Update calls StartScene once, on the first frame in which BootMgr is
	/// ready.
	/// </summary>
	protected bool m_once;

	/// <summary>
	/// Cleared while the options, quit or restart flows own the screen; PauseButton refuses to open
	/// the pause menu while it is false.
	/// </summary>
	public bool bCanPause;

	[System.NonSerialized]
	public static int MAX_CONSUMABLES = 4;

	/// <summary>
	/// Registers this window under the GAME page name.
	/// </summary>
	public SceneGame()
	{
		base.m_sPageName = SceneName.GAME;
	}

	/// <summary>
	/// Clears the player's level data before Start runs, and skips this when the model or the
	/// player does not exist yet.
	/// </summary>
	public override void Awake()
	{
		m_once = true;
		if (M3Model.instance != null && M3Model.instance.m_kPlayer != null)
		{
			M3Model.instance.m_kPlayer.ClearLevel();
		}
	}

	public override void Start()
	{
		Mgr<PerformanceMgr>.inst.ResetTimeScale();
		Mgr<InputMgr>.inst.ClearDialogStack();
		Mgr<InputMgr>.inst.RootNavigation(InputDialog.GAME, CallableWrapper.From(OnNavigation));
		m_bTowerLevel = false;
		m_bOutOfMoves = false;
		// Board readiness starts combat through OnBoardReady.
		m_kBoard.eventBoardReady += OnBoardReady;
		M3Model instance = M3Model.instance;
		// Subscribe with +=. Every handler added here must have a matching -= in
		// OnDestroy. The model is reached through a static instance, so any
		// handler left behind would keep this destroyed scene object referenced and still being
		// called.
		instance.eventGameOver += OnGameOver;
		M3Model.instance.eventLevelCompleted += OnLevelCompleted;
		M3Model.instance.eventPrincessTile += OnPrincessTilesLeft;
		M3Model.instance.eventConstructionTile += OnTowerTilesLeft;
		M3Model.instance.eventConsumable += OnConsumable;
		M3Model.instance.eventCombatRounds += OnCombatRounds;
		M3Model.instance.eventMove += OnUpdateDistanceMeter;
		M3Model.instance.eventEnemyIntroductionBegin += OnEnemyIntroductionBegin;
		M3Model.instance.eventEnemySpotLightBegin += OnEnemySpotLightBegin;
		M3Model.instance.eventEnemyIntroductionEnd += OnEnemyIntroductionEnd;
		M3Model.instance.eventConstructionBegin += OnTowerModeBegin;
		M3Model.instance.eventConstructionEnd += OnTowerModeEnd;
		M3Model.instance.eventPowerup += OnPowerup;
		M3Model.instance.eventFPMode += StartFPMode;
		M3Model.instance.eventGateDestroyed += OnGateDestroyed;
		M3Model.instance.eventTowerDestroyed += OnTowerDestroyed;
		M3Model.instance.eventBossDestroyed += OnBossDestroyed;
		M3Model.instance.eventCelebration += ShowEndOfLevelDialog;
		FPSCounter.inst().SetVisible(false);
		// The HUD starts hidden, and StartScene reveals it two seconds later through
		// ShowUIElements.
		m_kVictoryConfetti.gameObject.SetActive(false);
		m_kBurstConfetti.gameObject.SetActive(false);
		HideUIElements();
		HidePauseButton();
		HideMultiplierHUD();
		m_kRestartDialog.gameObject.SetActive(false);
		bCanPause = true;
		m_bGameInProgress = false;
		// Passing null fills in the princess counter text without pulsing the HUD.
		OnPrincessTilesLeft(null);
		// Buttons map to consumable IDs out of numeric order: the first button shows CONS02 and
		// the second shows CONS01.
		M3ConsumableData consumableByName = M3Model.instance.GetConsumableByName("CONS02");
		M3ConsumableData consumableByName2 = M3Model.instance.GetConsumableByName("CONS01");
		M3ConsumableData consumableByName3 = M3Model.instance.GetConsumableByName("CONS03");
		M3ConsumableData consumableByName4 = M3Model.instance.GetConsumableByName("CONS04");
		consumable1.Set(consumableByName);
		consumable2.Set(consumableByName2);
		consumable3.Set(consumableByName3);
		consumable4.Set(consumableByName4);
		consumableButtons = new ConsumableButton[4] { consumable1, consumable2, consumable3, consumable4 };
		m_kVersionNumber.text = Version.FULL;
		UIFont fontName = Mgr<LocalizationMgr>.inst.GetFontName(LocalizationMgr.FontType.FONT_PRIMARY);
		// Rendering the primary and third font character sets at sizes 36 and 48 puts those glyphs
		// into the dynamic font textures before any label needs them.
		fontName.dynamicFont.RequestCharactersInTexture(Mgr<LocalizationMgr>.inst.StringLookup("font_primary_characters"), 36);
		fontName.dynamicFont.RequestCharactersInTexture(Mgr<LocalizationMgr>.inst.StringLookup("font_primary_characters"), 48);
		UIFont fontName2 = Mgr<LocalizationMgr>.inst.GetFontName(LocalizationMgr.FontType.FONT_THIRD);
		fontName2.dynamicFont.RequestCharactersInTexture(Mgr<LocalizationMgr>.inst.StringLookup("font_third_characters"), 36);
		fontName2.dynamicFont.RequestCharactersInTexture(Mgr<LocalizationMgr>.inst.StringLookup("font_third_characters"), 48);
	}

	public override void OnDestroy()
	{
		m_kBoard.eventBoardReady -= OnBoardReady;
		M3Model instance = M3Model.instance;
		// -= matches on method and target, so a new delegate for the same method
		// removes the one added in Start. Keep this list identical to the one in Start.
		instance.eventGameOver -= OnGameOver;
		M3Model.instance.eventLevelCompleted -= OnLevelCompleted;
		M3Model.instance.eventPrincessTile -= OnPrincessTilesLeft;
		M3Model.instance.eventConstructionTile -= OnTowerTilesLeft;
		M3Model.instance.eventConsumable -= OnConsumable;
		M3Model.instance.eventCombatRounds -= OnCombatRounds;
		M3Model.instance.eventMove -= OnUpdateDistanceMeter;
		M3Model.instance.eventEnemyIntroductionBegin -= OnEnemyIntroductionBegin;
		M3Model.instance.eventEnemySpotLightBegin -= OnEnemySpotLightBegin;
		M3Model.instance.eventEnemyIntroductionEnd -= OnEnemyIntroductionEnd;
		M3Model.instance.eventConstructionBegin -= OnTowerModeBegin;
		M3Model.instance.eventConstructionEnd -= OnTowerModeEnd;
		M3Model.instance.eventPowerup -= OnPowerup;
		M3Model.instance.eventFPMode -= StartFPMode;
		M3Model.instance.eventGateDestroyed -= OnGateDestroyed;
		M3Model.instance.eventTowerDestroyed -= OnTowerDestroyed;
		M3Model.instance.eventBossDestroyed -= OnBossDestroyed;
		M3Model.instance.eventCelebration -= ShowEndOfLevelDialog;
	}

	/// <summary>
	/// The model's level must start first, because the rounds label, the battle ticks and the
	/// princess counter all read the combat that it sets up.
	/// </summary>
	public override void StartScene()
	{
		M3Model.instance.StartLevel();
		OnCombatRounds(null);
		// The server start runs as a coroutine and reports back through OnStartLevel or
		// OnStartLevelError; the HUD work below does not wait for it.
		StartCoroutine_Auto(M3Server.inst.StartLevel(M3Model.instance.GetLevelName(), OnStartLevel, OnStartLevelError));
		// Invoke finds the method by its name string, so renaming ShowUIElements would silently
		// stop the HUD from appearing.
		Invoke("ShowUIElements", 2f);
		CreateBattleTicks();
		OnPrincessTilesLeft(null);
		m_kVitaObjectives.UpdateObjectives(null);
		StartCoroutine(JobStartScene());
	}

	protected override IEnumerator JobStartScene()
	{
		// Waits one frame, then waits for LoadingMgr's activation, before starting the "Game"
		// music.
		yield return null;
		yield return StartCoroutine(LoadingMgr.Activated());
		Mgr<SoundMgr>.inst.PlayMusic("Game", true);
	}

	/// <summary>
	/// Tutorial 1 keeps the diamond meter and the princess button hidden. The princess and
	/// rounds-left HUDs appear only when the level requires princess tiles, so
	/// requiredPrincessTiles 0 leaves both off.
	/// </summary>
	protected override void ShowUIElements()
	{
		int a_valueCurr;
		if (M3Model.instance.GetCombat().m_tutorial != 1)
		{
			m_kDiamondsHUD.gameObject.SetActive(true);
			m_kPrincessButton.Show();
		}
		ShowPauseButton();
		a_valueCurr = M3Model.instance.GetCurrentLevel().requiredPrincessTiles;
		if (0 < a_valueCurr)
		{
			m_kPrincessHUD.gameObject.SetActive(true);
			m_kRoundsLeftHUD.gameObject.SetActive(true);
		}
		distanceMeter.gameObject.SetActive(M3Model.instance.GetCurrentLevel().ShowDistance());
		m_kTowerHUD.gameObject.SetActive(m_bTowerLevel);
	}

	protected override void HideUIElements()
	{
		m_kDiamondsHUD.gameObject.SetActive(false);
		m_kPrincessHUD.gameObject.SetActive(false);
		m_kTowerHUD.gameObject.SetActive(false);
		m_kRoundsLeftHUD.gameObject.SetActive(false);
		distanceMeter.gameObject.SetActive(false);
		HidePauseButton();
	}

	public override void MenuClosed()
	{
		ShowPauseButton();
	}

	public override void HidePauseButton()
	{
		m_kPauseButton.gameObject.SetActive(false);
	}

	public override void ShowPauseButton()
	{
		// Until the game is in progress this leaves the button hidden, so calls made before
		// GameInProgress have no visible effect.
		if (m_bGameInProgress)
		{
			m_kPauseButton.gameObject.SetActive(true);
		}
	}

	protected override void OnStartLevel()
	{
	}

	protected override void OnStartLevelError(string error)
	{
		if (M3Server.inst.IsConnected())
		{
		}
	}

	/// <summary>
	/// Pushes the GAME dialog with PauseButton as its callable, so pause input goes through the
	/// guards in PauseButton. The pause button itself appears only when GameInProgress runs five
	/// seconds later.
	/// </summary>
	protected override void OnBoardReady(EventData kEvent)
	{
		m_kCombatBanner.StartCombat();
		m_kBoard.StartCombat();
		Mgr<InputMgr>.inst.PushDialog(InputDialog.GAME, CallableWrapper.From(PauseButton));
		ShowPauseButton();
		Invoke("GameInProgress", 5f);
	}

	public override void GameInProgress()
	{
		m_bGameInProgress = true;
		ShowPauseButton();
	}

	/// <summary>
	/// SELECT and START both try to pause; other navigation is ignored.
	/// </summary>
	public override void OnNavigation(InputNavigation navigation)
	{
		switch (navigation)
		{
		case InputNavigation.SELECT:
			PauseButton();
			break;
		case InputNavigation.START:
			PauseButton();
			break;
		}
	}

	protected override void Update()
	{
		if (m_once && BootMgr.inst.ready)
		{
			StartScene();
			m_once = false;
		}
	}

	public override void HideLegend()
	{
		m_kLegendMenu.CloseButton();
	}

	/// <summary>
	/// Clearing the dialog stack drops the pause handler, so the pause menu cannot open over the
	/// defeat sequence. The continue menu follows two seconds later.
	/// </summary>
	protected override void OnGameOver(EventData kEvent)
	{
		Mgr<InputMgr>.inst.ClearDialogStack();
		Mgr<SoundMgr>.inst.PlayFx("LevelFailure");
		Mgr<SoundMgr>.inst.PlayFx("Defeat");
		Mgr<SoundMgr>.inst.StopMusic();
		Invoke("ShowGameOverMenu", 2f);
	}

	protected override IEnumerator JobStingerCompleted(SoundSource kSoundSource, float nFadeInOffset)
	{
		// Waits until the stinger is nearly over before restoring the music volume. With 3 s
		// remaining and a 0.5 s offset it waits 2.5 s, and it never waits less than 0.1 s.
		yield return new WaitForSeconds(Mathf.Max(0.1f, kSoundSource.GetTimeRemaining() - nFadeInOffset));
		Mgr<SoundMgr>.inst.ResumeVolume(SoundMgr.Category.music);
	}

	protected override void ShowGameOverMenu()
	{
		// m_bOutOfMoves, set in OnCombatRounds, chooses between the out-of-moves text and the died
		// text.
		string subtext = ((!m_bOutOfMoves) ? Mgr<LocalizationMgr>.inst.StringLookup("continueDied") : Mgr<LocalizationMgr>.inst.StringLookup("continueOutOfMoves"));
		m_kContinueMenu.ShowMenu(false, subtext);
	}

	protected override void OnTowerModeBegin(EventData kEvent)
	{
		// Marks the level as a tower level, so later ShowUIElements calls keep the tower HUD on.
		m_bTowerLevel = true;
		m_kTowerHUD.gameObject.SetActive(true);
	}

	protected override void OnTowerModeEnd(EventData kEvent)
	{
	}

	/// <summary>
	/// Shows remaining construction over required construction: required 10 with 3 built gives
	/// "7/10". The tower HUD is hidden when there is no combat or construction mob, or when nothing
	/// is required.
	/// </summary>
	protected override void OnTowerTilesLeft(EventData kEvent)
	{
		M3Combat combat = M3Model.instance.GetCombat();
		if (combat != null && combat.m_mobConstruction != null)
		{
			int construction = combat.m_mobConstruction.m_construction;
			int constructionRequired = combat.m_mobConstruction.m_constructionRequired;
			txtTowerTilesLeft.text = (constructionRequired - construction) + "/" + constructionRequired;
			m_kTowerHUD.Pulse();
			if (constructionRequired <= 0)
			{
				m_kTowerHUD.gameObject.SetActive(false);
			}
		}
		else
		{
			txtTowerTilesLeft.text = "0/0";
			m_kTowerHUD.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Shows collected tiles over required tiles, such as "2/5". A level that requires no princess
	/// tiles hides the HUD and returns before pulsing. A null event, as sent from Start and
	/// StartScene, updates the text without a pulse.
	/// </summary>
	protected override void OnPrincessTilesLeft(EventData kEvent)
	{
		if (M3Model.instance.GetCombat() != null)
		{
			int a_valueCurr = M3Model.instance.GetCombat().GetPrincessTilesCollected();
			int requiredPrincessTiles = M3Model.instance.GetCurrentLevel().requiredPrincessTiles;
			txtPrincessTilesLeft.text = a_valueCurr + "/" + requiredPrincessTiles;
			if (requiredPrincessTiles <= 0)
			{
				m_kPrincessHUD.gameObject.SetActive(false);
				return;
			}
		}
		else
		{
			txtPrincessTilesLeft.text = "0/0";
		}
		if (kEvent != null)
		{
			m_kPrincessHUD.Pulse();
		}
	}

	/// <summary>
	/// The gate case also shows the gateDestroyed instruction, which EndGateDestroyed clears along
	/// with the confetti two seconds later.
	/// </summary>
	public override void OnGateDestroyed(EventData kEvent)
	{
		m_kVictoryConfetti.gameObject.SetActive(true);
		m_kVictoryConfetti.Play();
		Mgr<SoundMgr>.inst.PlayFx("VictoryCheer");
		m_kBoard.SetInstructions("gateDestroyed");
		Invoke("EndGateDestroyed", 2f);
	}

	public override void EndGateDestroyed()
	{
		m_kBoard.ClearInstructions();
		m_kVictoryConfetti.Stop();
	}

	public override void OnTowerDestroyed(EventData kEvent)
	{
		m_kVictoryConfetti.gameObject.SetActive(true);
		m_kVictoryConfetti.Play();
		Mgr<SoundMgr>.inst.PlayFx("VictoryCheer");
		Invoke("EndTowerDestroyed", 2f);
	}

	public override void EndTowerDestroyed()
	{
		m_kVictoryConfetti.Stop();
	}

	public override void OnBossDestroyed(EventData kEvent)
	{
		m_kVictoryConfetti.gameObject.SetActive(true);
		m_kVictoryConfetti.Play();
		Mgr<SoundMgr>.inst.PlayFx("VictoryCheer");
		Invoke("EndBossDestroyed", 2f);
	}

	public override void EndBossDestroyed()
	{
		m_kVictoryConfetti.Stop();
	}

	/// <summary>
	/// Rounds left is the limit minus the rounds played. A limit of 20 after 17 rounds gives 3,
	/// which is at most 4, so the label punches and turns red. Zero rounds left with a positive
	/// limit marks the player as out of moves.
	/// </summary>
	protected override void OnCombatRounds(EventData kEvent)
	{
		M3Combat combat = M3Model.instance.GetCombat();
		if (combat != null)
		{
			int rounds = combat.GetRounds();
			int roundsLimit = combat.GetRoundsLimit();
			if (roundsLimit <= 0)
			{
				// With no round limit, the rounds-left HUD is moved to world x 1000. Position is a
				// struct, so it is copied, changed and then written back.
				Transform transform;
				Vector3 position = (transform = m_kRoundsLeftHUD).position;
				float x = (position.x = 1000f);
				Vector3 vector4 = (transform.position = position);
			}
			int roundsLeft = roundsLimit - rounds;
			if (roundsLeft <= 4)
			{
				iTween.PunchScale(txtRoundsLeft.gameObject, iTween.Hash("x", 0.4f, "y", 0.4f, "islocal", true, "time", 1.5f, "easetype", "easeOutBounce"));
				txtRoundsLeft.color = Color.red;
			}
			else
			{
				txtRoundsLeft.color = Color.white;
			}
			if (roundsLeft <= 0 && roundsLimit > 0)
			{
				m_bOutOfMoves = true;
			}
			txtRoundsLeft.text = roundsLeft.ToString();
		}
		else
		{
			// With no combat the label is blanked.
			txtRoundsLeft.text = string.Empty;
		}
	}

	/// <summary>
	/// Fills the meter with the progress fraction: position 30 of 120 gives 0.25, and the clamp
	/// keeps the value between 0 and 1.
	/// </summary>
	protected override void OnUpdateDistanceMeter(EventData kEvent)
	{
		M3Combat combat = M3Model.instance.GetCombat();
		float position = combat.GetPosition();
		float maxPosition = combat.GetMaxPosition();
		float a_value = position / maxPosition;
		distanceMeter.value = Mathf.Clamp(a_value, 0f, 1f);
	}

	/// <summary>
	/// Places one tick per battle position along a 240-unit local track. With maxPosition 60 each
	/// unit is 4, so a battle at 30 sits at x 120. Each call adds new ticks without removing the
	/// old ones.
	/// </summary>
	public override void CreateBattleTicks()
	{
		List<float> battlePositions = M3Model.instance.GetCombat().GetBattlePositions();
		float maxPosition = M3Model.instance.GetCombat().GetMaxPosition();
		float unitsPerStep = 240f / maxPosition;
		for (int i = 0; i < battlePositions.Count; i++)
		{
			Transform transform = (Transform)Object.Instantiate(m_kTickMarkPrefab, new Vector3(0f, 0f, 0f), Quaternion.identity);
			transform.parent = m_kTickMarkParent.transform;
			transform.transform.localPosition = new Vector3(0f, 0f, 0f);
			float tickX = battlePositions[i] * unitsPerStep;
			// localPosition is a struct, so x is set on a copy and then assigned back.
			Vector3 localPosition = (transform = transform.transform).localPosition;
			float x = (localPosition.x = tickX);
			Vector3 vector = (transform.localPosition = localPosition);
			// Ticks are stretched to 1.2 on x.
			transform.transform.localScale = new Vector3(1.2f, 1f, 1f);
		}
	}

	public override void GlassOverlayClicked()
	{
		Mgr<SoundMgr>.inst.PlayFx("NotYourTurn");
	}

	protected override void OnLevelCompleted(EventData kEvent)
	{
		Mgr<InputMgr>.inst.ClearDialogStack();
		// The level-completed job runs as a coroutine on BootMgr's object, not on this one.
		BootMgr.inst.StartCoroutine(JobLevelCompleted());
	}

	/// <summary>
	/// Plays the victory sound and text, shows confetti one frame later, then starts the
	/// end-of-level dialog and the board teardown one frame after that.
	/// </summary>
	protected override IEnumerator JobLevelCompleted()
	{
		Mgr<SoundMgr>.inst.PlayFx("Victory");
		Mgr<SoundMgr>.inst.StopMusic();
		PlayVictoryText();
		yield return null;
		m_kVictoryConfetti.gameObject.SetActive(true);
		m_kVictoryConfetti.Play();
		yield return null;
		M3LevelData iLevelInfo = M3Model.instance.GetCombat().GetLevel();
		StartCoroutine_Auto(ShowEndOfLevelStuff());
		yield return null;
	}

	protected override void PlayVictoryText()
	{
		txtVictory.ShowVictoryText();
	}

	protected override void OnCelebrationCompleted()
	{
		// Chooses the reward screen and the subnav through MasterUIScene statics before loading
		// that scene.
		MasterUIScene.kStartScene = SceneName.REWARD;
		MasterUIScene.bShowSubnav = true;
		Mgr<LoadingMgr>.inst.LoadLevel("MasterUIScene");
	}

	/// <summary>
	/// Hides the pause button and activates the end-of-level dialog, then one frame later fades the
	/// board and removes its tiles.
	/// </summary>
	protected override IEnumerator ShowEndOfLevelStuff()
	{
		HidePauseButton();
		m_kEndOfLevelDialog.gameObject.SetActive(true);
		yield return null;
		m_kBoard.FadeBoardOff();
		StartCoroutine_Auto(m_kBoard.RemoveAllTilesFromBoard());
	}

	/// <summary>
	/// Bound to the model's celebration event; the dialog's own sequence runs as a coroutine on
	/// this object.
	/// </summary>
	protected override void ShowEndOfLevelDialog(EventData kEvent)
	{
		StartCoroutine_Auto(m_kEndOfLevelDialog.BeginEndOfLevelSequence());
	}

	/// <summary>
	/// Emits a single burst of 100 particles, stops the system after 4 s, and also runs the
	/// tower-destroyed cheer and confetti.
	/// </summary>
	public override void OnBurstIQParticles()
	{
		m_kBurstConfetti.gameObject.SetActive(true);
		m_kBurstConfetti.Emit(100);
		Invoke("HideBurstParticles", 4f);
		OnTowerDestroyed(null);
	}

	public override void HideBurstParticles()
	{
		m_kBurstConfetti.Stop();
	}

	public override void OnAutoplay()
	{
		m_kBoard.Autoplay(true);
	}

	/// <summary>
	/// bCanPause stays false through the options menu. ResumeAfterOptions returns to the pause
	/// menu, and only ResumeButton or ResumeGame set the flag true again.
	/// </summary>
	public override void OnOptions()
	{
		m_kPauseMenu.HideMenu();
		bCanPause = false;
		Mgr<InputMgr>.inst.PushDialog(InputDialog.OPTIONS, CallableWrapper.From(ResumeAfterOptions));
		m_kOptionsMenu.ShowMenu();
	}

	/// <summary>
	/// Enemy introductions hide the HUD and pause the board; OnEnemyIntroductionEnd reverses both
	/// steps.
	/// </summary>
	public override void OnEnemyIntroductionBegin(EventData kEvent)
	{
		HideUIElements();
		m_kBoard.PauseCombat();
	}

	/// <summary>
	/// The event must be an EventEnemySpotLight. Any other type makes the cast null, and reading
	/// mob then throws.
	/// </summary>
	public override void OnEnemySpotLightBegin(EventData kEvent)
	{
		EventEnemySpotLight eventEnemySpotLight = kEvent as EventEnemySpotLight;
		m_kEnemyCard.ShowCard(eventEnemySpotLight.mob);
	}

	public override void OnEnemyIntroductionEnd(EventData kEvent)
	{
		m_kBoard.ResumeCombat();
		ShowUIElements();
	}

	public override void ShowLegend()
	{
		m_kLegendMenu.ShowLegend();
	}

	/// <summary>
	/// Pops the pause dialog before showing the quit menu and blocks any further pausing.
	/// </summary>
	public override void QuitButton()
	{
		m_kPauseMenu.HideMenu();
		Mgr<InputMgr>.inst.PopDialog(InputDialog.PAUSE);
		m_kQuitMenu.ShowMenu();
		bCanPause = false;
	}

	/// <summary>
	/// Resets the time scale, then reloads the scene 0.2 s later through RestartLevel, which is
	/// invoked by name.
	/// </summary>
	public override void RestartButton()
	{
		Mgr<PerformanceMgr>.inst.ResetTimeScale();
		m_kPauseMenu.HideMenu();
		HidePauseButton();
		Mgr<InputMgr>.inst.PopDialog(InputDialog.PAUSE);
		Invoke("RestartLevel", 0.2f);
		bCanPause = false;
	}

	/// <summary>
	/// Shows the restart dialog as a loading cover, centred at local x and y 0 with z kept.
	/// </summary>
	public override void ShowLoading()
	{
		m_kRestartDialog.gameObject.SetActive(true);
		int centerX = 0;
		Transform transform;
		Vector3 localPosition = (transform = m_kRestartDialog.transform).localPosition;
		float x = (localPosition.x = centerX);
		Vector3 vector = (transform.localPosition = localPosition);
		int centerY = 0;
		localPosition = (transform = m_kRestartDialog.transform).localPosition;
		float y = (localPosition.y = centerY);
		vector = (transform.localPosition = localPosition);
	}

	public override void RestartLevel()
	{
		Mgr<LoadingMgr>.inst.LoadLevel("SceneGame");
	}

	public override void ResumeButton()
	{
		Mgr<InputMgr>.inst.PopDialog(InputDialog.PAUSE);
		ResumeGame();
		m_kPauseMenu.HideMenu();
		bCanPause = true;
	}

	public override void ResumeAfterOptions()
	{
		m_kOptionsMenu.HideMenu();
		Mgr<InputMgr>.inst.PopDialog(InputDialog.OPTIONS);
		m_kPauseMenu.ShowMenu(this);
	}

	/// <summary>
	/// Counterpart of PauseGame: resumes the board and dispatches the model's resume event.
	/// </summary>
	public override void ResumeGame()
	{
		m_kBoard.ResumeCombat();
		bCanPause = true;
		M3Model.instance.eventResume.Dispatch();
	}

	/// <summary>
	/// After the continue menu, rebuilds the input stack to just the GAME dialog with PauseButton,
	/// as OnBoardReady set it.
	/// </summary>
	public override void ResumeGameAfterContinue()
	{
		Mgr<PerformanceMgr>.inst.PushTimeScale(0f);
		Mgr<SoundMgr>.inst.ReplayLastMusic();
		ResumeGame();
		Mgr<InputMgr>.inst.ClearDialogStack();
		Mgr<InputMgr>.inst.PushDialog(InputDialog.GAME, CallableWrapper.From(PauseButton));
	}

	/// <summary>
	/// Shows the loading cover first, then loads the store 0.2 s later.
	/// </summary>
	public override void GoToStore()
	{
		Mgr<PerformanceMgr>.inst.ResetTimeScale();
		ShowLoading();
		Invoke("LoadStore", 0.2f);
	}

	protected override void LoadStore()
	{
		// Only a restart without stamina comes here; SetTarget needs the hub, so the static is set.
		StoreScene.s_target = StorePanelType.STAMINA;
		MasterUIScene.kStartScene = SceneName.STORE;
		MasterUIScene.bShowSubnav = true;
		Mgr<LoadingMgr>.inst.LoadLevel("MasterUIScene");
	}

	/// <summary>
	/// Pauses only when pausing is allowed, the combat is neither paused nor ended, and the pause
	/// button is visible. This blocks pausing before GameInProgress and a second pause, since
	/// PauseGame hides the button.
	/// </summary>
	public override void PauseButton()
	{
		if (bCanPause && !M3Model.instance.GetCombat().IsPaused() && !M3Model.instance.GetCombat().IsEnd() && m_kPauseButton.gameObject.activeSelf)
		{
			M3Model.instance.eventCancelFirstTime.Dispatch();
			Mgr<InputMgr>.inst.PushDialog(InputDialog.PAUSE, CallableWrapper.From(ResumeButton));
			m_kPauseMenu.ShowMenu(this);
			PauseGame();
		}
	}

	/// <summary>
	/// Passes the event to each of the four buttons so they refresh their counts.
	/// </summary>
	protected override void OnConsumable(EventData kEvent)
	{
		M3ConsumableEvent m3ConsumableEvent = kEvent as M3ConsumableEvent;
		for (int i = 0; i < MAX_CONSUMABLES; i++)
		{
			consumableButtons[i].UpdateCount(kEvent);
		}
	}

	public override void ShowGoldStore(string referrer)
	{
		m_kGoldStore.ShowGoldStore(referrer);
	}

	/// <summary>
	/// Opening only when the dialog is inactive keeps a second request from pausing the game again.
	/// </summary>
	public override void ShowBuyPowerupDialog(M3ConsumableData kItem)
	{
		if (!m_kBuyPowerUpDialog.gameObject.activeSelf)
		{
			m_kBuyPowerUpDialog.ShowBuyPowerup(kItem);
			PauseGame();
		}
	}

	/// <summary>
	/// Hides the pause button while paused; it comes back through MenuClosed or ShowPauseButton.
	/// </summary>
	protected override void PauseGame()
	{
		m_kBoard.PauseCombat();
		HidePauseButton();
		M3Model.instance.eventPause.Dispatch();
	}

	protected override void OnPowerup(EventData kEvent)
	{
		M3PowerupEvent m3PowerupEvent = kEvent as M3PowerupEvent;
		M3PowerupData kPowerup = m3PowerupEvent.m_kPowerup;
		// Only the CONS_DAMAGE powerup shows the multiplier HUD.
		if (kPowerup.sId == "CONS_DAMAGE")
		{
			ShowMultiplierHUD(kPowerup.cooldown);
		}
	}

	public override void UpdateConsumableEventCount(M3ConsumableEvent kItem)
	{
	}

	/// <summary>
	/// Starts the HUD at 0.1 scale on x and y and grows it to 1 over 0.2 s, with the text hidden.
	/// </summary>
	public override void ShowMultiplierHUD(int iCooldown)
	{
		m_kMultiplierHUD.gameObject.SetActive(true);
		m_kMultiplierText.gameObject.SetActive(false);
		Transform transform;
		Vector3 localScale = (transform = m_kMultiplierHUD.transform).localScale;
		float x = (localScale.x = 0.1f);
		Vector3 vector = (transform.localScale = localScale);
		float startScale = 0.1f;
		localScale = (transform = m_kMultiplierHUD.transform).localScale;
		float y = (localScale.y = startScale);
		vector = (transform.localScale = localScale);
		iTween.ScaleTo(m_kMultiplierHUD.gameObject, iTween.Hash("x", 1, "y", 1, "time", 0.2f));
	}

	/// <summary>
	/// Grows the HUD to 1.4 in 0.1 s, then shrinks it to 0.1 over 0.2 s. iTween then calls
	/// HideMultiplierHUD by name on this object.
	/// </summary>
	public override void AnimateMultiplierHUDOff()
	{
		iTween.ScaleTo(m_kMultiplierHUD.gameObject, iTween.Hash("x", 1.4f, "y", 1.4f, "time", 0.1f));
		iTween.ScaleTo(m_kMultiplierHUD.gameObject, iTween.Hash("x", 0.1f, "y", 0.1f, "delay", 0.1f, "time", 0.2f, "oncomplete", "HideMultiplierHUD", "oncompletetarget", base.gameObject));
	}

	public override void HideMultiplierHUD()
	{
		m_kMultiplierHUD.gameObject.SetActive(false);
	}

	/// <summary>
	/// Entering FP mode clears any board instruction, such as gateDestroyed.
	/// </summary>
	protected override void StartFPMode(EventData kEvent)
	{
		m_kBoard.ClearInstructions();
	}
}
