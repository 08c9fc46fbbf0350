using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using DordaZo;


namespace CyvoRa {

[System.Serializable]
[RequireComponent(typeof(AudioSource))]
public class SoundSource: MonoBehaviour {

	public EventAgent eventSoundFinished;
	public bool persistent;

	public Hashtable data;

	public SoundDef soundDef;
	public SoundMgr.Category category;

	public float volume = 1.0f;

	protected bool playing;
	protected float volumeActive = 1.0f;
	protected float volumeFade = 1.0f;
	protected float fadeInTime;
	protected bool pauseIgnore;
	
	protected bool pausePlay = true;
	protected bool pauseState;
	protected float pauseTime;

	protected SoundSource() {
	}

	protected void Awake() {
		eventSoundFinished = new EventAgent(this);
		Reset();
	}

	public void Reset() {
		data = new Hashtable();
		persistent = false;
		volume = 1.0f;
		playing = false;
		volumeActive = 1.0f;
		volumeFade = 1.0f;
		fadeInTime = 0.0f;
		pauseIgnore = false;
		pausePlay = true;
		pauseState = false;
		pauseTime = 0.0f;
	}

	/// <summary>
	/// Only prepares the clip, at volume 0. Nothing is heard until Perform resumes playback and
	/// starts the fade-in.
	/// </summary>
	public void Play(AudioClip kAudioClip, float nVolume, float nPitch, bool bLoop, float nFadeInTime) {
		volumeFade = nVolume;
		fadeInTime = nFadeInTime;

		audio.clip = kAudioClip;
		audio.time = 0.0f;
		audio.volume = 0.0f;
		audio.pitch = nPitch;
		audio.loop = bLoop;

		playing = true;
	}

	public void Perform(bool bForce) {
		if (bForce) {
			playing = true;
		}
		
		if (playing) {
			FadeIn(fadeInTime);
			UpdatePlayState();
		}
	}
	
	public bool ignorePause {
		set {
			pauseIgnore = value;
			UpdatePlayState();
		}
	}
	
	public bool pause {
		set {
			pauseState = value;
			UpdatePlayState();
		}
	}

	protected void UpdatePlayState() {
		// pausePlay starts true, so the first unpaused update starts playback from pauseTime 0.
		if ((!pauseIgnore) && (pauseState)) {
			if (!pausePlay) {
				pausePlay = true;
				pauseTime = audio.time;
				audio.Pause();
			}
		}
		else {
			if (pausePlay) {
				pausePlay = false;
				audio.time = pauseTime;
				audio.Play();
			}
		}
	}
	
	public float GetTimeRemaining() {
		// Clip length 3, time 1 and timeScale 0.5 give 1.
		return Mathf.Max(0.0f, (audio.clip.length - audio.time) * Time.timeScale);
	}

	public void Stop(float nFadeOutTime) {
		FadeOut(nFadeOutTime);
	}

	protected IEnumerator WaitUntilFinished(float nWait, bool bForce) {
		yield return new WaitForSeconds(nWait);
		playing = false;
		eventSoundFinished.Dispatch(new SoundFinishEvent(bForce));
	}

	protected void FadeIn(float nFadeInTime) {
		if (playing) {
			float nRemaining = GetTimeRemaining();
			nFadeInTime = Mathf.Min(nFadeInTime, nRemaining);
			// Cancels any running fade or pending finish wait before new ones are scheduled.
			StopAllCoroutines();
			StartCoroutine(JobFadeTo(volumeFade, nFadeInTime));

			// Looping sources get no finish event until Stop is called.
			if (!audio.loop) {
				StartCoroutine(WaitUntilFinished(nRemaining, false));
			}
		}
	}

	protected void FadeOut(float nFadeOutTime) {
		if (playing) {
			nFadeOutTime = Mathf.Min(nFadeOutTime, GetTimeRemaining());
			StopAllCoroutines();
			StartCoroutine(JobFadeTo(0.0f, nFadeOutTime));
			// Finishes as forced, so a sequencer will not start another loop.
			StartCoroutine(WaitUntilFinished(nFadeOutTime, true));
		}
	}

	protected IEnumerator JobFadeTo(float nVolume, float nTime) {
		float nTimeStart = Time.time;
		float nTimeDelta = 0.0f;

		float nVolumeStart = audio.volume;
		float nVolumeDelta = nVolume - nVolumeStart;
		float nPrevVolume = volumeActive;

		// With nTime 0 the loop is skipped and the target volume is set at once.
		while(nTimeDelta < nTime) {
			volumeActive = nVolumeStart + (nVolumeDelta * (nTimeDelta / nTime));
			if (nPrevVolume != volumeActive) {
				nPrevVolume = volumeActive;
				UpdateVolume();
			}

			yield return new WaitForFixedUpdate();
			nTimeDelta = Time.time - nTimeStart;
		}

		volumeActive = nVolume;
		UpdateVolume();
	}
	
	public void UpdateVolume() {
		float nVolume = volume * volumeActive;
		// Squared, so volume 1 and volumeActive 0.5 give an AudioSource volume of 0.25.
		audio.volume = nVolume * nVolume;
	}
	
}


[System.Serializable]
public class SoundDef: MonoBehaviour {
	
	/// <summary>
	/// 0 means no limit on simultaneous sources.
	/// </summary>
	public int playMax;
	protected List<SoundSource> soundSourceList;

	public float volume = 1.0f;
	public float pitch = 1.0f;

	public float playIntermission = 0.2f;
	/// <summary>
	/// Starting at -1 lets the first Play pass the intermission check.
	/// </summary>
	protected float playLastTime = -1.0f;
		
    protected static OlPoolData<GameObject> gopool = new OlPoolData<GameObject>();

	protected virtual void Awake() {
		soundSourceList = new List<SoundSource>();
	}

	protected SoundDef GetParentSoundDef() {
		return (transform.parent != null) ? transform.parent.GetComponent<SoundDef>() : null;
	}
	
	public float GetVolume() {
		SoundDef kParentDef = GetParentSoundDef();
		// Multiplies up the parent chain, so 0.5 under a parent of 0.8 gives 0.4.
		return volume * ((kParentDef != null) ? kParentDef.GetVolume() : 1.0f);
	}
	
	public float GetPitch() {
		SoundDef kParentDef = GetParentSoundDef();
		return pitch * ((kParentDef != null) ? kParentDef.GetPitch() : 1.0f);
	}

	/// <summary>
	/// Returns null when the playMax cap or the playIntermission throttle blocks the play.
	/// </summary>
	public SoundSource Play(SoundMgr.Category eCategory, GameObject kAttach, float nFadeInTime, float nDelay) {
		SoundSource kPlayer = null;
		if ((playMax == 0) || (soundSourceList.Count < playMax)) {
			if (playIntermission < (Time.time - playLastTime)) {
				kPlayer = CreateSoundSource(eCategory, kAttach);
				playLastTime = Time.time;

				if (nDelay > 0.0f) {
					StartCoroutine(JobPulse(kPlayer, false, nFadeInTime, nDelay));
				}
				else {
					Pulse(kPlayer, false, nFadeInTime);
				}
			}
		}

		return kPlayer;
	}
	
	protected IEnumerator JobPulse(SoundSource kSoundSource, bool bLoop, float nFadeInTime, float nDelay) {
		yield return new WaitForSeconds(nDelay);
		Pulse(kSoundSource, bLoop, nFadeInTime);
	}
	
	public virtual void Pulse(SoundSource kSoundSource, bool bLoop, float nFadeInTime) {
		// Music starts directly. Other categories go through the SoundMgr queue.
		if (kSoundSource.category == SoundMgr.Category.music) {
			kSoundSource.Perform(false);
		}
		else {
			Mgr<SoundMgr>.inst.QueueSound(kSoundSource);
		}
	}
	
	public void UpdateAllVolume(SoundMgr.Category eCategory) {
		foreach(SoundSource kSoundSource in soundSourceList) {
			if (kSoundSource.category == eCategory) {
				kSoundSource.UpdateVolume();
			}
		}
	}
	
	public bool pause {
		set {
			foreach(SoundSource kSoundSource in soundSourceList) {
				kSoundSource.pause = value;
			}
		}
	}

	protected SoundSource CreateSoundSource(SoundMgr.Category eCategory, GameObject kAttach) {
		GameObject kGameObject = gopool.Acquire();
		SoundSource kSoundSource = kGameObject.GetComponent<SoundSource>();
		// A pooled object without a SoundSource is new: it is kept across scene loads and given
		// the component. A reused one is Reset.
		if (kSoundSource == null) {
			DontDestroyOnLoad(kGameObject);
			kSoundSource = kGameObject.AddComponent<SoundSource>();
		}
		else {
			kSoundSource.Reset();
		}
		if ((kAttach == null) && (Mgr<SoundMgr>.inst.currentListenerObject != null)) {
			kAttach = Mgr<SoundMgr>.inst.currentListenerObject;
		}

		if (kAttach != null) {
			kGameObject.transform.parent = kAttach.transform;
		}
		
		kGameObject.transform.localPosition = Vector3.zero;
		kGameObject.transform.localRotation = Quaternion.identity;
		kGameObject.transform.localScale = Vector3.one;
		kGameObject.name = "SoundSource_" + name;

		kSoundSource.soundDef = this;
		kSoundSource.category = eCategory;

		// The matching unsubscribe is in DestroySoundSource, and it must stay there so handlers do
		// not pile up on pooled objects.
		kSoundSource.eventSoundFinished[EventQueuePriority.LOW] += OnSoundFinished;

		// category and soundDef are set before this call, so overrides can read them.
		OnInitSoundSource(kSoundSource);
		
		soundSourceList.Add(kSoundSource);
		Mgr<SoundMgr>.inst.eventAudioCreated.Dispatch();

		return kSoundSource;
	}

	public virtual void OnInitSoundSource(SoundSource kSoundSource) {
	}

	public bool DestroySoundSource(SoundSource kSoundSource, bool bForce) {
		bool bDestroyed = false;
		// Persistent sources are released only when forced.
		if (!kSoundSource.persistent || bForce) {
			// Reparents away from the attach object so the pooled object is not destroyed along
			// with it.
			kSoundSource.gameObject.transform.parent = (Mgr<SoundMgr>.inst.currentListenerObject ? Mgr<SoundMgr>.inst.currentListenerObject.transform : null);
			kSoundSource.eventSoundFinished[EventQueuePriority.LOW] -= OnSoundFinished;
			soundSourceList.Remove(kSoundSource);
			Mgr<SoundMgr>.inst.eventAudioDestroyed.Dispatch();
			kSoundSource.audio.clip = null;
			gopool.Release(kSoundSource.gameObject);
			bDestroyed = true;
		}

		return bDestroyed;
	}

	protected virtual void OnSoundFinished(EventData kEvent) {
		DestroySoundSource((SoundSource)kEvent.target, false);
	}
	
	public void GetActiveSounds(List<SoundSource> kSoundList) {
		kSoundList.AddRange(soundSourceList);
	}
	
}

}
