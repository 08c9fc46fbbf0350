/*
 * Configures a villager's animation with three rigs and ten layers, each with its own cycle mode,
 * and a 0.5 s blend on layer 0. It disables the animation component on M3Model pause and
 * re-enables it on resume. Callback methods for footsteps, strikes and projectile load and release
 * forward to matching EventAgents, so other code reacts to animation timing through them.
 */
using UnityScript.Lang;
using Boo.Lang.Runtime;
using UnityEngine;
using System.Collections;
using DordaZo;
using System.Collections.Generic;
using System;

[Serializable]
public class VillagerAnimationHandler : AnimationHandler
{
	public EventAgent eventVillagerFootstep;
	
	[Serializable]
	public enum Layer
	{
		Idle = 0, 
		Dying, 
		Stoppable, 
		Stun, 
		AttackLower, 
		Locomotion, 
		Damage, 
		AttackUpper, 
		Death, 
		DeathExplode, 
		Total
	}
	
	[Serializable]
	public enum Rig
	{
		UpperBody = 0, 
		LowerBody, 
		ExplodeDeath, 
		Total
	}
	
	/// <summary>
	/// Equals 0, the UpperBody rig index.
	/// </summary>
	public const int BODY = (int)Rig.UpperBody;
	
	[Serializable]
	public enum ProjectileHand : int
	{
		Left, 
		Right, 
		Total
	}
	
	public EventAgent eventStrike;
	public EventAgent eventProjectileLoad;
	public EventAgent eventProjectileRelease;
	
	/// <summary>
	/// One instance is reused for every projectile dispatch; only hand is overwritten, so a
	/// listener that keeps the object sees later values.
	/// </summary>
	protected VillagerAnimationHandler.ProjectileEvent projectileEvent;
	
	public VillagerAnimationHandler()
	{
		eventVillagerFootstep = new EventAgent(this);
		eventStrike = new EventAgent(this);
		eventProjectileLoad = new EventAgent(this);
		eventProjectileRelease = new EventAgent(this);
		projectileEvent = new VillagerAnimationHandler.ProjectileEvent();
	}
	
	[Serializable]
	public class ProjectileEvent : EventData
	{
		public VillagerAnimationHandler.ProjectileHand hand;
		
		public ProjectileEvent()
		{
		}
	}
	
	protected virtual void Awake()
	{	
		SetRigCount(3);
		// Layer 2 (Stoppable) gets no SetLayerCycle call here.
		SetLayerCount(10);
		SetLayerCycle(0, CycleType.Loop);
		SetLayerCycle(1, CycleType.BlendLoop);
		SetLayerCycle(3, CycleType.Loop); // stun
		SetLayerCycle(4, CycleType.Pulse); // attack lower
		SetLayerCycle(5, CycleType.Loop);
		SetLayerCycle(6, CycleType.Pulse); // damage
		SetLayerCycle(7, CycleType.Pulse); // attack upper
		SetLayerCycle(8, CycleType.Clamp);
		SetLayerCycle(9, CycleType.Loop);
		SetLayerBlendTime(0, 0.5f);
		base.Awake();
	}
	
	protected override void Start()
	{
		M3Model.instance.eventPause += OnPause;
		M3Model.instance.eventResume += OnResume;
		
		base.Start();
	}
	
	protected override void OnDestroy()
	{
		M3Model.instance.eventPause -= OnPause;
		M3Model.instance.eventResume -= OnResume;
		
		base.OnDestroy();
	}
	
	protected virtual void OnPause(EventData kEvent)
	{
		// When active, the disable is deferred by one frame through a coroutine; an inactive
		// object cannot run coroutines, so it is disabled at once.
		if (gameObject.activeInHierarchy)
			StartCoroutine(JobPause());
		else
			animation.enabled = false;
	}
	
	protected virtual IEnumerator JobPause()
	{
		yield return null;
		
		animation.enabled = false;
	}
	
	protected virtual void OnResume(EventData kEvent)
	{
		animation.enabled = true;
	}
	
	protected virtual void OnProjectileLoad(VillagerAnimationHandler.ProjectileHand nHand)
	{
		// Sets the hand before dispatching so listeners read the current release side.
		projectileEvent.hand = nHand;
		
		eventProjectileLoad.Dispatch(projectileEvent);
	}
	
	protected virtual void OnProjectileRelease(VillagerAnimationHandler.ProjectileHand nHand)
	{
		projectileEvent.hand = nHand;
		
		eventProjectileRelease.Dispatch(projectileEvent);
	}
	
	protected virtual void OnAllStrike()
	{
		eventStrike.Dispatch();
	}
	
	protected virtual void OnFootstep()
	{
		eventVillagerFootstep.Dispatch();
	}
}
