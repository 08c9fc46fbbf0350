using System;
using UnityEngine;

/// <summary>
/// The options page of the hub (SceneName.OPTIONS): the subnav's settings button opens it, and the
/// credits, support, EULA, debug and trophies pages return to it. Its controls write the settings
/// the game reads at start: the volumes through SoundMgr.SetVolume, the flags through the model's
/// setters and archive slot 0 under the keys M3Model.RestorePlayer reads (1 means on).
/// </summary>
[Serializable]
public class OptionsScene : RBWindow
{
	public UISlider kSoundSlider;
	public UISlider kMusicSlider;
	public UIToggle kBloodToggle;
	public UIToggle kBlueBarToggle;
	public UIToggle kHintsToggle;
	public UIToggle kFirstTimeToggle;

	public OptionsScene()
	{
		m_sPageName = SceneName.OPTIONS;
	}

	/// <summary>
	/// The controls take the settings in force before they start: a toggle reports its starting
	/// state through its onChange, which then writes back the same value.
	/// </summary>
	public override void Awake()
	{
		base.Awake();
		kSoundSlider.value = Mgr<SoundMgr>.inst.GetVolume(SoundMgr.Category.sound);
		kMusicSlider.value = Mgr<SoundMgr>.inst.GetVolume(SoundMgr.Category.music);
		kBloodToggle.value = MortalActor.bloodEnabled;
		kBlueBarToggle.value = M3Model.instance.ShowBlueBar();
		kHintsToggle.value = M3Model.instance.ShowHints();
		kFirstTimeToggle.value = M3Model.instance.ShowFirstTimeEvents();
	}

	// controls (their onChange) ///////////////////////////////

	public virtual void OnSoundChange()		{ Mgr<SoundMgr>.inst.SetVolume(SoundMgr.Category.sound, kSoundSlider.value); }
	public virtual void OnMusicChange()		{ Mgr<SoundMgr>.inst.SetVolume(SoundMgr.Category.music, kMusicSlider.value); }
	public virtual void OnBloodChange()		{ M3Model.instance.SetBlood(kBloodToggle.value);				SaveFlag("blood", kBloodToggle.value); }
	public virtual void OnBlueBarChange()	{ M3Model.instance.SetBlueBar(kBlueBarToggle.value);			SaveFlag("bluebar", kBlueBarToggle.value); }
	public virtual void OnHintsChange()		{ M3Model.instance.SetHints(kHintsToggle.value);				SaveFlag("suggestmoves", kHintsToggle.value); }
	public virtual void OnFirstTimeChange()	{ M3Model.instance.SetFirstTimeEvents(kFirstTimeToggle.value);	SaveFlag("firstTimeEvents", kFirstTimeToggle.value); }
	public virtual void OnResetTutorial()	{ M3Model.instance.ResetTutorial(); }

	protected virtual void SaveFlag(string key, bool on)
	{
		Mgr<ArchiveMgr>.inst.platform.SetInt(0, key, on ? 1 : 0);
	}

	// buttons to the pages that return here ///////////////////

	public virtual void OnCredits()		{ MasterUIScene.inst.GoToScene(SceneName.CREDITS); }
	public virtual void OnSupport()		{ MasterUIScene.inst.GoToScene(SceneName.SUPPORT); }
	public virtual void OnEULA()		{ MasterUIScene.inst.GoToScene(SceneName.EULA); }
	public virtual void OnDebug()		{ MasterUIScene.inst.GoToScene(SceneName.DEBUG); }
	public virtual void OnTrophies()	{ MasterUIScene.inst.GoToScene(SceneName.ACHIEVEMENTS); }

	/// <summary>
	/// The settings are saved when the page is left, as the in-level OptionsMenu saves when it hides.
	/// </summary>
	public override void CloseScene()
	{
		Mgr<ArchiveMgr>.inst.platform.Save();
		base.CloseScene();
	}
}
