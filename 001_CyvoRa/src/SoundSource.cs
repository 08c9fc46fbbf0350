/*
 * Plays one clip on the attached AudioSource, with fades, pause handling and a finish event. Play
 * only prepares the clip at zero volume; Perform starts the fade-in and the playback. Fades and
 * the finish wait run as coroutines on this object, and each new fade cancels the earlier ones.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using DordaZo;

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
	
	/// <summary>
	/// True while the AudioSource is held still, so it starts true: the first UpdatePlayState
	/// without a pause is the one that calls Play.
	/// </summary>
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
	/// Leaves the clip silent and not yet started; nothing sounds until Perform.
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

	/// <summary>
	/// Acts only on a change of state, so setting pause or ignorePause again does not restart or
	/// re-pause the clip.
	/// </summary>
	protected void UpdatePlayState() {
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
		// Scaled by Time.timeScale: a 3 s clip at time 1 with timeScale 1 leaves 2 s.
		return Mathf.Max(0.0f, (audio.clip.length - audio.time) * Time.timeScale);
	}

	public void Stop(float nFadeOutTime) {
		FadeOut(nFadeOutTime);
	}

	/// <summary>
	/// bForce is true when FadeOut stopped the sound, and false when a clip that does not loop ran
	/// out after FadeIn.
	/// </summary>
	protected IEnumerator WaitUntilFinished(float nWait, bool bForce) {
		yield return new WaitForSeconds(nWait);
		playing = false;
		eventSoundFinished.Dispatch(new SoundFinishEvent(bForce));
	}

	protected void FadeIn(float nFadeInTime) {
		if (playing) {
			float nRemaining = GetTimeRemaining();
			nFadeInTime = Mathf.Min(nFadeInTime, nRemaining);
			StopAllCoroutines();
			StartCoroutine(JobFadeTo(volumeFade, nFadeInTime));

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
			// The finish event comes as soon as the fade-out ends, without waiting for the clip's
			// end.
			StartCoroutine(WaitUntilFinished(nFadeOutTime, true));
		}
	}

	protected IEnumerator JobFadeTo(float nVolume, float nTime) {
		float nTimeStart = Time.time;
		float nTimeDelta = 0.0f;

		float nVolumeStart = audio.volume;
		float nVolumeDelta = nVolume - nVolumeStart;
		float nPrevVolume = volumeActive;

		// Linear from the current AudioSource volume, and a zero time skips the loop. Example:
		// from 0 to 1 over 2 s, with 1 s elapsed, gives volumeActive 0.5.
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
		float nVolume = volume * volumeActive * Mgr<SoundMgr>.inst.GetWorkingVolume(category);
		// Squared, so volume 1, volumeActive 0.5 and working volume 1 give an AudioSource volume of 0.25.
		audio.volume = nVolume * nVolume;
	}
	
}
