/*
 * Defines repeating sound definitions and a manager that finds and plays them. SoundLoop and
 * SoundSequencer keep per-source state in the source's data table under their own name. That state
 * is created in OnInitSoundSource, which must run for a source before Pulse or a finish event
 * reaches them. On a finish that is not forced, they count plays and wait a random intermission
 * before pulsing again. SoundMgr holds the registered banks and searches them in order for a named
 * definition. It also routes sound and music playback, saved volumes, pause state and one audio
 * listener that follows the current camera.
 */
using Boo.Lang.Runtime;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using CyvoRa;

[Serializable]
public class SoundLoop : SoundDef
{
    /// <summary>
    /// The single clip replayed on each pulse.
    /// </summary>
    public AudioClip clip;
    /// <summary>
    /// Number of plays before a finish is passed on to the base handler; 0 means repeat without
    /// limit.
    /// </summary>
    public int loops;
    /// <summary>
    /// Together with loopIntermissionMax, bounds the random wait between repeats. When both are 0
    /// and loops is 0, Pulse asks the source to loop the clip itself instead.
    /// </summary>
    public float loopIntermissionMin;
    public float loopIntermissionMax;
    public SoundLoop()
    {
        // With the default of 1 there is a single play: after the first Pulse loopCount is 1, and
        // 1 < 1 fails, so the finish goes straight to the base handler.
        this.loops = 1;
    }

    protected virtual void OnDrawGizmos()
    {
        GizmoUtils2.DrawIcon("SoundFx", base.transform.position);
        GizmoUtils2.DrawText(base.name, base.transform.position, new Vector3(0f, -24f, -1f));
    }

    public override void OnInitSoundSource(SoundSource kSoundSource)
    {
        // Stored under this object's name; Pulse and OnSoundFinished read it back under the same
        // key and cast it, so this must run for a source before either of them.
        kSoundSource.data[base.name] = new SoundLoopInstance();
    }

    public override void Pulse(SoundSource kSoundSource, bool bLoop, float nFadeInTime)
    {
        SoundLoopInstance o = (SoundLoopInstance) kSoundSource.data[base.name];
        // Counted before playing, so loopCount is the number of plays started. With loops = 3, the
        // finish after the third play sees 3 < 3 fail and is passed on.
        o.loopCount++;
        // The bLoop argument is not used for the clip. The source loops natively only when repeats
        // are unlimited and there is no intermission; otherwise every repeat comes back through
        // OnSoundFinished.
        kSoundSource.Play(this.clip, base.GetVolume(), base.GetPitch(), (this.loops == 0) && (this.loopIntermissionMin == 0f) && (this.loopIntermissionMax == 0f), nFadeInTime);
        base.Pulse(kSoundSource, bLoop, nFadeInTime);
    }

    protected override void OnSoundFinished(EventData kEvent)
    {
        SoundFinishEvent event2 = kEvent as SoundFinishEvent;
        SoundSource target = (SoundSource) RuntimeServices.Coerce(kEvent.target, typeof(SoundSource));
        SoundLoopInstance o = (SoundLoopInstance) target.data[base.name];
        bool force = event2.force;
        if (!force)
        {
            // A forced finish skips this branch, so it always reaches the base handler regardless
            // of loops remaining.
            if ((this.loops == 0) || (o.loopCount < this.loops))
            {
                // The intermission runs as a coroutine on this component, so the next Pulse
                // happens after a random wait between the min and max.
                base.StartCoroutine(this.Intermission(target, OlMathUtils.RandomRangeFloat(this.loopIntermissionMin, this.loopIntermissionMax)));
                // Marks the event stopped and returns without the base handler, so the finish is
                // not passed on while repeats remain.
                kEvent.stop = true;
                return;
            }
        }
        base.OnSoundFinished(kEvent);
    }

    protected virtual IEnumerator Intermission(SoundSource kSoundSource, float nWait)
    {
        // After the wait, the next play starts with no fade-in; the false loop flag is ignored by
        // SoundLoop.Pulse.
        yield return new WaitForSeconds(nWait);
        this.Pulse(kSoundSource, false, 0f);
    }
}

[Serializable]
public class SoundLoopInstance
{
    /// <summary>
    /// Plays started on one source, raised by each Pulse and compared with loops on finish.
    /// </summary>
    public int loopCount;
}

[Serializable]
public class SoundMgr : Mgr<SoundMgr>
{
    /// <summary>
    /// Banks in registration order; lookups stop at the first match, so an earlier bank wins when
    /// two hold the same name.
    /// </summary>
    protected UnityScript.Lang.Array m_kSoundBankArray = new UnityScript.Lang.Array();
    protected Camera m_kCurrentCamera;
    protected bool m_bEstablishAudioListener;
    protected GameObject m_kAudioListenerGameObject;
    protected AudioListener m_kAudioListener;
    /// <summary>
    /// Sources waiting to be performed; OnUpdate takes at most one per update.
    /// </summary>
    protected Queue<SoundSource> m_kSoundQueue = new Queue<SoundSource>();
    /// <summary>
    /// Saved user volumes (stored via ArchiveMgr), as opposed to the working volumes below, which
    /// fades change and which are pushed to playing sounds.
    /// </summary>
    protected float m_nSoundVolume = 0.75f;
    protected float m_nMusicVolume = 0.5f;
    protected float m_nSoundWorkingVolume = 0.75f;
    protected float m_nMusicWorkingVolume = 0.5f;
    /// <summary>
    /// The music source currently playing; OnMusicFinished acts only on this one.
    /// </summary>
    protected SoundSource m_kPlayMusicSource;
    /// <summary>
    /// The last music source, kept so ReplayLastMusic can perform it again; it is destroyed when a
    /// different source replaces it.
    /// </summary>
    protected SoundSource m_kReplayMusicSource;
    protected bool m_bMusicLoop = true;
    /// <summary>
    /// Track to start when the current one-shot music finishes; cleared by each PlayMusic call.
    /// </summary>
    protected string m_strFollowedBy;
    protected bool m_bFollowedByCrossFade = true;
    /// <summary>
    /// Current pause flag; new effects copy it into ignorePause.
    /// </summary>
    protected bool m_bPause;
    public DordaZo.EventAgent eventAudioCreated;
    public DordaZo.EventAgent eventAudioDestroyed;

    public SoundMgr()
    {
        this.eventAudioCreated = new DordaZo.EventAgent(this);
        this.eventAudioDestroyed = new DordaZo.EventAgent(this);
    }

    public virtual void ActivateBank(string strBank)
    {
        IEnumerator enumerator = this.m_kSoundBankArray.GetEnumerator();
        while (enumerator.MoveNext())
        {
            SoundBank current = (SoundBank) RuntimeServices.Coerce(enumerator.Current, typeof(SoundBank));
            // Matches on the bank object's name; only the first match is activated.
            if (current.name != strBank)
            {
                continue;
            }
            current.Activate();
            break;
        }
    }

    public virtual void BankStart(SoundBank kSoundBank)
    {
        // Null banks and banks already in the list are ignored, so repeated starts do not register
        // duplicates.
        if ((kSoundBank != null) && (ArrayUtils.IndexOf(this.m_kSoundBankArray, kSoundBank) == -1))
        {
            this.m_kSoundBankArray.Push(kSoundBank);
        }
    }

    public virtual void BankStop(SoundBank kSoundBank)
    {
        // Removes the bank so it is no longer searched, paused or volume-updated.
        ArrayUtils.RemoveItem(this.m_kSoundBankArray, kSoundBank);
    }

    public virtual AsyncOperation LoadBankLevel(string strBankLevel)
    {
        // Hands the scene name to BootMgr for an additive async load and returns the operation so
        // the caller can wait on it.
        return BootMgr.inst.LoadLevelAdditiveAsync(strBankLevel);
    }

    public virtual void DeactivateBank(string strBank)
    {
        IEnumerator enumerator = this.m_kSoundBankArray.GetEnumerator();
        while (enumerator.MoveNext())
        {
            SoundBank current = (SoundBank) RuntimeServices.Coerce(enumerator.Current, typeof(SoundBank));
            if (current.name != strBank)
            {
                continue;
            }
            current.Deactivate();
            break;
        }
    }

    protected virtual SoundDef FindSoundDef(string strSound)
    {
        SoundDef def = null;
        // A null name returns null without searching; each bank is asked in order until one
        // returns a definition.
        if (strSound != null)
        {
            IEnumerator enumerator = this.m_kSoundBankArray.GetEnumerator();
            while (enumerator.MoveNext())
            {
                SoundBank current = (SoundBank) RuntimeServices.Coerce(enumerator.Current, typeof(SoundBank));
                def = current.FindSoundDef(strSound);
                if (def != null)
                {
                    break;
                }
            }
        }
        return def;
    }

    protected virtual void EstablishAudioListener()
    {
        // Reports a problem when called before OnAwake or after OnDestroy, when listener creation
        // is disabled.
        DebugInternal.Audit(this.m_bEstablishAudioListener, "SoundMgr not enabled");
        // The listener object is made once and kept across scene loads, so every sound shares one
        // listener.
        if (this.m_bEstablishAudioListener && (this.m_kAudioListenerGameObject == null))
        {
            this.m_kAudioListenerGameObject = new GameObject("SoundMgrAudioListener");
            this.m_kAudioListener = this.m_kAudioListenerGameObject.AddComponent<AudioListener>();
            UnityEngine.Object.DontDestroyOnLoad(this.m_kAudioListenerGameObject);
        }
    }

    public virtual void GetActiveSounds(List<SoundSource> kSoundList)
    {
        // The caller's list is cleared first, then each bank appends its own active sounds.
        kSoundList.Clear();
        IEnumerator enumerator = this.m_kSoundBankArray.GetEnumerator();
        while (enumerator.MoveNext())
        {
            SoundBank current = (SoundBank) RuntimeServices.Coerce(enumerator.Current, typeof(SoundBank));
            current.GetActiveSounds(kSoundList);
        }
    }

    public virtual float GetVolume(Category eCategory)
    {
        // Categories other than sound and music give 0.
        float nVolume = 0f;
        switch (eCategory)
        {
            case Category.sound:
                nVolume = this.m_nSoundVolume;
                break;

            case Category.music:
                nVolume = this.m_nMusicVolume;
                break;
        }
        return nVolume;
    }

    public virtual float GetWorkingVolume(Category eCategory)
    {
        float nVolume = 0f;
        switch (eCategory)
        {
            case Category.sound:
                nVolume = this.m_nSoundWorkingVolume;
                break;

            case Category.music:
                nVolume = this.m_nMusicWorkingVolume;
                break;
        }
        return nVolume;
    }

    protected virtual IEnumerator JobFadeVolume(Category eCategory, float nVolume, float nTime)
    {
        // Fades the working volume linearly from its current value. Example: from 0.75 to 0 over
        // 0.5 s, at 0.25 s it sets 0.75 + (-0.75 × 0.5) = 0.375. With nTime 0, the loop is
        // skipped.
        float nTimeStart = Time.time;
        float nTimeDelta = 0f;
        float nVolumeStart = this.GetWorkingVolume(eCategory);
        float nVolumeDelta = nVolume - nVolumeStart;
        while (nTimeDelta < nTime)
        {
            this.SetWorkingVolume(eCategory, nVolumeStart + (nVolumeDelta * (nTimeDelta / nTime)));
            // Steps once per fixed update, and elapsed time is measured with Time.time.
            yield return new WaitForFixedUpdate();
            nTimeDelta = Time.time - nTimeStart;
        }
        // Sets the exact target, since the last step inside the loop falls short of it.
        this.SetWorkingVolume(eCategory, nVolume);
    }

    public override void OnAwake()
    {
        base.OnAwake();
        // Registering with BootMgr is what makes OnUpdate run and drain the sound queue.
        BootMgr.inst.RegisterUpdate(this);
        // Restores saved volumes; SetVolume writes them back and also updates the working volume
        // and playing sounds.
        if (Mgr<ArchiveMgr>.inst.platform.HasKey(0, "volume"))
        {
            Mgr<SoundMgr>.inst.SetVolume(Category.sound, Mgr<ArchiveMgr>.inst.platform.GetFloat(0, "volume"));
        }
        if (Mgr<ArchiveMgr>.inst.platform.HasKey(0, "music"))
        {
            Mgr<SoundMgr>.inst.SetVolume(Category.music, Mgr<ArchiveMgr>.inst.platform.GetFloat(0, "music"));
        }
        // Listener creation is enabled only once the manager is awake.
        this.m_bEstablishAudioListener = true;
    }

    public override void OnDestroy()
    {
        this.m_bEstablishAudioListener = false;
        if (this.m_kAudioListenerGameObject != null)
        {
            UnityEngine.Object.DestroyImmediate(this.m_kAudioListenerGameObject);
        }
    }

    protected virtual void OnMusicFinished(EventData kEvent)
    {
        SoundSource target = kEvent.target as SoundSource;
        if (target != null)
        {
            // PlayMusicSource subscribes again each time a source becomes current, so
            // unsubscribing here keeps a reused source from calling this handler twice.
            target.eventSoundFinished -= new DordaZo.EventDelegate(this.OnMusicFinished);
            // Only the current music source acts. Looping replays the same definition with
            // crossfade on, otherwise a queued follow-up track is started.
            if (this.m_bMusicLoop && (this.m_kPlayMusicSource == target))
            {
                this.PlayMusicDef(target.soundDef, true);
            }
            else if ((this.m_strFollowedBy != null) && (this.m_kPlayMusicSource == target))
            {
                this.PlayMusic(this.m_strFollowedBy, this.m_bFollowedByCrossFade);
            }
        }
    }

    public override void OnPreLoadLevel(bool bAdditive)
    {
        // On a full scene load the camera is cleared, which unparents the listener from the old
        // camera before that scene is replaced.
        if (!bAdditive)
        {
            this.currentCamera = null;
        }
    }

    public override void OnUpdate()
    {
        if (this.m_kSoundQueue.Count > 0)
        {
            // Performs at most one queued source per update, spreading queued sounds over frames.
            this.m_kSoundQueue.Dequeue().Perform(false);
        }
    }

    /// <summary>
    /// Only the working volume fades, over 0.5 s, so the saved volume stays available for
    /// ResumeVolume. The coroutine runs on BootMgr.
    /// </summary>
    public virtual void PauseVolume(Category eCategory)
    {
        ((MonoBehaviour) BootMgr.inst).StartCoroutine(this.JobFadeVolume(eCategory, 0f, 0.5f));
    }

    public virtual SoundSource PlayFx(string strSound)
    {
        return this.PlayFx(strSound, null);
    }

    public virtual SoundSource PlayFx(string strSound, GameObject kAttach)
    {
        SoundSource source = null;
        // Nothing plays during simulation or for a null or empty name; the result is then null.
        if (!Mgr<SimMgr>.inst.simulation && ((strSound != null) && (strSound != string.Empty)))
        {
            SoundDef def = this.FindSoundDef(strSound);
            DebugInternal.Audit(def != null, Boo.Lang.Runtime.RuntimeServices.op_Addition("SoundMgr.PlayFx: Unable to find ", strSound));
            if (def != null)
            {
                this.EstablishAudioListener();
                source = def.Play(Category.sound, kAttach, 0f, 0f);
                if (source != null)
                {
                    // Copies the current pause flag, so an effect started while paused is not
                    // itself paused.
                    source.ignorePause = this.m_bPause;
                }
            }
        }
        return source;
    }

    public virtual SoundSource PlayMusic(string strSound, bool bCrossFade)
    {
        SoundSource source = null;
        if (!Mgr<SimMgr>.inst.simulation)
        {
            SoundDef kSoundDef = this.FindSoundDef(strSound);
            if (kSoundDef != null)
            {
                // Asking for the definition already playing does not restart it, but still turns
                // looping back on.
                if ((this.m_kPlayMusicSource == null) || (kSoundDef != this.m_kPlayMusicSource.soundDef))
                {
                    source = this.PlayMusicDef(kSoundDef, bCrossFade);
                }
                this.m_bMusicLoop = true;
            }
            else
            {
                // A name with no definition stops the current music and turns looping off;
                // StopMusic relies on this.
                source = this.PlayMusicDef(null, bCrossFade);
                this.m_bMusicLoop = false;
            }
            // Clears any follow-up; PlayMusicOnceFollowedBy sets its own after this returns.
            this.m_strFollowedBy = null;
        }
        return source;
    }

    protected virtual SoundSource PlayMusicDef(SoundDef kSoundDef, bool bCrossFade)
    {
        SoundSource source = null;
        // The previous music is stopped and dropped before any new track starts, so at most one
        // source is current.
        if (this.m_kPlayMusicSource != null)
        {
            this.m_kPlayMusicSource.Stop(1f);
            this.m_kPlayMusicSource = null;
        }
        if (kSoundDef != null)
        {
            this.EstablishAudioListener();
            source = this.PlayMusicSource(kSoundDef.Play(Category.music, null, 0, bCrossFade ? 0f : 1.1f));
        }
        return source;
    }

    public virtual SoundSource PlayMusicOnce(string strSound, bool bCrossFade)
    {
        return this.PlayMusicOnceFollowedBy(strSound, null, bCrossFade);
    }

    public virtual SoundSource PlayMusicOnceFollowedBy(string strSound, string strFollowedBy, bool bCrossFade)
    {
        SoundSource source = null;
        if (!Mgr<SimMgr>.inst.simulation)
        {
            // PlayMusic sets looping on and clears the follow-up, so both are overwritten
            // afterwards to make the track play once.
            source = this.PlayMusic(strSound, bCrossFade);
            this.m_strFollowedBy = strFollowedBy;
            this.m_bFollowedByCrossFade = bCrossFade;
            this.m_bMusicLoop = false;
        }
        return source;
    }

    protected virtual SoundSource PlayMusicSource(SoundSource kSource)
    {
        SoundSource source = null;
        // Becomes the current music even when null, which leaves no current music.
        this.m_kPlayMusicSource = kSource;
        if (this.m_kPlayMusicSource != null)
        {
            // When a different source takes over, the old replay source is destroyed and this one
            // becomes the replay source.
            if (this.m_kReplayMusicSource != this.m_kPlayMusicSource)
            {
                if (this.m_kReplayMusicSource != null)
                {
                    this.m_kReplayMusicSource.soundDef.DestroySoundSource(this.m_kReplayMusicSource, true);
                }
                this.m_kReplayMusicSource = this.m_kPlayMusicSource;
            }
            // Music survives scene loads, ignores pause and is marked persistent.
            UnityEngine.Object.DontDestroyOnLoad(this.m_kPlayMusicSource.gameObject);
            this.m_kPlayMusicSource.eventSoundFinished += new DordaZo.EventDelegate(this.OnMusicFinished);
            this.m_kPlayMusicSource.ignorePause = true;
            this.m_kPlayMusicSource.persistent = true;
            source = this.m_kPlayMusicSource;
        }
        return source;
    }

    public virtual SoundSource ReplayLastMusic()
    {
        SoundSource source = null;
        if (this.m_kReplayMusicSource != null)
        {
            // Performs the stored source again, then makes it current and resubscribes its finish
            // handler.
            this.m_kReplayMusicSource.Perform(true);
            source = this.PlayMusicSource(this.m_kReplayMusicSource);
        }
        return source;
    }

    public virtual void QueueSound(SoundSource kSoundSource)
    {
        this.m_kSoundQueue.Enqueue(kSoundSource);
    }

    public virtual void ResumeVolume(Category eCategory)
    {
        ((MonoBehaviour) BootMgr.inst).StartCoroutine(this.JobFadeVolume(eCategory, this.GetVolume(eCategory), 0.5f));
    }

    /// <summary>
    /// Saves the value under "volume" or "music", updates the saved field, then applies it as the
    /// working volume.
    /// </summary>
    public virtual void SetVolume(Category eCategory, float nVolume)
    {
        switch (eCategory)
        {
            case Category.sound:
                Mgr<ArchiveMgr>.inst.platform.SetFloat(0, "volume", nVolume);
                this.m_nSoundVolume = nVolume;
                break;

            case Category.music:
                Mgr<ArchiveMgr>.inst.platform.SetFloat(0, "music", nVolume);
                this.m_nMusicVolume = nVolume;
                break;
        }
        this.SetWorkingVolume(eCategory, nVolume);
    }

    protected virtual void SetWorkingVolume(Category eCategory, float nVolume)
    {
        switch (eCategory)
        {
            case Category.sound:
                this.m_nSoundWorkingVolume = nVolume;
                // NGUI gets the square of the value, e.g. 0.5 becomes 0.25.
                NGUITools.soundVolume = nVolume * nVolume;
                break;

            case Category.music:
                this.m_nMusicWorkingVolume = nVolume;
                break;
        }
        // Pushes the new working volume to every bank's sounds of this category.
        this.UpdateAllVolume(eCategory);
    }

    public virtual void StopMusic()
    {
        // An empty name goes through PlayMusic's not-found branch, which stops the music and turns
        // looping off.
        this.PlayMusic(string.Empty, true);
    }

    protected virtual void UpdateAllVolume(Category eCategory)
    {
        IEnumerator enumerator = this.m_kSoundBankArray.GetEnumerator();
        while (enumerator.MoveNext())
        {
            SoundBank current = (SoundBank) RuntimeServices.Coerce(enumerator.Current, typeof(SoundBank));
            current.UpdateAllVolume(eCategory);
        }
    }

    public virtual Camera currentCamera
    {
        get
        {
            return this.m_kCurrentCamera;
        }
        set
        {
            // Ensures the listener exists, so it can be moved under the new camera.
            this.EstablishAudioListener();
            if (this.m_kAudioListenerGameObject != null)
            {
                // The listener is unparented from the old camera first; with a new camera it is
                // centred on it with no rotation, and with null it stays at the root.
                if (this.m_kCurrentCamera != null)
                {
                    this.m_kAudioListenerGameObject.transform.parent = null;
                }
                this.m_kCurrentCamera = value;
                if (this.m_kCurrentCamera != null)
                {
                    this.m_kAudioListenerGameObject.transform.parent = this.m_kCurrentCamera.transform;
                    this.m_kAudioListenerGameObject.transform.localPosition = Vector3.zero;
                    this.m_kAudioListenerGameObject.transform.localRotation = Quaternion.identity;
                }
            }
            else
            {
                // Without a listener object, only the camera reference is stored.
                this.m_kCurrentCamera = value;
            }
        }
    }

    public virtual AudioListener currentListener
    {
        get
        {
            return this.m_kAudioListener;
        }
    }

    public virtual GameObject currentListenerObject
    {
        get
        {
            return this.m_kAudioListenerGameObject;
        }
    }

    public virtual bool pause
    {
        get
        {
            return this.m_bPause;
        }
        set
        {
            // The flag is stored for new effects and pushed to every registered bank.
            this.m_bPause = value;
            IEnumerator enumerator = this.m_kSoundBankArray.GetEnumerator();
            while (enumerator.MoveNext())
            {
                SoundBank current = (SoundBank) RuntimeServices.Coerce(enumerator.Current, typeof(SoundBank));
                current.pause=(value);
            }
        }
    }

    [Serializable]
    public enum Category
    {
        /// <summary>
        /// none and total fall outside the volume switches, so they read as 0 and setting them
        /// changes no stored volume.
        /// </summary>
        none,
        sound,
        music,
        total
    }
}

[Serializable]
public class SoundSequenceInstance
{
    /// <summary>
    /// -1 means this source has not picked a child yet; the First-loop patterns use that to decide
    /// when to pick.
    /// </summary>
    public int lastIndex = -1;
    public int loopCount;
}

[Serializable]
public class SoundSequencer : SoundDef
{
    public int loops;
    public float loopIntermissionMin;
    public float loopIntermissionMax;
    public Pattern pattern;
    /// <summary>
    /// Child definitions collected in Start; the list is created in Awake so OnInitSoundSource can
    /// run before Start.
    /// </summary>
    protected List<SoundDef> soundDefList;
    /// <summary>
    /// Last index chosen by any source, unlike the per-source index in SoundSequenceInstance.
    /// </summary>
    protected int lastIndex;
    public SoundSequencer()
    {
        this.loops = 1;
        this.pattern = Pattern.RandomEveryLoop;
        this.lastIndex = -1;
    }

    protected override void Awake()
    {
        base.Awake();
       this.soundDefList = new List<SoundDef>();
    }

    protected virtual int GetRandomNext(int nPrevIndex)
    {
        int nIndex = 0;
        // Draws again until the result differs from nPrevIndex; with -1 the first draw is
        // accepted. Pulse calls it only when there are at least two children.
        for (nIndex = OlMathUtils.RandomInt(this.soundDefList.Count); nPrevIndex == nIndex; nIndex = OlMathUtils.RandomInt(this.soundDefList.Count))
        {
        }
        return nIndex;
    }

    protected virtual IEnumerator Intermission(SoundSource kSoundSource, float nWait)
    {
        yield return new WaitForSeconds(nWait);
        // After the wait, pulses again with no fade-in; a new child may be chosen depending on the
        // pattern.
        this.Pulse(kSoundSource, false, 0f);
    }

    protected virtual void OnDrawGizmos()
    {
        GizmoUtils2.DrawIcon("SoundSequencer", base.transform.position);
        GizmoUtils2.DrawText(base.name, base.transform.position, new Vector3(0f, -24f, -1f));
    }

    public override void OnInitSoundSource(SoundSource kSoundSource)
    {
        kSoundSource.data[base.name] = new SoundSequenceInstance();
        // Each child also sets up its own per-source state, e.g. a SoundLoop child's loop counter.
        IEnumerator enumerator = this.soundDefList.GetEnumerator();
        while (enumerator.MoveNext())
        {
            SoundDef current = (SoundDef) RuntimeServices.Coerce(enumerator.Current, typeof(SoundDef));
            current.OnInitSoundSource(kSoundSource);
        }
    }

    protected override void OnSoundFinished(EventData kEvent)
    {
        SoundFinishEvent event2 = kEvent as SoundFinishEvent;
        SoundSource target = (SoundSource) RuntimeServices.Coerce(kEvent.target, typeof(SoundSource));
        SoundSequenceInstance o = (SoundSequenceInstance) target.data[base.name];
        bool force = event2.force;
        if (!force)
        {
            if ((this.loops == 0) || (o.loopCount < this.loops))
            {
                // The intermission runs as a coroutine on this component, so the next Pulse
                // follows a random wait between the min and max.
                base.StartCoroutine(this.Intermission(target, OlMathUtils.RandomRangeFloat(this.loopIntermissionMin, this.loopIntermissionMax)));
                // Marks the event stopped and returns without the base handler, so the finish is
                // not passed on while repeats remain.
                kEvent.stop = true;
                return;
            }
        }
        base.OnSoundFinished(kEvent);
    }

    public override void Pulse(SoundSource kSoundSource, bool bLoop, float nFadeInTime)
    {
        SoundSequenceInstance o = (SoundSequenceInstance) kSoundSource.data[base.name];
        int nIndex = 0;
        // With one child the index stays 0 and the pattern is not consulted.
        if (this.soundDefList.Count > 1)
        {
            switch (this.pattern)
            {
                case Pattern.RandomEveryLoop:
                    // Avoids repeating the child most recently chosen by any source.
                    nIndex = this.GetRandomNext(this.lastIndex);
                    break;

                case Pattern.RandomFirstLoop:
                    // Picks once per source, then reuses that child on later loops.
                    nIndex = (o.lastIndex != -1) ? o.lastIndex : this.GetRandomNext(this.lastIndex);
                    break;

                case Pattern.SequentialEveryLoop:
                    // Steps to the child after the one last used by any source, wrapped by WrapInt
                    // to the list size.
                    nIndex = OlMathUtils.WrapInt(this.lastIndex + 1, this.soundDefList.Count);
                    break;

                case Pattern.SequentialFirstLoop:
                    nIndex = (o.lastIndex != -1) ? o.lastIndex : OlMathUtils.WrapInt(this.lastIndex + 1, this.soundDefList.Count);
                    break;
            }
        }
        this.lastIndex = nIndex;
        o.lastIndex = nIndex;
        o.loopCount++;
        SoundDef def = this.soundDefList[nIndex];
        SoundSource kSource = kSoundSource;
        // Same native-loop rule as SoundLoop: only unlimited loops with no intermission. It is
        // passed to the child as its loop flag.
        bool loops = (this.loops == 0) && (this.loopIntermissionMin == 0f) && (this.loopIntermissionMax == 0f);
        // The chosen child performs the actual play; the sequencer does not call its own base
        // Pulse.
        def.Pulse(kSource, loops, nFadeInTime);
    }

    protected virtual void Start()
    {
        // Enumerating a Transform yields only its direct children, so nested definitions are not
        // collected.
        IEnumerator enumerator = base.transform.GetEnumerator();
        while (enumerator.MoveNext())
        {
            Transform current = (Transform) RuntimeServices.Coerce(enumerator.Current, typeof(Transform));
            SoundDef component = current.GetComponent<SoundDef>();
            if (component != null)
            {
                this.soundDefList.Add(component);
            }
        }
        // Seeds the shared index randomly; e.g. with three children and a seed of 1, the first
        // sequential pulse picks child 2.
        this.lastIndex = this.GetRandomNext(this.lastIndex);
    }

    [Serializable]
    public enum Pattern
    {
        RandomEveryLoop,
        RandomFirstLoop,
        SequentialEveryLoop,
        SequentialFirstLoop
    }
}

[Serializable]
public class SoundFinishEvent : EventData
{
    /// <summary>
    /// When true, the loop handlers skip repeating and pass the finish straight on.
    /// </summary>
    public bool force;
    public SoundFinishEvent(bool bForce)
    {
        this.force = bForce;
    }
}
