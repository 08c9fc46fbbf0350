/*
 * Drives a legacy Animation component through numbered layers, where each layer's cycle type
 * decides the wrap mode and how queued requests replace one another. PlayLayer appends a LayerAnim
 * carrying a per-layer marker and sets a dirty flag, and the next Update walks every layer to fade
 * the head entry in and drop or fade out the rest. ModeState records, keyed by AnimationState,
 * hold each clip's Inactive/Active/Stopping mode and the marker of the request that last activated
 * it. Coroutines and stops from an older request are ignored once a newer one owns the clip.
 * SetLayerCount must run before any layer call, and SetRigCount before any rig call.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using CyvoRa;

//////////////////////////////////////////////////////////////////////
//***	AnimationHandler
//////////

[Serializable]
public class AnimationHandler : MonoBehaviour
{
	#region definition of Class
	/// <summary>
	/// Sets per layer how PlayLayer picks the wrap mode and how the request list is updated. Pulse,
	/// Queue and Override play once, Loop and BlendLoop loop, and Clamp holds the last frame. Queue
	/// plays requests in order, Pulse drops requests made while the head plays, and the other four
	/// keep only the newest.
	/// </summary>
	[Serializable]
	public enum CycleType
	{
		Pulse = 0,
		Queue,
		Override,
		Loop,
		BlendLoop,
		Clamp,
	}

	[Serializable]
	public enum AnimMode
	{
		Inactive = 0,
		Active,
		Stopping,
	}

	/// <summary>
	/// One play request on a layer; marker is the layer's sequence number at request time, compared
	/// with ModeState.marker to tell whether this request currently owns the clip.
	/// </summary>
	[Serializable]
	public class LayerAnim
	{
		public AnimationState	anim;
		public int				marker;
		public float			blendtime;


		public LayerAnim(AnimationState kAnim, int nMarker, float nBlendTime)
		{
			anim = kAnim;
			marker = nMarker;
			blendtime = nBlendTime;
		}
	}


	/// <summary>
	/// animlist is ordered oldest first, and index 0 is the entry playing or about to play;
	/// nextmarker only grows, so newer requests always carry larger markers.
	/// </summary>
	[Serializable]
	public class LayerProps
	{
		public CycleType		cycletype;
		public List<LayerAnim>	animlist;
		public int				nextmarker;
		public float			blendtime;


		public LayerProps()
		{
			cycletype = CycleType.Pulse;
			animlist = new List<LayerAnim>();
			blendtime = DEFAULT_ANIMATION_BLEND_TIME;
		}
	}

	/// <summary>
	/// Per-clip events: begin when FadeIn activates the clip, end when FadeOut starts stopping it,
	/// lapse once per clip length while a continuous clip stays active.
	/// </summary>
	[Serializable]
	public class AnimEvents
	{
		public DordaZo.EventAgent	eventBegin;
		public DordaZo.EventAgent	eventEnd;
		public DordaZo.EventAgent	eventLapse;


		public AnimEvents()
		{
			eventBegin = new DordaZo.EventAgent(this);
			eventEnd = new DordaZo.EventAgent(this);
			eventLapse = new DordaZo.EventAgent(this);
		}
	}


	/// <summary>
	/// mixlist remembers transforms passed to AddMixingTransform so RemoveAllBlendTransforms can
	/// undo them; marker is the LayerAnim marker that last made the clip Active.
	/// </summary>
	[Serializable]
	public class ModeState : AnimEvents
	{
		public List<Transform>		mixlist;
		public AnimMode				current;
		public int					marker;


		public ModeState()
		{
			mixlist = new List<Transform>();
			current = AnimMode.Inactive;
		}
	}
	#endregion

	#region Variables
	/// <summary>
	/// Read only by the LayerProps constructor, so a change affects layers created afterwards.
	/// </summary>
	[NonSerialized]
	public static float DEFAULT_ANIMATION_BLEND_TIME = 0.1f;
	protected AnimRigList[]	rigarray;
	protected LayerProps[]	layerarray;
	protected Dictionary<AnimationState,ModeState>	animmodedict;
	/// <summary>
	/// Set whenever a list or mode changes, so Update reconciles all layers once per frame however
	/// many changes happened.
	/// </summary>
	protected bool			dirty;
	#endregion


	#region Functions of Base
	/// <summary>
	/// The dictionary is created here, so an override that skips base.Awake leaves every state
	/// lookup failing.
	/// </summary>
	protected virtual void Awake()
	{
		animmodedict = new Dictionary<AnimationState,ModeState>();
		dirty = false;
	}

	protected virtual void Start()
	{
	}

	protected virtual void OnDestroy()
	{
	}

	protected virtual void Update()
	{
		if (dirty)
		{
			UpdatePlayStateForAllLayers();
			dirty = false;
		}
	}
	#endregion


	#region Layer Functions
	/// <summary>
	/// Replaces all layers and drops queued requests, but the ModeState dictionary is kept, so a
	/// clip left Active stays Active.
	/// </summary>
	protected virtual void SetLayerCount(int nCount)
	{
		layerarray = new LayerProps[nCount];
		for (int i=0; i<nCount; i++)
			layerarray[i] = new LayerProps();
	}

	protected virtual void SetLayerCycle(int nLayer, CycleType eCycleType)
	{
		layerarray[nLayer].cycletype = eCycleType;
	}

	protected virtual void SetLayerBlendTime(int nLayer, float nBlendTime)
	{
		layerarray[nLayer].blendtime = nBlendTime;
	}

	public virtual bool IsLayerBlendLoop(int nLayer)
	{
		var type = layerarray[nLayer].cycletype;
		return type == CycleType.BlendLoop;
	}

	/// <summary>
	/// For these types FadeIn starts the lapse coroutine instead of the timed fade-out, and FadeOut
	/// blends over the plain blend time.
	/// </summary>
	public virtual bool IsLayerContinous(int nLayer)
	{
		var type = layerarray[nLayer].cycletype;
		return (type == CycleType.Loop || type == CycleType.BlendLoop || type == CycleType.Clamp);
	}

	/// <summary>
	/// Every animlist entry got its ModeState through SafeGetModeState in PlayLayer, so the plain
	/// lookup below finds it.
	/// </summary>
	protected virtual string GetLayerInfo(int nLayer)
	{
		var szResult = string.Empty;
		var layeritem = layerarray[nLayer];

		szResult += "layer: " + nLayer + "\n";
		szResult += "cycletype: " + layeritem.cycletype + "\n";
		szResult += "nextmarker: " + layeritem.nextmarker + "\n";

		for (var i=0; i<layeritem.animlist.Count; i++)
		{
			var animitem = layeritem.animlist[i];
			var modestate = GetModeState(animitem.anim);
			szResult += i+")\tanim: " + animitem.anim.name + "\n";
			szResult += "\tanim marker: " + animitem.marker + "\n";
			szResult += "\t\tmode: " + modestate.current + "\n";
			szResult += "\t\tmode marker: " + modestate.marker + "\n";
		}

		return szResult;
	}
	#endregion


	#region state
	/// <summary>
	/// Creates the state on demand so listeners can subscribe before the clip is first played.
	/// </summary>
	public virtual AnimEvents GetAnimEvents(string strAnim)	{ return SafeGetModeState(animation[strAnim]); }
	protected virtual ModeState SafeGetModeState(AnimationState kAnim)
	{
		if (!animmodedict.ContainsKey(kAnim))
			animmodedict.Add(kAnim, new ModeState());
		return animmodedict[kAnim];
	}

	/// <summary>
	/// Throws KeyNotFoundException for a clip that never got a state; called here only with clips
	/// that went through PlayLayer.
	/// </summary>
	protected virtual ModeState GetModeState(AnimationState kAnim) { return animmodedict[kAnim]; }
	#endregion


	#region layer api
	/// <summary>
	/// Only entries still in the list count, so after StopLayer clears the list the result drops to
	/// zero while clips are still blending out.
	/// </summary>
	public virtual float GetLayerWeight(int nLayer)
	{
		var nResult = 0.0f;

		foreach (LayerAnim layeranim in layerarray[nLayer].animlist)
		{
			if (layeranim.anim.enabled)
				nResult += layeranim.anim.weight;
		}

		return nResult;
	}


	public virtual AnimationState PlayLayer(int nLayer, string[] kAnimList)
	{ return PlayLayer(nLayer, ArrayUtils.RandomItem(kAnimList)); }

	public virtual AnimationState PlayLayer(int nLayer, string strAnim)
	{
		var kAnim = animation[strAnim];
		if (kAnim != null)
		{
			var modestate = SafeGetModeState(kAnim);
			// An Active clip is not queued again, so repeat calls while it plays are ignored; a
			// Stopping clip may be requested again and gets a fresh marker.
			if (modestate.current == AnimMode.Stopping || modestate.current == AnimMode.Inactive)
			{
				var layeritem = layerarray[nLayer];

				// FadeIn and FadeOut read the cycle type back through anim.layer, so it must be
				// set before the request is queued.
				kAnim.layer = nLayer;

				switch (layeritem.cycletype)
				{
					case CycleType.Pulse:
					case CycleType.Queue:
					case CycleType.Override:
						kAnim.wrapMode = WrapMode.Once;
						// Pre-increment: with nextmarker at 0 the first request gets marker 1 and
						// the next gets 2.
						layeritem.animlist.Add(new LayerAnim(kAnim, ++layeritem.nextmarker, layeritem.blendtime));
						break;

					case CycleType.Loop:
					case CycleType.BlendLoop:
						kAnim.wrapMode = WrapMode.Loop;
						layeritem.animlist.Add(new LayerAnim(kAnim, ++layeritem.nextmarker, layeritem.blendtime));
						break;

					case CycleType.Clamp:
						kAnim.wrapMode = WrapMode.ClampForever;
						layeritem.animlist.Add(new LayerAnim(kAnim, ++layeritem.nextmarker, layeritem.blendtime));
						break;
				}
				// Nothing plays yet; the next Update fades the request in.
				dirty = true;
			}
		}
		else
			DebugInternal.LogError("AnimationHandler.PlayLayer: null anim = " + strAnim);

		return kAnim;
	}

	/// <summary>
	/// A Stopping clip counts as not playing even while it is still blending out.
	/// </summary>
	public virtual bool IsPlaying(string strAnim)
	{
		var bResult = false;
		var kAnim = animation[strAnim];

		if (kAnim != null)
		{
			var modestate = SafeGetModeState(kAnim);
			if (modestate.current == AnimMode.Active)
				bResult = true;
		}

		return bResult;
	}

	/// <summary>
	/// A time of -1 makes FadeOut stop each owned clip at once and inactivate it without a blend.
	/// </summary>
	public virtual void StopAllLayers()
	{
		for (var i=0; i<layerarray.Length; i++)
			StopLayerImpl(i, -1.0f);
	}

	public virtual void StopAllLayersAbove(int nLayerAndAbove)
	{
		for (var i=nLayerAndAbove; i<layerarray.Length; i++)
			StopLayerImpl(i, -1.0f);
	}

	/// <summary>
	/// A time of 0 lets FadeOut choose the blend time itself.
	/// </summary>
	public virtual void StopLayer(int nLayer)					{ StopLayerImpl(nLayer, 0.0f); }
	public virtual void StopLayer(int nLayer, float nTime)		{ StopLayerImpl(nLayer, nTime); }
	/// <summary>
	/// The list is cleared before fading because FadeOut sets dirty, and the next Update must find
	/// nothing to fade back in; the copy keeps the removed entries for FadeOut.
	/// </summary>
	protected virtual void StopLayerImpl(int nLayer, float nTime)
	{
		var layeritem = layerarray[nLayer];
		if (layeritem.animlist.Count > 0)
		{
			var cloneitem = new List<LayerAnim>(layeritem.animlist);
			layeritem.animlist.Clear();
			foreach (LayerAnim cloneanim in cloneitem)
				FadeOut(cloneanim, nTime);
		}
	}
	#endregion


	#region instance api
	/// <summary>
	/// Each call appends to mixlist, even for a rig already listed, and RemoveAllBlendTransforms
	/// later removes every listed entry.
	/// </summary>
	public virtual void BlendTransform(string strAnim, Transform kRig, bool bIncludeChildren)
	{
		var kAnim = animation[strAnim];
		if (kAnim != null)
		{
			var modestate = SafeGetModeState(kAnim);
			modestate.mixlist.Add(kRig);
			kAnim.AddMixingTransform(kRig, bIncludeChildren);
		}
		else
			DebugInternal.LogError("AnimationHandler.BlendTransform: null anim = " + strAnim);
	}

	public virtual void RemoveAllBlendTransforms(string strAnim)
	{
		var kAnim = animation[strAnim];
		if (kAnim != null)
		{
			var modestate = SafeGetModeState(kAnim);
			foreach (Transform tfbone in modestate.mixlist)
				kAnim.RemoveMixingTransform(tfbone);
			modestate.mixlist.Clear();
		}
	}

	public virtual void AnimationSpeed(string strAnim, float nSpeed)
	{
		var kAnim = animation[strAnim];
		if (kAnim != null)
			kAnim.speed = nSpeed;
		else
			DebugInternal.LogError("AnimationHandler.AnimationSpeed: null anim = " + strAnim);
	}

	public virtual void AnimationSpeed(string[] kAnimList, float nSpeed)
	{
		foreach (string strAnim in kAnimList)
			AnimationSpeed(strAnim, nSpeed);
	}

	/// <summary>
	/// Sets the play time uniformly between 0 and the clip length; a null state is ignored.
	/// </summary>
	public virtual void Randomize(AnimationState kAnim)
	{
		if (kAnim != null)
			kAnim.time = UnityEngine.Random.Range(0.0f, kAnim.length);
	}

	/// <summary>
	/// Loop, BlendLoop and Clamp share the override handling and differ only in wrap mode and in
	/// how FadeIn and FadeOut blend.
	/// </summary>
	protected virtual void UpdatePlayStateForAllLayers()
	{
		for (int i=0; i<layerarray.Length; i++)
		{
			var type = layerarray[i].cycletype;
			if (type == CycleType.Pulse)
				UpdatePulseLayer(layerarray[i].animlist);
			else if (type == CycleType.Queue)
				UpdateQueueLayer(layerarray[i].animlist);
			else if (type == CycleType.Override || type == CycleType.Loop || type == CycleType.BlendLoop || type == CycleType.Clamp)
				UpdateOverrideLayer(layerarray[i].animlist);
		}
	}

	/// <summary>
	/// Everything behind the head is dropped after queue handling: [A,B,C] with A playing becomes
	/// [A], and B and C never play.
	/// </summary>
	protected virtual void UpdatePulseLayer(List<LayerAnim> kAnimList)
	{
		UpdateQueueLayer(kAnimList);

		for (var i=kAnimList.Count-1; i>=1; i--)
			kAnimList.RemoveAt(i);
	}

	/// <summary>
	/// At most one finished head is removed per call, and the FadeOut that ends each clip sets
	/// dirty again, so the queue advances one step per finished clip.
	/// </summary>
	protected virtual void UpdateQueueLayer(List<LayerAnim> kAnimList)
	{
		LayerAnim	topanim = null;
		ModeState	topmodestate = null;

		if (kAnimList.Count > 0)
		{
			topanim = kAnimList[0];
			topmodestate = GetModeState(topanim.anim);
			// A head whose marker is not newer than the mode marker is the request that played and
			// has now stopped; a larger marker means it was re-requested and has not played yet.
			if (topmodestate.current == AnimMode.Stopping && topanim.marker <= topmodestate.marker)
				kAnimList.RemoveAt(0);
		}

		if (kAnimList.Count > 0)
		{
			topanim = kAnimList[0];
			topmodestate = GetModeState(topanim.anim);
			if (topmodestate.current != AnimMode.Active)
				FadeIn(topanim);
		}
	}

	/// <summary>
	/// All entries but the last are removed and faded out with automatic timing, so [A,B] with A
	/// Active becomes [B], with A blending out and B blending in.
	/// </summary>
	protected virtual void UpdateOverrideLayer(List<LayerAnim> kAnimList)
	{
		for (var i=kAnimList.Count-2; i>=0; i--)
		{
			LayerAnim kLayerAnim = kAnimList[i];
			kAnimList.RemoveAt(i);
			FadeOut(kLayerAnim, 0.0f);
		}

		if (kAnimList.Count > 0)
		{
			// A play-once clip on an Override layer is stopped by its JobActive timer, so the next
			// update finds it Stopping and removes it; otherwise FadeIn does nothing if it is
			// already Active.
			var topmodestate = GetModeState(kAnimList[0].anim);
			if (topmodestate.current == AnimMode.Stopping && kAnimList[0].marker <= topmodestate.marker)
				kAnimList.RemoveAt(0);
			else
				FadeIn(kAnimList[0]);
		}
	}

	/// <summary>
	/// BlendLoop clips start with Animation.Play and no blend-in, while other clips blend up to
	/// weight 1, and a coroutine is then started to either tick lapses or end the clip.
	/// </summary>
	protected virtual void FadeIn(LayerAnim kLayerAnim)
	{
		var modestate = GetModeState(kLayerAnim.anim);
		if (modestate.current != AnimMode.Active)
		{
			// The marker is set before the event is dispatched, so handlers and later FadeOut
			// calls see this request as the owner.
			modestate.marker = kLayerAnim.marker;
			modestate.current = AnimMode.Active;
			modestate.eventBegin.Dispatch();

			// first animation should not blend.
			if (IsLayerBlendLoop(kLayerAnim.anim.layer))
				animation.Play(kLayerAnim.anim.name);
			else if (IsLayerContinous(kLayerAnim.anim.layer))
				animation.Blend(kLayerAnim.anim.name, 1.0f, System.Math.Min(kLayerAnim.anim.length, kLayerAnim.blendtime));
			else
			{
				// Play-once clips are rewound to restart from frame 0, and the blend-in time is
				// capped at the clip length: a length of 0.05 with a blend of 0.1 gives 0.05.
				kLayerAnim.anim.time = 0.0f;
				animation.Blend(kLayerAnim.anim.name, 1.0f, System.Math.Min(kLayerAnim.anim.length, kLayerAnim.blendtime));
			}

			// A play-once clip starts fading out blendtime before its end: a length of 1.0 with a
			// blend of 0.1 gives 0.9 s, and clips shorter than the blend get 0.
			if (IsLayerContinous(kLayerAnim.anim.layer))
				StartCoroutine(JobActiveLoop(kLayerAnim, kLayerAnim.anim.length));
			else
				StartCoroutine(JobActive(kLayerAnim,
					System.Math.Max(0.0f, kLayerAnim.anim.length-kLayerAnim.blendtime)));
		}
	}

	/// <summary>
	/// The loop ends at the first tick after the clip leaves Active or a newer request takes its
	/// marker, so an old coroutine never fires lapse for a replayed clip.
	/// </summary>
	protected virtual IEnumerator JobActiveLoop(LayerAnim kLayerAnim, float nWait)
	{
		ModeState kModeState = GetModeState(kLayerAnim.anim);
		while (true)
		{
			yield return new WaitForSeconds(nWait);

			if (kModeState.current == AnimMode.Active && kLayerAnim.marker == kModeState.marker)
				kModeState.eventLapse.Dispatch();
			else
				break;
		}
	}

	/// <summary>
	/// FadeOut's marker check turns this into a no-op if the clip was stopped or replayed
	/// meanwhile.
	/// </summary>
	protected virtual IEnumerator JobActive(LayerAnim kLayerAnim, float nWait)
	{
		yield return new WaitForSeconds(nWait);
		FadeOut(kLayerAnim, 0.0f);
	}

	/// <summary>
	/// Only the owning request can stop the clip. A negative time or an inactive GameObject stops
	/// it at once, since coroutines cannot run on an inactive object; otherwise it blends to zero
	/// and is inactivated afterwards.
	/// </summary>
	protected virtual void FadeOut(LayerAnim kLayerAnim, float nTime)
	{
		var modestate = GetModeState(kLayerAnim.anim);
		if (modestate.current == AnimMode.Active && kLayerAnim.marker == modestate.marker)
		{
			modestate.current = AnimMode.Stopping;
			modestate.eventEnd.Dispatch();
			dirty = true;

			if (nTime >= 0 && gameObject.activeInHierarchy)
			{
				// last animation should blend.
				if (IsLayerBlendLoop(kLayerAnim.anim.layer))
					animation.Play(kLayerAnim.anim.name);
				else if (IsLayerContinous(kLayerAnim.anim.layer))
				{
					// A time of 0 means automatic: the blend time capped at the clip length.
					if (nTime == 0)
						nTime = System.Math.Min(kLayerAnim.anim.length, kLayerAnim.blendtime);
					animation.Blend(kLayerAnim.anim.name, 0.0f, nTime);
				}
				else
				{
					// For play-once clips the automatic time also stops at the clip's end: length
					// 1.0, time 0.95 and blend 0.1 give 0.05.
					if (nTime == 0)
						nTime = System.Math.Min(System.Math.Max(0.0f, kLayerAnim.anim.length-kLayerAnim.anim.time), kLayerAnim.blendtime);
					animation.Blend(kLayerAnim.anim.name, 0.0f, nTime);
				}
				// Inactivation waits for the blend, or one frame when the time is 0.
				StartCoroutine(JobFadeOut(kLayerAnim, nTime));
			}
			else
			{
				animation.Stop(kLayerAnim.anim.name);
				Inactivate(kLayerAnim);
			}
		}
	}


	protected virtual IEnumerator JobFadeOut(LayerAnim kLayerAnim, float nWait)
	{
		if (nWait > 0.0f)
			yield return new WaitForSeconds(nWait);
		else
			yield return null;
		Inactivate(kLayerAnim);
	}

	/// <summary>
	/// Only a clip still Stopping is disabled, so one replayed during the blend is Active again and
	/// left running.
	/// </summary>
	protected virtual void Inactivate(LayerAnim kLayerAnim)
	{
		var modestate = GetModeState(kLayerAnim.anim);
		if (modestate.current == AnimMode.Stopping)
		{
			modestate.current = AnimMode.Inactive;
			kLayerAnim.anim.enabled = false;
		}
	}

	public virtual void AddAnimationPack(string strPrefab)
	{ AddAnimationPack(BootMgr.inst.FindPrefab(strPrefab).GetComponent<AnimationPack>()); }

	/// <summary>
	/// Clips are registered under their own names, which PlayLayer and the other string calls then
	/// look up.
	/// </summary>
	public virtual void AddAnimationPack(AnimationPack kAnimationPack)
	{
		foreach (AnimationClip kClip in kAnimationPack.pack)
			animation.AddClip(kClip, kClip.name);
	}
	#endregion


	#region Rig
	/// <summary>
	/// A rig group is a set of transforms registered by index; ApplyRigAnim makes each of them a
	/// mixing transform of an animation.
	/// </summary>
	public virtual void SetRigCount(int nCount)
	{
		rigarray = new AnimRigList[nCount];
		for (var i=0; i<nCount; i++)
			rigarray[i] = new AnimRigList();
	}

	public virtual void ApplyRigAnim(int nRig, string strAnim)
	{
		foreach (AnimRig rigitem in rigarray[nRig].list)
		{ BlendTransform(strAnim, rigitem.rig, rigitem.children); }
	}

	public virtual void ApplyRigAnimList(int nRig, string[] kAnimList)
	{ foreach (string strAnim in kAnimList) ApplyRigAnim(nRig, strAnim); }


	/// <summary>
	/// Registering after ApplyRigAnim does not change clips already mixed.
	/// </summary>
	public virtual void RegisterRig(int nRig, Transform kRig, bool bChildren)
	{
		AnimRig animrigitem = new AnimRig();
		animrigitem.rig = kRig;
		animrigitem.children = bChildren;
		rigarray[nRig].list.Add(animrigitem);
	}
	#endregion


	#region definition of Rig
	[Serializable]
	public class AnimRig
	{
		/// <summary>
		/// Passed as the recursive flag of AddMixingTransform.
		/// </summary>
		public Transform rig;
		public bool children;
	}

	[Serializable]
	public class AnimRigList
	{
		public List<AnimRig> list;

		public AnimRigList()
		{
			list = new List<AnimRig>();
		}
	}
	#endregion
}
