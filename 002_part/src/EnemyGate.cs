/*
 * Enemy gate that holds back spawned actors and releases them through an opening door. It
 * subscribes to the model's destruction events in Start and drops them in OnDestroy. When this
 * gate's mob is the combat's destruction target, the spawner starts. JobSpawnActor parks each
 * spawned actor hidden in spawnList. JobSpawnEnd opens the door, walks all parked actors out
 * together, then hands their final positions to combat. Killing the gate opens it and turns
 * spawning off.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class EnemyGate : VillagerActor
{
	protected List<VillagerActor> spawnList;

	protected GateAnimationHandler gateanimationhandler;

	public EnemyGate(): base()
	{
	}

	protected override void Awake()
	{
		base.Awake();

		gateanimationhandler = this.GetComponent<GateAnimationHandler>();
		spawnList = new List<VillagerActor>();
	}

	protected override void Start()
	{
		base.Start();
		
		gateanimationhandler.PlayLayer( 0, "close" );

		M3Model.instance.eventDestructionBegin += this.OnDestructionBegin;
		M3Model.instance.eventDestructionEnd   += this.OnDestructionEnd;
	}

	protected override void OnDestroy()
	{
		// Removes the handlers added in Start, so the model no longer calls into a destroyed gate.
		M3Model.instance.eventDestructionBegin -= this.OnDestructionBegin;
		M3Model.instance.eventDestructionEnd   -= this.OnDestructionEnd;

		base.OnDestroy();
	}

	protected override void AddRuntimeComponents()
	{
		base.AddRuntimeComponents();

		RigUtils.AddUniqueComponent<FactionEnemy>( gameObject );
		RigUtils.AddUniqueComponent<SkillMelee>( gameObject );
		RigUtils.AddUniqueComponent<VillagerSpawner>( gameObject );
	}

	protected override void OnDestructionBegin( EventData kEvent )
	{
		// Spawning starts only when the combat's destruction mob is this gate's own mob.
		if( M3Model.instance.GetCombat().m_mobDestruction == enemy.mob )
		{
			spawner.BeginSpawning();
		}
	}

	protected override void OnDestructionEnd( EventData kEvent )
	{
		// Is this mob the destructible?
		if( M3Model.instance.GetCombat().m_mobDestruction == enemy.mob )
	 	{
			
		}
	}

	// Called from animation
	protected override void OnStrike( EventData kEvent ) {}

	//
	// VillagerActor Overrides
	//

	public override void VillagerKilled( VillagerActor.AttackType kType, Vector3 vPosition )
	{
		Mgr<SoundMgr>.inst.PlayFx( "GateDestroyed" );
		Mgr<SoundMgr>.inst.PlayFx( "OutpostCaptured" );
		Mgr<SoundMgr>.inst.PlayFx( "OutpostDoorOpen" );
		Mgr<SoundMgr>.inst.PlayFx( "GateDefeated" );
		
		gateanimationhandler.PlayLayer( 1, "open" );

		// Stops further spawning once the gate has fallen.
		spawner.spawnEnabled = false;
	}


	// Triggered when minimum spawn count hasn't reached its limit
	public override IEnumerator JobSpawnActor( VillagerActor kActor )
	{
		spawnList.Add( kActor );
		kActor.gameObject.SetActive( false );
		// Returns an empty enumerator, so there is nothing to wait for. The actor stays hidden
		// until JobSpawnEnd.
		return UnityScript.Lang.UnityRuntimeServices.EmptyEnumerator;
	}
	
	// Triggered when minimum spawn count has reached its limit
	public override IEnumerator JobSpawnEnd()
	{
		Mgr<SoundMgr>.inst.PlayFx( "OutpostDoorOpen" );
		
		gateanimationhandler.PlayLayer( 1, "open" );

		float nTime = 4;

		foreach( VillagerActor kActor in spawnList )
		{
			kActor.gameObject.SetActive( true );
			// The parent is moved, not the actor. It starts 7 units out along local x, and iTween
			// slides it to its local origin over nTime seconds at a constant speed.
			kActor.transform.parent.localPosition = new Vector3( 7, 0, 0 );

			iTween.MoveTo( kActor.transform.parent.gameObject, iTween.Hash( "position", Vector3.zero,
																	        "islocal", true,
																			"time", nTime,
																			"easeType", iTween.EaseType.linear ) );

		}

		// One frame passes after the tweens are set up, before the run animations start.
		yield return null;

		foreach( VillagerActor kActor in spawnList )
			kActor.mortal.VillagerRun();

		// Wait until all the spawns have reached in close proximity to the end of the gate
		yield return new WaitForSeconds( nTime + 0.1f );

		M3Combat kCombat = M3Model.instance.GetCombat();

		foreach( VillagerActor kActor in spawnList )
		{
			kActor.mortal.VillagerStop();

			kActor.transform.parent.rotation = Quaternion.identity;
			// The parent's local position after the tween becomes the actor's attack position. The
			// list is cleared afterwards, so the next spawn round starts empty.
			kActor.skill.attack_position = kActor.transform.parent.localPosition;
			kCombat.SpawnInPosition();
		}

		spawnList.Clear();

		gateanimationhandler.StopLayer( 1 );
		Mgr<SoundMgr>.inst.PlayFx( "OutpostDoorClose" );

		yield break;
	}
}
