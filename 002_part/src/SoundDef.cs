/*
 * Defines one playable sound and manages the SoundSource objects created from it. Play enforces a
 * cap on concurrent sources and a minimum gap between plays. It takes a GameObject from a pool
 * shared by all SoundDefs and attaches it to a target or the current listener. Music then performs
 * at once, while other categories are queued with SoundMgr. When a source reports that it has
 * finished, DestroySoundSource unhooks it, drops it from the active list and returns its object to
 * the pool, unless the source is persistent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SoundDef : MonoBehaviour
{
	[System.NonSerialized] protected static OlPoolData<GameObject> gopool = new OlPoolData<GameObject>();

	public float volume;
	public float pitch;
	public int playMax;
	public float playIntermission;

	protected float playLastTime;
	protected List<SoundSource> soundSourceList;

	public SoundDef()
	{
		volume = 1;
		pitch = 1;
		playIntermission = 0.2f;
		playLastTime = -1;
	}

	protected virtual void Awake()
	{
		soundSourceList = new List<SoundSource>();
	}

	protected virtual SoundDef GetParentSoundDef()
	{
		return transform.parent != null ? transform.parent.GetComponent<SoundDef>() : null;
	}

	public virtual float GetVolume()
	{
		SoundDef soundDef = GetParentSoundDef();
		// Multiplies up the parent chain: a volume of 0.5 under a parent at 0.8 with no further
		// parent gives 0.4.
		return volume * (soundDef == null ? 1 : soundDef.GetVolume());
	}

	public virtual float GetPitch()
	{
		SoundDef soundDef = GetParentSoundDef();
		return pitch * (soundDef == null ? 1 : soundDef.GetPitch());
	}

	public virtual SoundSource Play(SoundMgr.Category eCategory, GameObject kAttach, float nFadeInTime, float nDelay)
	{
		SoundSource kSoundSource = null;
		// A playMax of zero means there is no cap.
		if (playMax == 0 || soundSourceList.Count < playMax)
		{
			// Plays closer together than playIntermission are dropped and return null. With the
			// default of 0.2, a request at 1.1 s after a play at 1.0 s is refused. playLastTime
			// starts at -1, so the first request passes.
			if (Time.time - playLastTime > playIntermission)
			{
				kSoundSource = CreateSoundSource(eCategory, kAttach);

				playLastTime = Time.time;
				if (nDelay > 0)
					StartCoroutine(JobPulse(kSoundSource, false, nFadeInTime, nDelay));
				else
					Pulse(kSoundSource, false, nFadeInTime);
			}
		}

		return kSoundSource;
	}

	protected virtual IEnumerator JobPulse(SoundSource kSoundSource, bool bLoop, float nFadeInTime, float nDelay)
	{
		yield return new WaitForSeconds(nDelay);
		Pulse(kSoundSource, bLoop, nFadeInTime);
	}

	public virtual void Pulse(SoundSource kSoundSource, bool bLoop, float nFadeInTime)
	{
		if (kSoundSource.category == SoundMgr.Category.music)
			kSoundSource.Perform(false);
		else
			Mgr<SoundMgr>.inst.QueueSound(kSoundSource);
	}

	public virtual void UpdateAllVolume(SoundMgr.Category eCategory)
	{
		foreach (SoundSource kSoundSource in soundSourceList)
		{
			if (kSoundSource.category == eCategory)
				kSoundSource.UpdateVolume();
		}
	}

	public virtual bool pause
	{
		set
		{
			foreach (SoundSource kSoundSource in soundSourceList)
			{
				kSoundSource.pause = value;
			}
		}
	}

	protected virtual SoundSource CreateSoundSource(SoundMgr.Category eCategory, GameObject kAttach)
	{
		GameObject go = gopool.Acquire();

		SoundSource kSoundSource = go.GetComponent<SoundSource>();

		// A fresh pool object has no SoundSource yet, so it is kept across scene loads and given
		// one; a reused object is reset instead.
		if (kSoundSource == null)
		{
			DontDestroyOnLoad(go);

			kSoundSource = go.AddComponent<SoundSource>();
		}
		else
			kSoundSource.Reset();

		if (kAttach == null && Mgr<SoundMgr>.inst.currentListenerObject != null)
			kAttach = Mgr<SoundMgr>.inst.currentListenerObject;

		if (kAttach != null)
			go.transform.parent = kAttach.transform;

		// Resetting the local transform places the source exactly at its attach point.
		go.transform.localPosition = Vector3.zero;
		go.transform.localRotation = Quaternion.identity;
		go.transform.localScale = Vector3.one;
		go.name = "SoundSource_" + name;

		kSoundSource.soundDef = this;
		kSoundSource.category = eCategory;
		kSoundSource.eventSoundFinished[500] += new DordaZo.EventDelegate(OnSoundFinished);
		OnInitSoundSource(kSoundSource);

		soundSourceList.Add(kSoundSource);

		Mgr<SoundMgr>.inst.eventAudioCreated.Dispatch();

		return kSoundSource;
	}
	public virtual void OnInitSoundSource(SoundSource kSoundSource) { }
	public virtual bool DestroySoundSource(SoundSource kSoundSource, bool bForce)
	{
		bool bDestroyed = false;

		// Persistent sources survive natural completion and are released only when bForce is set.
		if (!kSoundSource.persistent || bForce)
		{
			kSoundSource.gameObject.transform.parent = Mgr<SoundMgr>.inst.currentListenerObject ? Mgr<SoundMgr>.inst.currentListenerObject.transform : null;
			// A newly created delegate removes the earlier subscription, because delegates compare
			// equal by target and method.
			kSoundSource.eventSoundFinished[500] -= new DordaZo.EventDelegate(OnSoundFinished);
			soundSourceList.Remove(kSoundSource);

			Mgr<SoundMgr>.inst.eventAudioDestroyed.Dispatch();

			kSoundSource.audio.clip = null;	// inst cloning forces non-null assumption in Unity ver 3.4 and up
			gopool.Release(kSoundSource.gameObject);

			bDestroyed = true;
		}

		return bDestroyed;
	}

	protected virtual void OnSoundFinished(EventData kEvent) { DestroySoundSource(kEvent.target as SoundSource, false); }

	public virtual void GetActiveSounds(List<SoundSource> kSoundList)
	{
		kSoundList.AddRange(soundSourceList);
	}
}
