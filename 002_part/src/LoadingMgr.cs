/*
 * Runs level transitions. LoadLevel stops the music, fades out, and then either dispatches
 * eventLoadingScreenCompleted itself (when loadingLevel is empty) or loads the loading scene and
 * relies on that event arriving elsewhere. On that event JobLoading loads the target level
 * additively with activation held back, and OnUpdate releases activation once it is ready.
 * Activated runs the closing fade and dispatches eventLoadingLevelCompleted.
 */
using UnityEngine;
using System.Collections;
using DordaZo;

[System.Serializable]
public class LoadingMgr : Mgr<LoadingMgr>
{
	public		string				loadingLevel;
	public		string				loadingSound;

	public		EventAgent			eventLoadingScreenCompleted;
	public		EventAgent			eventLoadingLevelCompleted;

	protected	string				level;
	protected	AsyncOperation		async			= null;

	public LoadingMgr()
	{
		eventLoadingScreenCompleted = new EventAgent(this);
		eventLoadingLevelCompleted = new EventAgent(this);
	}

	// Unity Callbacks

	public override void OnAwake()
	{
		base.OnAwake();
		BootMgr.inst.RegisterUpdate(this);

		eventLoadingScreenCompleted += OnLoadingScreenCompleted;
	}

	public override void OnDestroy()
	{
		eventLoadingScreenCompleted -= OnLoadingScreenCompleted;
		base.OnDestroy();
	}

	public override void OnUpdate()
	{
		// Unity holds progress at 0.9 while allowSceneActivation is false. Setting it true lets
		// the load finish, and clearing async makes this happen only once.
		if (async != null && async.progress >= 0.9f && !async.allowSceneActivation)
		{
			async.allowSceneActivation = true;
			async = null;
		}
	}
	
	// Public

	public virtual void LoadLevel(string strLevel)
	{
		level = strLevel;
		BootMgr.inst.StartCoroutine(JobLoadLevel());
	}

	// Protected

	protected virtual IEnumerator JobLoadLevel()
	{
		Mgr<SoundMgr>.inst.PlayMusic(null, true);

		Mgr<FadeMgr>.inst.fade			= 1.0f;
		yield return new WaitForSeconds(Mgr<FadeMgr>.inst.time);
		
		if (string.IsNullOrEmpty(loadingLevel))
			eventLoadingScreenCompleted.Dispatch();
		else
			BootMgr.inst.LoadLevel(loadingLevel);
	}

	protected virtual void OnLoadingScreenCompleted(EventData kEvent)
	{
		BootMgr.inst.StartCoroutine(JobLoading());
	}
	
	protected virtual IEnumerator JobLoading()
	{
		// Fades in only when a separate loading scene is showing.
		if (!string.IsNullOrEmpty(loadingLevel))
		{
			Mgr<FadeMgr>.inst.fade 			= 0.0f;
			yield return new WaitForSeconds(Mgr<FadeMgr>.inst.time);
		}
		
		SoundSource		kSoundSource		= Mgr<SoundMgr>.inst.PlayFx(loadingSound);

		yield return null;
		yield return null;
		// Stored in the field so OnUpdate can release activation. The yield resumes after the load
		// completes, and then the loading sound is stopped with a 0.2-second fade.
		async = BootMgr.inst.LoadLevelAdditiveAsync(level);
		async.allowSceneActivation = false;
		yield return async;
		if (kSoundSource != null)
			kSoundSource.Stop(0.2f);
	}

	public static IEnumerator Activated()
	{
		yield return BootMgr.inst.StartCoroutine(Mgr<LoadingMgr>.inst.JobActivating());
	}

	protected virtual IEnumerator JobActivating()
	{
		// This fades out only when a loading scene was used. Without one the screen is still faded
		// from JobLoadLevel.
		if (!string.IsNullOrEmpty(loadingLevel))
		{
			Mgr<FadeMgr>.inst.fade			= 1.0f;
			yield return new WaitForSeconds(Mgr<FadeMgr>.inst.time);
		}

		eventLoadingLevelCompleted.Dispatch();

		// Waits half a second after the completion event before fading back in.
		yield return new WaitForSeconds(0.5f);
			
		Mgr<FadeMgr>.inst.fade				= 0.0f;
	}
}
