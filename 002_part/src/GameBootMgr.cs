/*
 * Boots the game by creating managers one at a time, in a fixed order, inside a coroutine. Each
 * platform back-end is registered once its manager exists, and the code then waits for the archive
 * platform before creating the model and handing over to the base boot. The yieldInit flag decides
 * whether each step pauses for the JobPhase hook. When boot completes, sound banks are loaded, and
 * the completion handler then activates them, adds the server component and watches for the
 * network going offline. Pause and quit save the model if it is dirty.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[Serializable]
public class GameBootMgr : BootMgr
{
   /// <summary>
   /// When false, every init step runs in one pass without the hook. When true, the JobPhase hook
   /// runs after each step, so subclasses can spread boot over frames.
   /// </summary>
   protected bool yieldInit = false;

	protected override IEnumerator JobInitMgrs()
	{
		IMgr.InitMgr<FadeMgr>();
		// This is set right after FadeMgr exists, before any other manager is initialized.
		Mgr<FadeMgr>.inst.current = 1.0f;
		// Unlike the later steps, this first step yields one plain frame instead of running the
		// JobPhase hook.
		if (yieldInit) yield return null;

		IMgr.InitMgr<GameLocalizationMgr>();
		if (yieldInit) yield return StartCoroutine(JobPhase(false));

		IMgr.InitMgr<WebImageMgr>();
		if (yieldInit) yield return StartCoroutine(JobPhase(false));

		IMgr.InitMgr<DialogMgr>();
		if (yieldInit) yield return StartCoroutine(JobPhase(false));

		IMgr.InitMgr<GameArchiveMgr>();
		if (yieldInit) yield return StartCoroutine(JobPhase(false));

		IMgr.InitMgr<NetworkMgr>();
		if (yieldInit) yield return StartCoroutine(JobPhase(false));

		IMgr.InitMgr<SocialMgr>();
		if (yieldInit) yield return StartCoroutine(JobPhase(false));

		IMgr.InitMgr<StoreMgr>();
		if (yieldInit) yield return StartCoroutine(JobPhase(false));

		IMgr.InitMgr<TrophyMgr>();
		if (yieldInit) yield return StartCoroutine(JobPhase(false));

		// Platform back-ends are registered only after all of the managers above have been
		// created.
		Mgr<DialogMgr>.inst.RegisterPlatform(new DialogPlatformDefault());
		if (yieldInit) yield return StartCoroutine(JobPhase(false));

		Mgr<ArchiveMgr>.inst.RegisterPlatform(new ArchivePlatformDefault());
		if (yieldInit) yield return StartCoroutine(JobPhase(false));

		Mgr<NetworkMgr>.inst.RegisterPlatform(new NetworkPlatformDefault());
		if (yieldInit) yield return StartCoroutine(JobPhase(false));

		Mgr<SocialMgr>.inst.RegisterPlatform(SocialPlatform.Facebook, new SocialPlatformFacebookDefault());
		if (yieldInit) yield return StartCoroutine(JobPhase(false));

		Mgr<StoreMgr>.inst.RegisterPlatform(new StorePlatformUnibill());
		if (yieldInit) yield return StartCoroutine(JobPhase(false));

		Mgr<TrophyMgr>.inst.RegisterPlatform(new TrophyPlatformDefault());
		if (yieldInit) yield return StartCoroutine(JobPhase(false));

		IMgr.InitMgr<SimMgr>();
		if (yieldInit) yield return StartCoroutine(JobPhase(false));

		IMgr.InitMgr<RndMgr>();
		if (yieldInit) yield return StartCoroutine(JobPhase(false));

		IMgr.InitMgr<TouchMgr>();
		if (yieldInit) yield return StartCoroutine(JobPhase(false));

		IMgr.InitMgr<SoundMgr>();
		if (yieldInit) yield return StartCoroutine(JobPhase(false));

		IMgr.InitMgr<PageMgr>();
		if (yieldInit) yield return StartCoroutine(JobPhase(false));

		IMgr.InitMgr<GamePerformanceMgr>();
		if (yieldInit) yield return StartCoroutine(JobPhase(false));

		IMgr.InitMgr<GameCameraMgr>();
		if (yieldInit) yield return StartCoroutine(JobPhase(false));

		IMgr.InitMgr<EffectsMgr>();
		if (yieldInit) yield return StartCoroutine(JobPhase(false));

		IMgr.InitMgr<BloodMgr>();
		if (yieldInit) yield return StartCoroutine(JobPhase(false));

		IMgr.InitMgr<GameMaterialMgr>();
		if (yieldInit) yield return StartCoroutine(JobPhase(false));

		IMgr.InitMgr<InputMgr>();
		if (yieldInit) yield return StartCoroutine(JobPhase(false));

		IMgr.InitMgr<LoadingMgr>();
		if (yieldInit) yield return StartCoroutine(JobPhase(false));

		IMgr.InitMgr<GameRatingMgr>();
		if (yieldInit) yield return StartCoroutine(JobPhase(false));

		// These are set right after LoadingMgr is initialized and before the archive wait.
		Mgr<LoadingMgr>.inst.loadingLevel = "LoadingScreen";
		Mgr<LoadingMgr>.inst.loadingSound = "LoadingScreen";
		
		// The model below is not created until the archive platform reports ready.
		while (!Mgr<ArchiveMgr>.inst.platform.IsReady())
			if (yieldInit) yield return StartCoroutine(JobPhase(false));

		if (yieldInit) yield return StartCoroutine(JobPhase(false));

		// M3Model is created last. The base manager setup then runs as a coroutine on the boot
		// instance, and this job ends only when that coroutine does.
		IMgr.InitMgr<M3Model>();
		yield return ((MonoBehaviour)BootMgr.inst).StartCoroutine(base.JobInitMgrs());
	}

	/// <summary>
	/// The default hook ends at once. It receives false for each init step and true while waiting
	/// after boot has completed.
	/// </summary>
	protected virtual IEnumerator JobPhase(bool bDone)
	{
		yield break;
	}

	protected override IEnumerator JobBootCompleted()
	{
		// Registered under key -500, the same key that OnDestroy removes.
		eventBootCompleted[-500] += OnBootCompleted;

		// Sound banks are loaded before the base completion runs, and OnBootCompleted activates
		// them later.
		yield return ((MonoBehaviour)BootMgr.inst).StartCoroutine(LoadSoundBanks());

		while (yieldInit) yield return StartCoroutine(JobPhase(true));

		yield return ((MonoBehaviour)BootMgr.inst).StartCoroutine(base.JobBootCompleted());
	}

	protected override void OnDestroy()
	{
		// Only the active boot instance subscribed and keeps the ad service, so only it lets go.
		if ((BootMgr.inst as BootMgr) == this)
		{
			eventBootCompleted[-500] -= this.OnBootCompleted;
			Chartboost.CBBinding.destroy();
		}
		base.OnDestroy ();
	}

	/// <summary>
	/// Activates the loaded banks and adds the M3Server component. It forwards an authentication
	/// that has already happened and listens for offline events under key 500.
	/// </summary>
	protected virtual void OnBootCompleted(EventData kEvent)
	{
		// Start up networking services
		ActivateSoundBanks();
		gameObject.AddComponent("M3Server");
		if (Mgr<SocialMgr>.inst.authenticated)
			M3Server.inst.OnSocialMgrAuthenticated(null);
		
		Mgr<NetworkMgr>.inst.platform.eventOffline[500] += OnOffline;
	}

	protected virtual IEnumerator LoadSoundBanks()
	{
		yield return Mgr<SoundMgr>.inst.LoadBankLevel("SoundBanks");
	}

	protected virtual void ActivateSoundBanks()
	{
		Mgr<SoundMgr>.inst.ActivateBank("SoundBank_Music");
		Mgr<SoundMgr>.inst.ActivateBank("SoundBank_Ui");
		Mgr<SoundMgr>.inst.ActivateBank("SoundBank_Game");
		Mgr<SoundMgr>.inst.ActivateBank("SoundBank_Combat");
		
		// Seven languages get their own game bank. The other listed languages share the English
		// bank, for example es_la gets SoundBank_Game_English. Any unlisted language logs an error
		// and also gets English.
		switch (Mgr<LocalizationMgr>.inst.language)
		{
			case LocalizationMgr.Language.nl:
				Mgr<SoundMgr>.inst.ActivateBank("SoundBank_Game_Dutch");
				break;
			case LocalizationMgr.Language.fr:
				Mgr<SoundMgr>.inst.ActivateBank("SoundBank_Game_French");
				break;
			case LocalizationMgr.Language.de:
				Mgr<SoundMgr>.inst.ActivateBank("SoundBank_Game_German");
				break;
			case LocalizationMgr.Language.it:
				Mgr<SoundMgr>.inst.ActivateBank("SoundBank_Game_Italian");
				break;
			case LocalizationMgr.Language.pt_eu:
				Mgr<SoundMgr>.inst.ActivateBank("SoundBank_Game_Portuguese");
				break;
			case LocalizationMgr.Language.ru:
				Mgr<SoundMgr>.inst.ActivateBank("SoundBank_Game_Russian");
				break;
			case LocalizationMgr.Language.es_eu:
				Mgr<SoundMgr>.inst.ActivateBank("SoundBank_Game_Spanish");
				break;
			case LocalizationMgr.Language.en_us:
			case LocalizationMgr.Language.en_uk:
			case LocalizationMgr.Language.es_la:
			case LocalizationMgr.Language.pt_br:
			case LocalizationMgr.Language.pl:
			case LocalizationMgr.Language.ko:
			case LocalizationMgr.Language.zh:
			case LocalizationMgr.Language.ja:
				Mgr<SoundMgr>.inst.ActivateBank("SoundBank_Game_English");
				break;
			default:
				DebugInternal.LogError("Missing sound bank for " + Mgr<LocalizationMgr>.inst.language);
				Mgr<SoundMgr>.inst.ActivateBank("SoundBank_Game_English");
				break;
		}
	}

	protected virtual void OnOffline(EventData kEvent)
	{
		StartCoroutine(JobOffline());
	}

	/// <summary>
	/// Polls once per frame until the error dialog exists. It then shows an unconnected message, or
	/// a signed-out one if connected but not signed in, both under the signed-out title. If both
	/// checks pass, nothing is shown.
	/// </summary>
	protected virtual IEnumerator JobOffline()
	{
		while (null == ErrorDialog.inst)
			yield return null;

		if (!Mgr<NetworkMgr>.inst.platform.IsConnected())
			ErrorDialog.inst.ShowErrorDialog(ErrorDialogCategory.GENERAL,
			                                 Mgr<LocalizationMgr>.inst.StringLookup("SignedOut_ErrorTitle"),
			                                 Mgr<LocalizationMgr>.inst.StringLookup("Unconnected_ErrorText"));
		else if (!Mgr<NetworkMgr>.inst.platform.IsSignedIn())
			ErrorDialog.inst.ShowErrorDialog(ErrorDialogCategory.GENERAL,
			                                 Mgr<LocalizationMgr>.inst.StringLookup("SignedOut_ErrorTitle"),
			                                 Mgr<LocalizationMgr>.inst.StringLookup("SignedOut_ErrorText"));
	}

	/// <summary>
	/// The pause state is forwarded to the ad binding on every call, but the model is saved only
	/// when pausing, not when resuming.
	/// </summary>
	public virtual void OnApplicationPause (bool p)
	{
		Chartboost.CBBinding.pause (p);
		if (p && M3Model.instance != null)
			M3Model.instance.SaveIfDirty();
	}

	protected virtual void OnApplicationQuit ()
	{
		if (M3Model.instance != null)
			M3Model.instance.SaveIfDirty();
	}
}
