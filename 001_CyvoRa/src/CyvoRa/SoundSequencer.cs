/*
 * Plays one child SoundDef per pulse on a single SoundSource, choosing the child sequentially or
 * randomly, and repeats for a set number of loops with a random pause between them. Start gathers
 * direct children, OnInitSoundSource stores per-source state under this object's name, and
 * OnSoundFinished keeps the source alive and schedules Intermission, which pulses again.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace CyvoRa {

[System.Serializable]
public class SoundSequencer: SoundDef {

	public enum Pattern {
		RandomEveryLoop,
		RandomFirstLoop,
		SequentialEveryLoop,
		SequentialFirstLoop,
	}

	public float loopIntermissionMin;
	public float loopIntermissionMax;
	public Pattern pattern;

	public int loops = 1;

	protected List<SoundDef> soundDefList;

	/// <summary>
	/// Shared by all sources of this sequencer, unlike the per-source index in
	/// SoundSequenceInstance.
	/// </summary>
	protected int lastIndex = -1;

	protected void OnDrawGizmos() {
		GizmoUtils2.DrawIcon("SoundSequencer", transform.position);
		GizmoUtils2.DrawText(name, transform.position, new Vector3(0.0f, -24.0f, -1.0f));
	}

	protected override void Awake() {
		base.Awake();
		soundDefList = new List<SoundDef>();
	}

	protected void Start() {
		foreach(Transform kTransform in transform) {
			SoundDef kSoundDef = kTransform.GetComponent<SoundDef>();
			if (kSoundDef != null) {
				soundDefList.Add(kSoundDef);
			}
		}

		lastIndex = GetRandomNext(lastIndex);
	}

	public override void OnInitSoundSource(SoundSource kSoundSource) {
		kSoundSource.data[name] = new SoundSequenceInstance();

		foreach(SoundDef kSoundDef in soundDefList) {
			kSoundDef.OnInitSoundSource(kSoundSource);
		}
	}

	public override void Pulse(SoundSource kSoundSource, bool bLoop, float nFadeInTime) {
		SoundSequenceInstance kSequenceInstance = (SoundSequenceInstance)kSoundSource.data[name];

		int nNextIndex = 0;

		// FirstLoop patterns choose only on a source's first pulse, when its stored index is -1,
		// then replay that child.
		if (soundDefList.Count > 1) {
			switch(pattern) {
				case Pattern.SequentialEveryLoop:	nNextIndex = OlMathUtils.WrapInt(lastIndex + 1, soundDefList.Count); break;
				case Pattern.SequentialFirstLoop:	nNextIndex = (kSequenceInstance.lastIndex == -1) ? OlMathUtils.WrapInt(lastIndex + 1, soundDefList.Count) : kSequenceInstance.lastIndex; break;
				case Pattern.RandomEveryLoop:		nNextIndex = GetRandomNext(lastIndex); break;
				case Pattern.RandomFirstLoop:		nNextIndex = (kSequenceInstance.lastIndex == -1) ? GetRandomNext(lastIndex) : kSequenceInstance.lastIndex; break;
			}
		}

		lastIndex = nNextIndex;
		kSequenceInstance.lastIndex = nNextIndex;
		kSequenceInstance.loopCount++;

		// The child is asked to loop by itself only for endless loops with no pause.
		soundDefList[nNextIndex].Pulse(kSoundSource, (loops == 0) && (loopIntermissionMin == 0.0f) && (loopIntermissionMax == 0.0f), nFadeInTime);
	}

	protected int GetRandomNext(int nPrevIndex) {
		int nNextIndex = 0;

		nNextIndex = OlMathUtils.RandomInt(soundDefList.Count);
		// Rerolls until the pick differs from the previous one, so a random pattern never repeats
		// a child twice in a row.
		while(nPrevIndex == nNextIndex) {
			nNextIndex = OlMathUtils.RandomInt(soundDefList.Count);
		}

		return nNextIndex;
	}

	protected override void OnSoundFinished(EventData kEvent) {
		SoundFinishEvent kSoundFinishedEvent = kEvent as SoundFinishEvent;
		SoundSource kSoundSource = (SoundSource)kEvent.target;

		SoundSequenceInstance kSequenceInstance = (SoundSequenceInstance)kSoundSource.data[name];
		
		if (!kSoundFinishedEvent.force) {
			// With loops 3, finishes after counts 1 and 2 restart it and the finish at 3 releases
			// it, giving three plays; loops 0 repeats until forced.
			if ((loops == 0) || (kSequenceInstance.loopCount < loops)) {
				StartCoroutine(Intermission(kSoundSource, OlMathUtils.RandomRangeFloat(loopIntermissionMin, loopIntermissionMax)));
				kEvent.stop = true;
				return;
			}
		}
		
		base.OnSoundFinished(kEvent);
	}

	protected IEnumerator Intermission(SoundSource kSoundSource, float nWait) {
		yield return new WaitForSeconds(nWait);
		Pulse(kSoundSource, false, 0.0f);
	}

}
}
