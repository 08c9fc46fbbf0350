/*
 * Runs the hero upgrade screen. StartScene subscribes to the model's XP and hero-rank events,
 * resets the upgrade message and confetti, schedules CheckFirstTime one second later and shows the
 * four hero button models. HeroSelected records the chosen hero and opens the detail dialog.
 * UpgradeGold and UpgradeDiamond raise that hero's rank in the model and, if that works, start a
 * server coroutine. The rank event then plays the timed celebration, and OnDestroy removes both
 * subscriptions.
 */
using UnityEngine;
using System;

[System.Serializable]
public class UpgradeScene : RBWindow
{
	public MasterUIScene kMasterUIScene = null;
	public Transform UpgradeMessage;
	public Transform m_kContinuePanel;
	public UpgradeHero m_kDetailDialog;
	public ParticleSystem m_kUpgradeConfetti;
	public GoldStorePrefab m_kGoldStore;
	public UpgradeSmallButton m_kWarriorButton;
	public UpgradeSmallButton m_kRangerButton;
	public UpgradeSmallButton m_kWorkerButton;
	public UpgradeSmallButton m_kPriestButton;
	public UIImageButton btnShare;
	protected HeroIndex m_kCurrHero;
	public Transform m_kPanelFourWay;

	public UpgradeScene() {
		m_sPageName = SceneName.UPGRADE;
	}

	public override void Start()
	{
		base.Start();
	}

	/// <summary>
	/// Removes the handlers added in StartScene, so the model's events stop calling into this scene
	/// once it is destroyed.
	/// </summary>
	public override void OnDestroy() {
		M3Model.instance.eventXP -= OnXP;
		M3Model.instance.eventHeroRank -= OnRank;
	}
	
	public override void StartScene()
	{
		base.StartScene();

		M3Model.instance.eventXP += OnXP;
		M3Model.instance.eventHeroRank += OnRank;
		
		// Runs the XP handler once with a null event, so the handler must accept null.
		OnXP( null );
		HideUpgradeMessage();

		m_kUpgradeConfetti.Stop();
		m_kUpgradeConfetti.gameObject.SetActive(false);
		
		// Invoke finds the method by its name string, so this text must match the CheckFirstTime
		// method name.
		Invoke( "CheckFirstTime", 1 );
		
		M3Model.instance.GetAnalytics().SubmitAnalytics( M3Analytics.GA_DESIGN, "SceneUpgrade" );
		CheckContinuePanel();
				
		m_kWarriorButton.DisplayModel();
		m_kRangerButton.DisplayModel();
		m_kWorkerButton.DisplayModel();
		m_kPriestButton.DisplayModel();
	}
	
	public override void CloseScene()
	{
		m_kDetailDialog.OnCancel();
		m_kWarriorButton.StopDance();
		m_kRangerButton.StopDance();
		m_kWorkerButton.StopDance();
		m_kPriestButton.StopDance();
		base.CloseScene();
	}

	public override void OnNavigation(InputNavigation navigation) {
		switch( navigation ) {
			case InputNavigation.ENTER: {
				break;
			}
			// Cancel turns the subnav back on before going back.
			case InputNavigation.CANCEL: {
				kMasterUIScene.TurnOnSubnav();
				MasterUIScene.inst.GoBack();
				break;
			}
		};
	}

	public override void CheckContinuePanel()
	{
		// The continue panel is active only while the nav panel's buttons are hidden.
		if(kMasterUIScene.kNavPanel.m_bButtonsHidden)
			m_kContinuePanel.gameObject.SetActive(true);
		else
			m_kContinuePanel.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// A restart repeats the analytics call, the continue panel check and the delayed first-time
	/// check. It does not subscribe to events again or redisplay the hero models.
	/// </summary>
	protected override void RestartScene()
	{
		M3Model.instance.GetAnalytics().SubmitAnalytics( M3Analytics.GA_DESIGN, "SceneUpgrade" );
		
		CheckContinuePanel();
		
		Invoke( "CheckFirstTime", 1 );
	}

	public override void HeroSelected( HeroIndex iHero, Vector3 vStartLoc )
	{
		M3Model.instance.eventHideFirstTime.Dispatch();
		// UpgradeGold, UpgradeDiamond and ShowUpgradeMessage all act on m_kCurrHero, so it must be
		// set here before any upgrade runs.
		m_kCurrHero = iHero;
		{
			// Changes only the panel's local x, to 10000, and keeps y and z. OnUpgradeHeroClosed
			// sets x back to 0.
			int tempVar = 10000;
			Vector3 tempVar0 = m_kPanelFourWay.localPosition;
			float tempVar1;
			tempVar0.x = tempVar1 = ( float )( tempVar );
			Vector3 tempVar2;
			m_kPanelFourWay.localPosition = tempVar2 = tempVar0;
		}
		m_kDetailDialog.ShowDialog( iHero, vStartLoc );
	}

	public override void OnUpgradeHeroClosed()
	{
		{
			int tempVar3 = 0;
			Vector3 tempVar4 = m_kPanelFourWay.localPosition;
			float tempVar5;
			tempVar4.x = tempVar5 = ( float )( tempVar3 );
			Vector3 tempVar6;
			m_kPanelFourWay.localPosition = tempVar6 = tempVar4;
		}
	}
	
	public override void OnContinueButton()
	{
		kMasterUIScene.GoToScene( SceneName.MAP );
		kMasterUIScene.TurnOnSubnav();
	}
	
	public override void CheckFirstTime()
	{
		// The upgrade tutorial is checked only once wood reaches FIRST_UPGRADE_WOOD. The rate
		// dialog is checked either way, whenever its instance exists.
		if ( M3Model.instance.GetWood() >= M3Model.FIRST_UPGRADE_WOOD ) {
			M3Model.instance.GetFirstTimeHandler().CheckFirstTime( "TUTORIAL_UPGRADE_SCREEN" );
		}
		
		if(DialogRateApp.instance)
			DialogRateApp.instance.ShowDialogRateApp("ratesession", true);
	}
	
	protected override void HideUpgradeMessage()
	{
		UpgradeMessage.gameObject.SetActive( false );
		m_kUpgradeConfetti.Stop();
	}
	
	public override void ShowUpgradeMessage()
	{
		// Closes the detail dialog before the celebration starts.
		m_kDetailDialog.OnCancel();
		m_kUpgradeConfetti.gameObject.SetActive(true);
		m_kUpgradeConfetti.Play();
		
		// Make the actor dance
		if( m_kCurrHero == HeroIndex.HERO_WARRIOR )
			m_kWarriorButton.MakeActorDance();
		else if( m_kCurrHero == HeroIndex.HERO_RANGER )
			m_kRangerButton.MakeActorDance();
		else if( m_kCurrHero == HeroIndex.HERO_WORKER )
			m_kWorkerButton.MakeActorDance();
		else if( m_kCurrHero == HeroIndex.HERO_PRIEST )
			m_kPriestButton.MakeActorDance();
		
		// The confetti starts at once, the cheer plays at 2 seconds, and at 4 seconds the message
		// is hidden and the confetti stopped.
		Invoke( "HideUpgradeMessage", 4 );
		Invoke( "PlayCheer", 2 );
	}
	
	protected override void PlayCheer()
	{		
		Mgr< SoundMgr >.inst.PlayFx( "VictoryCheer" );
	}
	
	protected override void OnRank( EventData kEvent )
	{
		// Any rank change the model reports while this scene is subscribed triggers the
		// celebration.
		ShowUpgradeMessage();
	}
	
	protected override void OnXP( EventData kEvent )
	{
	}
	
	public override void UpgradeDiamond()
	{
		// The server request starts only if the model's IncrementHeroRank returns true. Here the
		// flag is false; UpgradeGold passes true.
		if ( M3Model.instance.IncrementHeroRank( m_kCurrHero, false ) ) {			
			StartCoroutine( M3Server.inst.UpgradeHero( m_kCurrHero, false, OnUpgradeSuccess, OnUpgradeError ) );
		}
	}
	
	public override void UpgradeGold()
	{
		
		if ( M3Model.instance.IncrementHeroRank( m_kCurrHero, true ) ) {
			StartCoroutine( M3Server.inst.UpgradeHero( m_kCurrHero, true, OnUpgradeSuccess, OnUpgradeError ) );
		}
	}
	
	protected override void OnUpgradeSuccess()
	{
		
	}
	
	protected override void OnUpgradeError( string error )
	{
	}
	
	public override void ShowGoldStore()
	{
		m_kGoldStore.ShowGoldStore("UpgradeHero");
	}
	
	public override void OnCloseStore()
	{
		m_kDetailDialog.Refresh();
		m_kGoldStore.HideGoldStore();
	}
}
