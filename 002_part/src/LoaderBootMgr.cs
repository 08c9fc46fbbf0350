/*
 * Runs the boot splash sequence while the managers start, then loads the main menu in the
 * background and switches to it behind a fade. JobInitMgrs resets the logos and sets the phase.
 * JobPhase then steps through the phases each time it runs. Once boot completes, JobLoading starts
 * the async load, and Update waits for it to reach 0.9 before JobActivation fades out and lets the
 * scene activate. The hide flag and the async handle are shared between these steps.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class LoaderBootMgr : GameBootMgr
{
    public UISprite logoDordaZo;
    public UISprite logoSMS;
    public UITexture vitaWarning;
    /// <summary>
    /// Handle for the main menu load, created in JobLoading and polled each frame in Update.
    /// </summary>
    protected AsyncOperation async;
    /// <summary>
    /// Set when loading starts and cleared in Update, so JobActivation is started only once.
    /// </summary>
    protected bool hide;
    /// <summary>
    /// Current splash step, 0 to 4; each case of JobPhase advances it by one, and 5 ends the
    /// sequence.
    /// </summary>
    protected int phase;
    /// <summary>
    /// Game time before which JobPhase does nothing, so each logo stays up for its set time.
    /// </summary>
    protected float timePhase;

    protected override IEnumerator JobInitMgrs () {
        yieldInit = true;
        
        logoDordaZo.alpha = 0;
        logoSMS.alpha = 0;
        vitaWarning.alpha = 0;
        // The phase starts at 1, so the sequence opens with the fade in case 1 rather than the
        // warning load in case 0.
        phase = 1;
        yield return BootMgr.inst.StartCoroutine (base.JobInitMgrs());
    }

    /// <summary>
    /// Each call acts only once Time.time has passed timePhase, and advances the phase at most
    /// once. For example, in case 1 the screen fades to 1, the warning is swapped for the SMS logo,
    /// the fade returns to 0, and timePhase is set seven seconds ahead before case 2 can run.
    /// </summary>
    protected override IEnumerator JobPhase ( bool bDone ) {
        if ( Time.time > timePhase ) {
            switch (phase) {
            case 0:
                LoadWarningResource();
                vitaWarning.alpha = 1f;
                Mgr<FadeMgr>.inst.fade = 0;
                yield return new WaitForSeconds ( Mgr<FadeMgr>.inst.time );
                timePhase = Time.time + 5f;
                phase ++;
                break;
            case 1:
                Mgr<FadeMgr>.inst.fade = 1f;
                yield return new WaitForSeconds ( Mgr<FadeMgr>.inst.time );
                vitaWarning.alpha = 0;
                logoSMS.alpha = 1f;
                Mgr<FadeMgr>.inst.fade = 0;
                yield return new WaitForSeconds ( Mgr<FadeMgr>.inst.time );
                timePhase = Time.time + 7f;
                phase ++;
                break;
            case 2:
                Mgr<FadeMgr>.inst.fade = 1f;
                yield return new WaitForSeconds ( Mgr<FadeMgr>.inst.time );
                logoSMS.alpha = 0;
                logoDordaZo.alpha = 1f;
                Mgr<FadeMgr>.inst.fade = 0;
                yield return new WaitForSeconds ( Mgr<FadeMgr>.inst.time );
                timePhase = Time.time + 7f;
                phase ++;
                break;
            case 3:
                // Phase 3 holds on the last logo until the caller reports bDone.
                yield return null;
                if ( bDone ) phase ++;
                break;
            case 4:
                Mgr<FadeMgr>.inst.fade = 1f;
                yield return new WaitForSeconds ( Mgr<FadeMgr>.inst.time );
                logoDordaZo.alpha = 0;
                Mgr<FadeMgr>.inst.fade = 0;
                yield return new WaitForSeconds ( Mgr<FadeMgr>.inst.time );
                // Clearing yieldInit lets the boot stop waiting on the splash.
                yieldInit = false;
                phase ++;
                break;
            }
        } else yield return null;
    }

    protected override void OnBootCompleted ( EventData kEvent ) {
        base.OnBootCompleted (kEvent);
        BootMgr.inst.StartCoroutine( JobLoading () );
    }

    protected virtual IEnumerator JobLoading () {
        hide = true;

        async = BootMgr.inst.LoadLevelAsync("SceneMainMenu");
        // With activation held back, Unity stops the load progress at 0.9 until
        // allowSceneActivation is set, which Update relies on.
        async.allowSceneActivation = false;
        yield return async;
    }

    protected override void Update () {
        base.Update();

        // The 0.9 threshold marks a load that is ready but not yet activated.
        if (async != null && async.progress >= 0.9f && hide) {
            hide = false;
            StartCoroutine(JobActivation());
        }
    }

    protected virtual IEnumerator JobActivation () {
        Mgr<FadeMgr>.inst.fade = 1f;
        yield return new WaitForSeconds ( Mgr<FadeMgr>.inst.time );

        // garbage collection :)
        logoDordaZo = null;
        logoSMS = null;
        vitaWarning = null;

        // Activation is allowed only after the fade has finished, so the scene switch happens
        // behind the faded screen.
        async.allowSceneActivation = true;
    }

    /// <summary>
    /// Picks the warning texture by language and loads it from Resources; any language not listed
    /// gets the English texture.
    /// </summary>
    protected virtual void LoadWarningResource () {
        string sName = null;
        switch (Mgr<LocalizationMgr>.inst.language) {
        case LocalizationMgr.Language.fr:
            sName = "VITAwarning_French";
            break;
        case LocalizationMgr.Language.es_la:
            sName = "VITAwarning_Spanish";
            break;
        case LocalizationMgr.Language.pt_br:
            sName = "VITAwarning_Brazil";
            break;
        default:
            sName = "VITAwarning_English";
            break;
        }
        vitaWarning.mainTexture = Resources.Load<Texture2D> ( sName );
    }
}
