/*
 * Plays sounds defined by a component, handing out pooled GameObjects carrying a SoundSource and
 * returning them when the sound finishes. Play gates requests by a concurrency cap and a minimum
 * gap, CreateSoundSource builds and registers the source, and Pulse either starts music directly
 * or queues the sound with SoundMgr. Volume and pitch multiply up through parent SoundDefs in the
 * hierarchy. Subclasses hook per-source setup through OnInitSoundSource and replace Pulse and
 * OnSoundFinished to change playback and release.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using DordaZo;


namespace CyvoRa {



[System.Serializable]
public class SoundDef: MonoBehaviour {
	
	/// <summary>
	/// Zero means no cap on simultaneous sources from this definition.
	/// </summary>
	public int playMax;
	protected List<SoundSource> soundSourceList;

	public float volume = 1.0f;
	public float pitch = 1.0f;

	public float playIntermission = 0.2f;
	protected float playLastTime = -1.0f;
		
    /// <summary>
    /// Static, so every SoundDef draws from and releases into one shared pool.
    /// </summary>
    protected static OlPoolData<GameObject> gopool = new OlPoolData<GameObject>();

	protected virtual void Awake() {
		soundSourceList = new List<SoundSource>();
	}

	protected SoundDef GetParentSoundDef() {
		return (transform.parent != null) ? transform.parent.GetComponent<SoundDef>() : null;
	}
	
	/// <summary>
	/// Multiplies by every ancestor SoundDef: volume 0.5 under a parent at 0.8 gives 0.4.
	/// </summary>
	public float GetVolume() {
		SoundDef kParentDef = GetParentSoundDef();
		return volume * ((kParentDef != null) ? kParentDef.GetVolume() : 1.0f);
	}
	
	public float GetPitch() {
		SoundDef kParentDef = GetParentSoundDef();
		return pitch * ((kParentDef != null) ? kParentDef.GetPitch() : 1.0f);
	}

	public SoundSource Play(SoundMgr.Category eCategory, GameObject kAttach, float nFadeInTime, float nDelay) {
		SoundSource kPlayer = null;
		// Returns null when the cap is reached or the last play was within playIntermission
		// seconds; playLastTime starting at -1 lets the first call through.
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
		if (kSoundSource == null) {
			// Only freshly created objects reach this branch, so each pooled object is marked to
			// survive scene loads once; reused ones are Reset instead.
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

		// Must be removed again in DestroySoundSource before pooling, or a reused object would
		// call back this definition too.
		kSoundSource.eventSoundFinished[EventQueuePriority.LOW] += OnSoundFinished;

		OnInitSoundSource(kSoundSource);
		
		soundSourceList.Add(kSoundSource);
		Mgr<SoundMgr>.inst.eventAudioCreated.Dispatch();

		return kSoundSource;
	}

	public virtual void OnInitSoundSource(SoundSource kSoundSource) {
	}

	public bool DestroySoundSource(SoundSource kSoundSource, bool bForce) {
		bool bDestroyed = false;
		// Persistent sources are kept unless forced, and the return value tells the caller whether
		// the source went back to the pool.
		if (!kSoundSource.persistent || bForce) {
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
