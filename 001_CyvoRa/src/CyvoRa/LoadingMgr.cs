/*
 * Runs scene loading as a chain of coroutines on BootMgr. LoadLevel records the target and starts
 * JobLoadLevel, which stops music, fades to black and waits the fade time. With no loadingLevel it
 * dispatches eventLoadingScreenCompleted at once; otherwise it loads the loading scene and leaves
 * that dispatch to other code. The completion handler starts JobLoading. JobLoading either fades
 * the loading screen in, plays loadingSound and loads the target additively, or loads the target
 * directly. In both cases scene activation is held back until OnUpdate releases it. Activated then
 * runs JobActivating, which dispatches eventLoadingLevelCompleted and fades the new scene in.
 */
using UnityEngine;
using System.Collections;
using DordaZo;

namespace CyvoRa
{
  public class LoadingMgr : Mgr<LoadingMgr>
  {
    /////////////////////////////////
    // Public Members
    /////////////////////////////////
    public string loadingLevel = string.Empty;
    public string loadingSound = string.Empty;

    public EventAgent eventLoadingScreenCompleted;
    public EventAgent eventLoadingLevelCompleted;

    /////////////////////////////////
    // Protected Members
    /////////////////////////////////
    protected string level;
    protected AsyncOperation asyncOp;

    /////////////////////////////////
    // Public Functions
    /////////////////////////////////
    public LoadingMgr()
    {
      eventLoadingScreenCompleted = new EventAgent(this);
      eventLoadingLevelCompleted = new EventAgent(this);
    }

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
      // Unity's AsyncOperation halts at progress 0.9 while allowSceneActivation is false. This
      // releases it, and clearing asyncOp makes sure that happens only once per load.
      if (asyncOp != null && asyncOp.progress >= 0.9f && asyncOp.allowSceneActivation == false)
      {
        asyncOp.allowSceneActivation = true;
        asyncOp = null;
      }
    }

    public void LoadLevel(string strLevel)
    {
      level = strLevel;

      BootMgr.inst.StartCoroutine(JobLoadLevel());
    }

    protected IEnumerator JobLoadLevel()
    {
      Mgr<SoundMgr>.inst.PlayMusic(null, true);
      Mgr<FadeMgr>.inst.fade = 1.0f;

      // Waiting the fade duration means the screen is fully black before any scene changes.
      yield return new WaitForSeconds(Mgr<FadeMgr>.inst.time);

      if (string.IsNullOrEmpty(loadingLevel))
      {
        eventLoadingScreenCompleted.Dispatch();
      }
      else
      {
        // This branch does not dispatch eventLoadingScreenCompleted, so JobLoading starts only
        // when something else dispatches it.
        BootMgr.inst.LoadLevel(loadingLevel);
      }
    }

    protected void OnLoadingScreenCompleted(EventData kEvent)
    {
      BootMgr.inst.StartCoroutine(JobLoading());
    }

    protected IEnumerator JobLoading()
    {
      if (!string.IsNullOrEmpty(loadingLevel))
      {
        Mgr<FadeMgr>.inst.fade = 0.0f;

        yield return new WaitForSeconds(Mgr<FadeMgr>.inst.time);

        SoundSource kSoundSource = Mgr<SoundMgr>.inst.PlayFx(loadingSound);

        yield return null;
        yield return null;

        asyncOp = BootMgr.inst.LoadLevelAdditiveAsync(level);
        asyncOp.allowSceneActivation = false;
        // Because activation starts out disabled, this resumes only after OnUpdate enables
        // activation and the load finishes.
        yield return asyncOp;

        // The loading sound is faded out only after the level has finished loading.
        if (kSoundSource != null)
        {
          kSoundSource.Stop(0.2f);
        }
      }
      else
      {
        yield return null;
        yield return null;

        asyncOp = BootMgr.inst.LoadLevelAsync(level);
        asyncOp.allowSceneActivation = false;
        yield return asyncOp;
      }
    }

    /// <summary>
    /// A static entry point that yields until JobActivating completes; it requires a LoadingMgr
    /// instance.
    /// </summary>
    public static IEnumerator Activated()
    {
      yield return BootMgr.inst.StartCoroutine( Mgr<LoadingMgr>.inst.JobActivating() );
    }

    protected IEnumerator JobActivating()
    {
      // With a loading screen, the view fades back to black to hide it; without one, the screen is
      // still black from JobLoadLevel.
      if (!string.IsNullOrEmpty(loadingLevel))
      {
        Mgr<FadeMgr>.inst.fade = 1.0f;

        yield return new WaitForSeconds(Mgr<FadeMgr>.inst.time);
      }

      eventLoadingLevelCompleted.Dispatch();

      // Half a second after the level-completed listeners run, the view fades back in.
      yield return new WaitForSeconds(0.5f);

      Mgr<FadeMgr>.inst.fade = 0.0f;
    }
  }
}
