using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the scenes and of the pages of the hub (MasterUIScene). A page is known to the hub by
/// its page name. The hub shows a page with OpenScene: the page becomes active, takes the
/// navigation (ShowScene), and runs StartScene the first time and RestartScene every time after.
/// CloseScene hides it again. The page stack (PushPage/PopPage) is static, so a page pushed before
/// a scene load is still there to go back to in the next scene.
/// </summary>
[System.Serializable]
public class RBWindow : MonoBehaviour
{
	/// <summary>
	/// Pages remembered to go back to, last pushed on top. Static, so it survives scene loads.
	/// </summary>
	[NonSerialized]
	protected static List<SceneName> s_aPageStack = new List<SceneName>();

	/// <summary>
	/// The page this window is. Pages set it in their constructor; a page without one (an empty
	/// subclass or a plain RBWindow) takes it from the inspector.
	/// </summary>
	[SerializeField]
	protected SceneName m_sPageName = SceneName.NONE;

	/// <summary>
	/// StartScene has been run by the hub; the next opening runs RestartScene.
	/// </summary>
	protected bool m_bStarted;

	/// <summary>
	/// The window is the one on screen: opened by the hub and not closed since, or a scene of its
	/// own.
	/// </summary>
	protected bool m_bOpen;

	public RBWindow()
	{
	}

	// engine //////////////////////////////////////////////////

	public virtual void Awake()
	{
	}

	/// <summary>
	/// A window that no hub holds is a scene of its own and is on screen from the start. Pages of
	/// the hub stay closed until the hub opens them.
	/// </summary>
	public virtual void Start()
	{
		if (GetComponentInParent<MasterUIScene>() == null) m_bOpen = true;
	}

	public virtual void OnDestroy()
	{
		m_bOpen = false;
	}

	protected virtual void Update()
	{
	}

	// page ////////////////////////////////////////////////////

	public SceneName GetPageName()
	{
		return m_sPageName;
	}

	public bool IsOpen()
	{
		return m_bOpen;
	}

	public bool IsStarted()
	{
		return m_bStarted;
	}

	/// <summary>
	/// Called by the hub to show this page: activates it, gives it the navigation, then runs
	/// StartScene the first time and RestartScene after. StartScene runs before the page's own
	/// Start when the page was inactive until now.
	/// </summary>
	public void OpenScene()
	{
		gameObject.SetActive(true);
		m_bOpen = true;
		ShowScene();
		if (!m_bStarted)
		{
			m_bStarted = true;
			StartScene();
		}
		else
		{
			RestartScene();
		}
	}

	/// <summary>
	/// First showing of the page. Plays the page's animated elements in.
	/// </summary>
	public virtual void StartScene()
	{
		PlayScreen();
	}

	/// <summary>
	/// Every later showing of the page. Plays back in the elements that ClearScreen sent out.
	/// </summary>
	protected virtual void RestartScene()
	{
		PlayScreen();
	}

	/// <summary>
	/// The page takes the input: its OnNavigation becomes the root of the navigation stack, which
	/// drops whatever the page before it had pushed. Pages that push their own handler override it.
	/// </summary>
	public virtual void ShowScene()
	{
		if (Mgr<InputMgr>.inst != null)
			Mgr<InputMgr>.inst.RootNavigation(InputDialog.RBWINDOW, CallableWrapper.From(OnNavigation));
	}

	/// <summary>
	/// The page is left. Pages close their own dialogs first and call this last; it hides the page.
	/// </summary>
	public virtual void CloseScene()
	{
		m_bOpen = false;
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Navigation keys while the page has the input: cancel goes back to the page before.
	/// </summary>
	public virtual void OnNavigation(InputNavigation navigation)
	{
		if (navigation == InputNavigation.CANCEL && MasterUIScene.inst != null)
			MasterUIScene.inst.GoBack();
	}

	/// <summary>
	/// Sends the page's animated elements (its UIAnimations) back out before the page is left.
	/// </summary>
	public virtual void ClearScreen()
	{
		foreach (UIAnimations kAnimations in GetComponentsInChildren<UIAnimations>())
			kAnimations.ClearScreen();
	}

	/// <summary>
	/// Brings the page's animated elements in (the counterpart of ClearScreen). Hidden dialogs of
	/// the page are inactive and are left alone.
	/// </summary>
	public void PlayScreen()
	{
		foreach (UIAnimations kAnimations in GetComponentsInChildren<UIAnimations>())
			kAnimations.BeginSequence();
	}

	// page stack //////////////////////////////////////////////

	/// <summary>
	/// Remembers this page to come back to, e.g. before going to the store or the region select.
	/// </summary>
	public void PushPage()
	{
		if (m_sPageName != SceneName.NONE) s_aPageStack.Add(m_sPageName);
	}

	/// <summary>
	/// Takes the last remembered page off the stack and returns it; the map when none is left.
	/// </summary>
	public static SceneName PopPage()
	{
		if (s_aPageStack.Count == 0) return SceneName.MAP;
		SceneName sPage = s_aPageStack[s_aPageStack.Count - 1];
		s_aPageStack.RemoveAt(s_aPageStack.Count - 1);
		return sPage;
	}

	public static int GetPageCount()
	{
		return s_aPageStack.Count;
	}

	public static void ClearPages()
	{
		s_aPageStack.Clear();
	}

	#region Members of single pages
	// Declared here so that the pages override them; the base does nothing.

	public virtual IEnumerator ComposeList() { yield break; }
	public virtual void OnBack() {}
	protected virtual void UpdateTimeScale() {}
	public virtual void OnTimeScaleChange() {}
	public virtual void GoToSite() {}
	public virtual void OnErrorClose() {}
	protected virtual void OnLoadingLevelCompleted(EventData kEvent) {}
	public virtual void OnLogin() {}
	protected virtual void OnBootCompleted(EventData kEvent) {}
	protected virtual void OnServerReady(EventData kEvent) {}
	protected virtual void OnServerDone(EventData kEvent) {}
	protected virtual void OnServerError(EventData kEvent) {}
	protected virtual void ShowButtons() {}
	protected virtual IEnumerator JobShowButtons() { yield break; }
	protected virtual void HideAllButtons() {}
	protected virtual void StartPlayButtonLoop() {}
	protected virtual void LoadTheMap() {}
	public virtual void GoToVoucher() {}
	protected virtual IEnumerator JobStartScene() { yield break; }
	protected virtual void ShowUIElements() {}
	protected virtual void HideUIElements() {}
	public virtual void MenuClosed() {}
	public virtual void HidePauseButton() {}
	public virtual void ShowPauseButton() {}
	protected virtual void OnStartLevel() {}
	protected virtual void OnStartLevelError(string error) {}
	protected virtual void OnBoardReady(EventData kEvent) {}
	public virtual void GameInProgress() {}
	public virtual void HideLegend() {}
	protected virtual void OnGameOver(EventData kEvent) {}
	protected virtual IEnumerator JobStingerCompleted(SoundSource kSoundSource, float nFadeInOffset) { yield break; }
	protected virtual void ShowGameOverMenu() {}
	protected virtual void OnTowerModeBegin(EventData kEvent) {}
	protected virtual void OnTowerModeEnd(EventData kEvent) {}
	protected virtual void OnTowerTilesLeft(EventData kEvent) {}
	protected virtual void OnPrincessTilesLeft(EventData kEvent) {}
	public virtual void OnGateDestroyed(EventData kEvent) {}
	public virtual void EndGateDestroyed() {}
	public virtual void OnTowerDestroyed(EventData kEvent) {}
	public virtual void EndTowerDestroyed() {}
	public virtual void OnBossDestroyed(EventData kEvent) {}
	public virtual void EndBossDestroyed() {}
	protected virtual void OnCombatRounds(EventData kEvent) {}
	protected virtual void OnUpdateDistanceMeter(EventData kEvent) {}
	public virtual void CreateBattleTicks() {}
	public virtual void GlassOverlayClicked() {}
	protected virtual void OnLevelCompleted(EventData kEvent) {}
	protected virtual IEnumerator JobLevelCompleted() { yield break; }
	protected virtual void PlayVictoryText() {}
	protected virtual void OnCelebrationCompleted() {}
	protected virtual IEnumerator ShowEndOfLevelStuff() { yield break; }
	protected virtual void ShowEndOfLevelDialog(EventData kEvent) {}
	public virtual void OnBurstIQParticles() {}
	public virtual void HideBurstParticles() {}
	public virtual void OnAutoplay() {}
	public virtual void OnOptions() {}
	public virtual void OnEnemyIntroductionBegin(EventData kEvent) {}
	public virtual void OnEnemySpotLightBegin(EventData kEvent) {}
	public virtual void OnEnemyIntroductionEnd(EventData kEvent) {}
	public virtual void ShowLegend() {}
	public virtual void QuitButton() {}
	public virtual void RestartButton() {}
	public virtual void ShowLoading() {}
	public virtual void RestartLevel() {}
	public virtual void ResumeButton() {}
	public virtual void ResumeAfterOptions() {}
	public virtual void ResumeGame() {}
	public virtual void ResumeGameAfterContinue() {}
	public virtual void GoToStore() {}
	protected virtual void LoadStore() {}
	public virtual void PauseButton() {}
	protected virtual void OnConsumable(EventData kEvent) {}
	public virtual void ShowGoldStore(string referrer) {}
	public virtual void ShowBuyPowerupDialog(M3ConsumableData kItem) {}
	protected virtual void PauseGame() {}
	protected virtual void OnPowerup(EventData kEvent) {}
	public virtual void UpdateConsumableEventCount(M3ConsumableEvent kItem) {}
	public virtual void ShowMultiplierHUD(int iCooldown) {}
	public virtual void AnimateMultiplierHUDOff() {}
	public virtual void HideMultiplierHUD() {}
	protected virtual void StartFPMode(EventData kEvent) {}
	public virtual void CheckFirstTime() {}
	public virtual void HidePanels() {}
	public virtual void CategorySelected(StorePanelType iParentNum) {}
	protected virtual void HideMainMenu() {}
	public virtual void ShowMainMenu() {}
	protected virtual void UpdateVitaTitleText(string sText) {}
	protected virtual void OpenCategory() {}
	public virtual void CloseCategory() {}
	protected virtual void OnStoreDone(EventData kEvent) {}
	public virtual void PurchaseStarted() {}
	protected virtual void OnStoreSuccess() {}
	protected virtual void HideSuccessPanel() {}
	protected virtual void OnStoreFailure(string error) {}
	public virtual void OnGoldStore() {}
	public virtual void OnCloseStore() {}
	protected virtual void UpdateScene() {}
	protected virtual void OnServerConnected(EventData kEvent) {}
	protected virtual void OnSupportDone() {}
	protected virtual void OnSupportError(string error) {}
	public virtual void OnNewTrophy(EventData kEvent) {}
	protected virtual void ShowTrophies() {}
	protected virtual int TrophySort(M3TrophyData a, M3TrophyData b) { return default(int); }
	public virtual void CheckContinuePanel() {}
	public virtual void HeroSelected( HeroIndex iHero, Vector3 vStartLoc ) {}
	public virtual void OnUpgradeHeroClosed() {}
	public virtual void OnContinueButton() {}
	protected virtual void HideUpgradeMessage() {}
	public virtual void ShowUpgradeMessage() {}
	protected virtual void PlayCheer() {}
	protected virtual void OnRank( EventData kEvent ) {}
	protected virtual void OnXP( EventData kEvent ) {}
	public virtual void UpgradeDiamond() {}
	public virtual void UpgradeGold() {}
	protected virtual void OnUpgradeSuccess() {}
	protected virtual void OnUpgradeError( string error ) {}
	public virtual void ShowGoldStore() {}
	protected virtual void GoBack() {}
	protected virtual void UpdateProgressBar(string voucher) {}
	public virtual void UpdateData() {}
	public virtual void OnWebLink() {}
	public virtual void OnSelectRegion() {}
	protected virtual void OnVoucherAssigned() {}
	protected virtual void OnVoucherError(string error) {}

	#endregion
}
