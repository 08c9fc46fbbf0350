/*
 * Ranged enemy that fires a visible arrow prop along a ballistic arc. Start finds the right hand
 * and attaches the arrow to it. The animation's weapon-release event picks a landing point near
 * the current victim, detaches the arrow and starts JobArrow. JobArrow moves the arrow every frame
 * until its flight time runs out. It then puts the arrow back in the hand and dispatches the
 * strike event once the flight is over.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class EnemyArcher : HumanoidActor
{
	protected Transform arrow;
	protected Transform hand;
	protected Vector3   arrowLanding;

	public EnemyArcher(): base()
	{
	}

	protected override void Awake()
	{
		base.Awake();

		sndStrike = "ArcherStrike";
		
		animlistIdle = new string[] { "idle1", "idle2" };
		animlistAttackUpper = new string[] { "attack_upper" };
		animlistAttackLower = new string[] { "attack_lower" };
	}

	protected override void Start()
	{
		base.Start();
		
		hand  = RigUtils.FindChild( transform, "gnrc_hand_R_open" );

		arrow = RigUtils.AttachProp( BootMgr.inst.FindPrefab( "ArcherArrow" ), hand, true );
	}

	protected override void AddRuntimeComponents()
	{
		base.AddRuntimeComponents();

		RigUtils.AddUniqueComponent<FactionEnemy>( gameObject );
		RigUtils.AddUniqueComponent<SkillRange>( gameObject );
	}

	protected override void AddRuntimeAnimationPacks()
	{
		base.AddRuntimeAnimationPacks();

		villageranimationhandler.AddAnimationPack( "ArcherAnimationPack" );
	}

	protected override void UpdateArrowLanding()
	{
		// Adds (0.25, 1, 0) to the victim's world position, so the arrow lands a little above and
		// to the side of the victim's pivot.
		arrowLanding = faction.GetVictim().transform.position + new Vector3( 0.25f, 1.0f, 0 );
	}

	// Called from animation
	protected override void OnWeaponRelease( EventData kEvent )
	{
		Mgr<SoundMgr>.inst.PlayFx( "ArcherStrike" ); 

		UpdateArrowLanding();

		// Unparenting keeps the flight in world space, so the moving hand no longer drags the
		// arrow. UpdateArrowLanding must run first so JobArrow reads the new target.
		arrow.parent = null;
		
		StartCoroutine( JobArrow() );

		base.OnWeaponRelease( kEvent );
	}
	
	// Triggered
	protected override IEnumerator JobArrow()
	{
		// Gravity here is 2% of the scene gravity, which gives a flat arc for the short flight
		// time below.
		Vector3 vGravity         = Physics.gravity * 0.02f;

		Vector3 vInitialPosition = arrow.position;
		float   nInitialTime     = Time.time;

		Vector3 vDeltaPosition   = vInitialPosition - arrowLanding ;
		// Example: a start 10 units from the landing gives 10 * 0.05 = 0.5 seconds of flight.
		float   nTotalTime       = vDeltaPosition.magnitude * 0.05f;	// Duration is proportional to distance of motion

		Vector3 vInitialVelocity = GeomUtils2.GetInitialVelocity( vInitialPosition, arrowLanding, vGravity, nTotalTime );

		float   nDeltaTime       = 0f;
		Vector3 vPrevPosition    = vInitialPosition;

		for( ; ; )
		{
			// The coroutine yields before the first move, so the arrow is placed by elapsed time
			// from the next frame on. Because the end check comes after moving, the last step can
			// run slightly past nTotalTime.
			yield return null;

			nDeltaTime     = Time.time - nInitialTime;

			vPrevPosition  = arrow.position;
			arrow.position = GeomUtils2.GetTrajectory( vInitialPosition, vInitialVelocity, vGravity, nDeltaTime );
			// Points the arrow along its motion since the previous frame.
			arrow.rotation = Quaternion.LookRotation( arrow.position - vPrevPosition, Vector3.up );

			if( nDeltaTime >= nTotalTime ) break;
		}

		// The same prop is reused: it goes back to the hand and is made active for the next shot.
		RigUtils.AttachToParent( arrow, hand );
		arrow.gameObject.SetActive( true );

		villageranimationhandler.eventStrike.Dispatch();
	}

	//
	// VillagerActor Overrides
	//

	public override VillagerActor.AttackType GetLastAttackType() { return VillagerActor.AttackType.projectile; }
}
