/*
 * Tracks the registered sound banks, resolves a sound name by searching them in order, and plays
 * effects and music through the resulting definitions. Volume is kept in two layers per category:
 * the user value, which is saved to preferences, and a working value that fades move and that
 * banks apply to their playing sources. Music goes from PlayMusic through PlayMusicDef, which
 * stops the current track, to PlayMusicSource, which makes the new source both current and
 * replayable and subscribes OnMusicFinished. That handler either loops the track or starts a
 * follow-up. The audio listener is created lazily on the first play, but only between OnAwake and
 * OnDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DordaZo;
using UnityEngine;

namespace CyvoRa
{
//----------------------------------------------------------------------------------------------------------------------
// SoundMgr
//----------------------------------------------------------------------------------------------------------------------
[System.Serializable]
public class SoundMgr : Mgr<SoundMgr>
{
    /// <summary>
    /// Selects which volume pair a call reads or writes; none and total match no case in the
    /// switches below, so GetVolume returns 0 for them and SetVolume stores nothing, though banks
    /// are still asked to update that category.
    /// </summary>
    public enum Category
    {
        none,
        sound,
        music,
        total
    }
    /// <summary>
    /// Banks in registration order; FindSoundDef searches in this order, so the first bank defining
    /// a name wins, and BankStart keeps duplicates out.
    /// </summary>
    protected List<SoundBank> m_kSoundBankArray = new List<SoundBank>();
    /// <summary>
    /// Sources waiting to be performed; OnUpdate takes one per call, in arrival order.
    /// </summary>
    protected Queue<SoundSource> m_kSoundQueue = new Queue<SoundSource>();
    /// <summary>
    /// User-chosen volumes, written to preferences by SetVolume.
    /// </summary>
    protected float m_nSoundVolume = 0.75f;  
    protected float m_nMusicVolume = 0.5f;  
    /// <summary>
    /// Volumes actually applied; they equal the user volumes unless PauseVolume or ResumeVolume has
    /// faded them.
    /// </summary>
    protected float m_nSoundWorkingVolume = 0.75f;  
    protected float m_nMusicWorkingVolume = 0.5f;  
    protected Camera m_kCurrentCamera;  
    /// <summary>
    /// Set in OnAwake and cleared in OnDestroy; EstablishAudioListener builds the listener only
    /// while it is true.
    /// </summary>
    protected bool m_bEstablishAudioListener;
    protected GameObject m_kAudioListenerGameObject;
    protected AudioListener m_kAudioListener;
    /// <summary>
    /// Music currently playing; OnMusicFinished compares against it so finish events from replaced
    /// sources do nothing.
    /// </summary>
    protected SoundSource m_kPlayMusicSource;
    /// <summary>
    /// Last music source played, kept for ReplayLastMusic; a replaced one is destroyed through its
    /// own sound def.
    /// </summary>
    protected SoundSource m_kReplayMusicSource;
    /// <summary>
    /// Track to start when a one-shot track ends; PlayMusic clears it and PlayMusicOnceFollowedBy
    /// sets it.
    /// </summary>
    protected string m_strFollowedBy;
    /// <summary>
    /// While true, OnMusicFinished restarts the finished track with a cross-fade.
    /// </summary>
    protected bool m_bMusicLoop = true;
    protected bool m_bFollowedByCrossFade = true;
    /// <summary>
    /// Pause state pushed to every registered bank by pause(bool).
    /// </summary>
    protected bool m_bPause;
    //
    public EventAgent       eventAudioCreated;
    public EventAgent       eventAudioDestroyed;
    
//----------------------------------------------------------------------------------------------------------------------
// Initialization
//----------------------------------------------------------------------------------------------------------------------
    public override void OnAwake()
    {
        base.OnAwake();  
        //
        eventAudioCreated = new EventAgent(this);
        eventAudioDestroyed = new EventAgent(this);
        
        BootMgr.inst.RegisterUpdate(this);
        
        // A saved preference overrides the field default; going through SetVolume writes the value
        // back and also sets the working volume and the NGUI sound volume.
        if(Mgr<ArchiveMgr>.inst.platform.HasKey(ArchiveMgr.Slots.Preferences, "volume"))
        {
            Mgr<SoundMgr>.inst.SetVolume(Category.sound, Mgr<ArchiveMgr>.inst.platform.GetFloat(ArchiveMgr.Slots.Preferences, "volume"));
        }
        if(Mgr<ArchiveMgr>.inst.platform.HasKey(ArchiveMgr.Slots.Preferences, "music"))
        {
            Mgr<SoundMgr>.inst.SetVolume(Category.music, Mgr<ArchiveMgr>.inst.platform.GetFloat(ArchiveMgr.Slots.Preferences, "music"));
        }
        
        // Only enables the listener; the listener object itself is built on the first fx or music
        // play.
        m_bEstablishAudioListener = true; 
    }
    //
    public override void OnDestroy()
    {
        // Cleared before destroying so EstablishAudioListener cannot rebuild the listener
        // afterwards.
        m_bEstablishAudioListener = false;
        if(m_kAudioListenerGameObject != null)
        {
            GameObject.DestroyImmediate(m_kAudioListenerGameObject);
        }
    }
    //
    public override void OnPreLoadLevel(bool bAdditive)
    {
        // Only a full level load drops the camera reference; an additive load keeps the current
        // scene and its camera.
        if(!bAdditive)
        {
            currentCamera = null;
        }
    }
    
//----------------------------------------------------------------------------------------------------------------------	
// AudioListener / Camera
//----------------------------------------------------------------------------------------------------------------------
    public GameObject currentListenerObject
    {
        get
        {
            return m_kAudioListenerGameObject;
        }
    }
    
    public AudioListener currentListener
    {
        get
        {
            return m_kAudioListener;
        }
    }
    
    public Camera currentCamera
    {
        get
        {
            return m_kCurrentCamera;
        }
        set
        {
            m_kCurrentCamera = value;
        }
    }
    //
    protected void EstablishAudioListener()
    {
		// Logs an audit when called before OnAwake or after OnDestroy; creation below is then
		// skipped.
		DebugInternal.Audit(m_bEstablishAudioListener, "SoundMgr not enabled");
        if(m_bEstablishAudioListener &&  (m_kAudioListenerGameObject == null))
        {
            // NOTE: for some reason adding the audio listener in the designer does not always get hold after a re-load..
            m_kAudioListenerGameObject = new GameObject("SoundMgrAudioListener");
            m_kAudioListener = m_kAudioListenerGameObject.AddComponent<AudioListener>();
            // Kept across level loads, so the listener is created once per enabled lifetime
            // instead of per scene.
            GameObject.DontDestroyOnLoad(m_kAudioListenerGameObject);
        }
    }

//----------------------------------------------------------------------------------------------------------------------	
// Banks
//----------------------------------------------------------------------------------------------------------------------
    public void BankStart(SoundBank kSoundBank)
    {
        // Null banks and banks already registered are ignored, so calling BankStart twice leaves
        // one entry.
        if( (kSoundBank!=null) && (m_kSoundBankArray.IndexOf(kSoundBank)==-1) ) 
        {
            m_kSoundBankArray.Add(kSoundBank);
        }   
    }
    //
    public void BankStop(SoundBank kSoundBank)
    {
       // Removing a null or unregistered bank leaves the list unchanged.
       m_kSoundBankArray.Remove(kSoundBank);
    }
    //
    public AsyncOperation LoadBankLevel(string strBankLevel)
    {
        // The level is loaded on top of the current one; callers can wait on the returned
        // operation.
        return BootMgr.inst.LoadLevelAdditiveAsync(strBankLevel);
    }
    //
    public void ActivateBank(string strBank)
    {
        // Matches the bank's object name; only the first bank with that name is activated, and an
        // unknown name does nothing.
        foreach(SoundBank kSoundBank in m_kSoundBankArray)
        {
            if(kSoundBank.name==strBank)
            {
                kSoundBank.Activate();
                break;
            }
        }
    }
    //
    public void DeactivateBank(string strBank)
    {
        foreach(SoundBank kSoundBank in m_kSoundBankArray)
        {
            if(kSoundBank.name==strBank)
            {
                kSoundBank.Deactivate();
                break;
            }
        }
    }
    //
    protected SoundDef FindSoundDef(string strSound)
    {
        // Returns null for a null name or when no bank defines it.
        SoundDef kSoundDef=null;
        if(strSound!=null)
        {
            foreach(SoundBank kSoundBank in m_kSoundBankArray)
            {
                kSoundDef=kSoundBank.FindSoundDef(strSound);
                if(kSoundDef!=null)
                {
                    break;
                }
            }
        }
        //
        return kSoundDef;
    }
    
//----------------------------------------------------------------------------------------------------------------------
// Volume
//----------------------------------------------------------------------------------------------------------------------
    public float GetVolume(Category eCategory)
    {
        float nVolume = 0;
        switch(eCategory)
        {
        case Category.sound:
            nVolume = m_nSoundVolume;
            break;
        
        case Category.music:
            nVolume = m_nMusicVolume;
            break;
        }
        return nVolume;
    }
    //
    public void SetVolume(Category eCategory, float nVolume)
    {
        // Stores the preference and the user value, then resets the working volume to the same
        // level, which also overrides an earlier PauseVolume.
        switch(eCategory)
        {
        case Category.sound:
            Mgr<ArchiveMgr>.inst.platform.SetFloat(ArchiveMgr.Slots.Preferences, "volume", nVolume);
            m_nSoundVolume = nVolume;
            break;
        
        case Category.music:
            Mgr<ArchiveMgr>.inst.platform.SetFloat(ArchiveMgr.Slots.Preferences, "music", nVolume);
            m_nMusicVolume = nVolume;
            break;
        }
        SetWorkingVolume(eCategory, nVolume);
    }
    //
    public float GetWorkingVolume(Category eCategory)
    {
        float nVolume = 0;
        switch(eCategory)
        {
        case Category.sound:
            nVolume = m_nSoundWorkingVolume;
            break;
        
        case Category.music:
            nVolume = m_nMusicWorkingVolume;
            break;
        }
        return nVolume;
    }
    //
    protected void SetWorkingVolume(Category eCategory, float nVolume)
    {
        switch(eCategory)
        {
        case Category.sound:
            m_nSoundWorkingVolume = nVolume;
            // NGUI gets the square of the level, e.g. 0.75 becomes 0.5625, so its sounds fall off
            // faster near zero; music has no such extra output.
            NGUITools.soundVolume = nVolume*nVolume;
            break;
        
        case Category.music:
            m_nMusicWorkingVolume = nVolume;
            break;
        } 
        //
        UpdateAllVolume(eCategory);
    }
    //
    public void PauseVolume(Category eCategory)
    {
        // Fades only the working volume to 0 over half a second; the user volume stays, so
        // ResumeVolume can fade back to it.
        BootMgr.inst.StartCoroutine(JobFadeVolume(eCategory, 0, 0.5f));
    }
    //
    public void ResumeVolume(Category eCategory)
    {
        BootMgr.inst.StartCoroutine(JobFadeVolume(eCategory, GetVolume(eCategory), 0.5f)); 
    }
    //
    protected IEnumerator JobFadeVolume(Category eCategory, float nVolume, float nTime)
    {
        float nTimeStart = Time.time;
        float nTimeDelta = 0;
        float nVolumeStart = GetWorkingVolume(eCategory);
        float nVolumeDelta = nVolume - nVolumeStart;
        while(nTimeDelta < nTime)
        {
            SetWorkingVolume(eCategory, nVolumeStart + nVolumeDelta*(nTimeDelta/nTime));
            yield return new WaitForFixedUpdate();
            nTimeDelta = Time.time - nTimeStart;
        }
        SetWorkingVolume(eCategory, nVolume);
    }
    //
    protected void UpdateAllVolume(Category eCategory)
    {
        foreach(SoundBank kSoundBank in m_kSoundBankArray)
        {
            kSoundBank.UpdateAllVolume(eCategory);
        }
    }
    
//----------------------------------------------------------------------------------------------------------------------
// Sounds
//----------------------------------------------------------------------------------------------------------------------
    public void QueueSound(SoundSource kSoundSource)
    {
        m_kSoundQueue.Enqueue(kSoundSource);
    }
    //
    public void GetActiveSounds(List<SoundSource> kSoundList)
    {
        // The caller's list is cleared, then each bank appends its active sounds.
        kSoundList.Clear();
        foreach(SoundBank kSoundBank in m_kSoundBankArray)
        {
            kSoundBank.GetActiveSounds(kSoundList);
        }
    }
    //
	public override void OnUpdate()
	{
        // Dequeue a pending SoundSource (the queue prevents us for starting several loops at
        // the same time)
        if(m_kSoundQueue.Count>0)
        {
            // Only one source starts per update, so several queued loops begin on separate
            // updates.
            m_kSoundQueue.Dequeue().Perform(false);
        }
	}
    
    //
    public bool pause()
    {
        return m_bPause;
    }
    public void pause(bool value)
    {
        m_bPause = value;
        // Only banks registered now receive the state; BankStart does not apply it to banks added
        // later.
        foreach(SoundBank kSoundBank in m_kSoundBankArray)
        {
            kSoundBank.pause=value;
        }
    }
    
    //--------------------------------------------------------------------------------------------------------------
    // Sound fx
    //--------------------------------------------------------------------------------------------------------------
    public SoundSource PlayFx(string strSound, GameObject kAttach)
    {
        SoundSource kSoundSource = null;
        // Returns null without playing while SimMgr reports simulation, or for a null or empty
        // name.
        if(!Mgr<SimMgr>.inst.simulation && (strSound!=null) && (strSound!=string.Empty))
        {
            SoundDef kSoundDef = FindSoundDef(strSound);
            DebugInternal.Audit(kSoundDef!=null, "SoundMgr.PlayFx: Unable to find "+strSound);
            //
            if(kSoundDef!=null)
            {
                // The listener must exist before the first sound is heard.
                EstablishAudioListener();
                kSoundSource = kSoundDef.Play(Category.sound, kAttach, 0, 0);
                if(kSoundSource!=null)                
                {
                    kSoundSource.ignorePause = m_bPause;
                }
            }
        }
        return kSoundSource;
    }
    //
    public SoundSource PlayFx(string strSound)
    {
        return PlayFx(strSound, null);
    }
    
    //--------------------------------------------------------------------------------------------------------------
    // Sound music
    //--------------------------------------------------------------------------------------------------------------
    public void StopMusic()
    {
        // When no bank resolves the empty name, PlayMusic takes its silence branch: current music
        // stops, looping turns off and any follow-up is cleared.
        PlayMusic(string.Empty, true);
    }
    //
    public SoundSource PlayMusic(string strSound, bool bCrossFade)
    {
        SoundSource       kSoundSource = null;
        //
        if(!Mgr<SimMgr>.inst.simulation)
        {
            // If the sound is null, kPlayMusicSource becomes null too as a result of PlayMusicDef()
            SoundDef kSoundDef= FindSoundDef(strSound);
            if(kSoundDef!=null)
            {
                // Asking for the track already playing does not restart it and returns null, but
                // looping is still turned on.
                if((m_kPlayMusicSource==null) || (kSoundDef!=m_kPlayMusicSource.soundDef)) 
                {
                    kSoundSource = PlayMusicDef(kSoundDef, bCrossFade);
                }
                m_bMusicLoop = true;
            }
            else
            {
                // A null or unknown name stops the current music and plays nothing.
                kSoundSource =PlayMusicDef(null, bCrossFade);
                m_bMusicLoop = false;
            }
            //
            m_strFollowedBy = null;
        }
        return kSoundSource;
    }
    //
    public SoundSource PlayMusicOnce(string strSound, bool bCrossFade)
    {
        return PlayMusicOnceFollowedBy(strSound,null,bCrossFade);
    }
    //
    public SoundSource PlayMusicOnceFollowedBy(string strSound, string strFollowedBy, bool bCrossFade)
    {
        SoundSource       kSoundSource = null;
        if(!Mgr<SimMgr>.inst.simulation)
        {
            // PlayMusic turns looping on and clears the follow-up, so both are set again right
            // after it returns.
            kSoundSource = PlayMusic(strSound, bCrossFade);
            m_strFollowedBy = strFollowedBy;
            m_bFollowedByCrossFade = bCrossFade;
            // With looping off, OnMusicFinished starts strFollowedBy, or leaves silence when it is
            // null.
            m_bMusicLoop = false;
        }
        return kSoundSource;
    }
    //
    public SoundSource ReplayLastMusic()
    {
        SoundSource       kSoundSource = null;
        if(m_kReplayMusicSource!=null)
        {
            // The kept source is performed again and made current; being the replay source
            // already, it is not destroyed by PlayMusicSource.
            m_kReplayMusicSource.Perform(true);
            kSoundSource = PlayMusicSource(m_kReplayMusicSource);
        }
        return kSoundSource;
    }
    //
    protected SoundSource PlayMusicDef(SoundDef kSoundDef, bool bCrossFade)
    {
        SoundSource       kSoundSource = null;
        // Stop current music
        if(m_kPlayMusicSource!=null)
        {
            // The old source is dropped at once, so its later finish event fails the
            // current-source check in OnMusicFinished.
            m_kPlayMusicSource.Stop(1.0f);
            m_kPlayMusicSource = null;
        }
        // Null tag means silence
        if(kSoundDef!=null)
        {
            EstablishAudioListener();
            // The last Play argument is 0 for a cross-fade and 1.1 otherwise.
            kSoundSource = PlayMusicSource(kSoundDef.Play(Category.music, null, 0, bCrossFade ? 0 : 1.1f));
        }
        return kSoundSource;
    }
    //
    protected SoundSource PlayMusicSource(SoundSource kSource)
    {
        SoundSource   kSoundSource = null;
        // Assigned even when null, so a failed play leaves no current music.
        m_kPlayMusicSource = kSource;
        if(m_kPlayMusicSource!=null)
        {
            // A new source replaces the replay source and the previous one is destroyed, so only
            // one replay source is held.
            if(m_kReplayMusicSource!=m_kPlayMusicSource)
            {
                   if(m_kReplayMusicSource!=null)
                   {
                    m_kReplayMusicSource.soundDef.DestroySoundSource(m_kReplayMusicSource, true);
                }
                m_kReplayMusicSource = m_kPlayMusicSource;
            }
            // Workaround to make the sound survive persistent state changes
            GameObject.DontDestroyOnLoad(m_kPlayMusicSource.gameObject);                            
            // Callback on music stop to perform music loop and followup
            m_kPlayMusicSource.eventSoundFinished += OnMusicFinished; 
            // Music ignores pause and is marked persistent.
            m_kPlayMusicSource.ignorePause = true;      
            m_kPlayMusicSource.persistent  = true;
            //
            kSoundSource = m_kPlayMusicSource;
        }
        return kSoundSource;
    }
    //
    protected void OnMusicFinished(EventData kEvent)
    {
        // Events whose target is not a SoundSource are ignored.
        SoundSource kSoundSource = kEvent.target as SoundSource;
        if(kSoundSource!=null)
        {
            // Unsubscribed first so each subscription fires once; PlayMusicSource subscribes each
            // new music source.
            kSoundSource.eventSoundFinished -= OnMusicFinished;
            // Looping restarts the same def with a cross-fade; PlayMusicDef first stops this
            // finished source.
            if(m_bMusicLoop && (m_kPlayMusicSource==kSoundSource))
            {
                PlayMusicDef(kSoundSource.soundDef, true);
            }
            else if((m_strFollowedBy!=null) && (m_kPlayMusicSource==kSoundSource))
            {
                // Example: PlayMusicOnceFollowedBy("a", "b", true) plays a once; when it ends this
                // plays b, and since PlayMusic sets looping and clears the follow-up, a known b
                // then loops.
                PlayMusic(m_strFollowedBy, m_bFollowedByCrossFade);
            }
        }
    }
}

/// <summary>
/// Serializable pair of counters; lastIndex starts at -1 so a fresh instance has no index recorded.
/// </summary>
[System.Serializable]
public class SoundSequenceInstance
{
    public int loopCount;
    public int lastIndex = -1;
}
}
//
//----------------------------------------------------------------------------------------------------------------------
