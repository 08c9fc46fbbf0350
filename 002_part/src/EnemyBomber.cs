/*
 * Enemy that lobs a bomb prop to a point between two heroes and explodes it there. Start finds the
 * right hand, acquires one explosion effect and attaches the bomb to the hand. On weapon release
 * the landing point is computed, the bomb is detached and JobThrowBomb flies it along an arc. At
 * the end the bomb returns to the hand and the strike event is dispatched. OnStrike places the
 * explosion at the stored landing point and pulses it.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class EnemyBomber : HumanoidActor
{
	protected Transform        bombThrown;
	protected EffectsHandler   bombExplosionEffectHandler;
	protected Transform        hand;
	protected Vector3          bombLanding;

	public EnemyBomber(): base()
	{
	}

	protected override void Awake()
	{
		base.Awake();

		sndStrike = "BomberStrike";
		
		animlistIdle = new string[] { "idle2" };
		animlistAttackUpper = new string[] { "attackbomb_upper" };
		animlistAttackLower = new string[] { "attackbomb_lower" };
	}

	protected override void Start()
	{
		base.Start();
		
		hand  = RigUtils.FindChild( transform, "gnrc_hand_R_open" );

		bombExplosionEffectHandler = Mgr<EffectsMgr>.inst.AcquireEffect( "BombExplosion" );

		bombThrown = RigUtils.AttachProp( BootMgr.inst.FindPrefab( "WorkerBomb" ), hand, true ); 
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

		villageranimationhandler.AddAnimationPack( "BomberAnimationPack" );
	}

	protected override void UpdateBombLanding()
	{
		// Land halfway between the priest and the warrior
		bombLanding = ( CombatHero.inst.GetActor( HeroIndex.HERO_PRIEST ).transform.position + CombatHero.inst.GetActor( HeroIndex.HERO_WARRIOR ).transform.position ) * 0.5f;
	}

	// Called from animation
	protected override void OnWeaponRelease( EventData kEvent )
	{
		UpdateBombLanding();

		// Detached so the flight runs in world space. bombLanding must already be updated, because
		// the coroutine reads it on start.
		bombThrown.parent = null;
		
		StartCoroutine( JobThrowBomb() );

		base.OnWeaponRelease( kEvent );
	}
	
	// Triggered
	protected override IEnumerator JobThrowBomb()
	{
		// Gravity is 20% of the scene gravity, ten times the archer's, which gives a higher lob.
		Vector3 vGravity         = Physics.gravity * 0.2f;

		Vector3 vInitialPosition = bombThrown.position;
		float   nInitialTime     = Time.time;

		Vector3 vDeltaPosition   = vInitialPosition - bombLanding ;
		// Example: 10 units from the landing gives 10 * 0.1 = 1 second in the air.
		float   nTotalTime       = vDeltaPosition.magnitude * 0.1f;	// Duration is proportional to distance of motion

		Vector3 vInitialVelocity = GeomUtils2.GetInitialVelocity( vInitialPosition, bombLanding, vGravity, nTotalTime );

		float   nDeltaTime       = 0f;
		Vector3 vPrevPosition    = vInitialPosition;

		for( ; ; )
		{
			// The first move happens one frame after launch. The last position may be computed
			// slightly past nTotalTime, since the check follows the move.
			yield return null;

			nDeltaTime     = Time.time - nInitialTime;

			vPrevPosition  = bombThrown.position;
			bombThrown.position = GeomUtils2.GetTrajectory( vInitialPosition, vInitialVelocity, vGravity, nDeltaTime );

			if( nDeltaTime >= nTotalTime ) break;
		}

		// The same bomb object is reused: it is reattached to the hand and set active for the next
		// throw.
		RigUtils.AttachToParent( bombThrown, hand );
		bombThrown.gameObject.SetActive( true );

		villageranimationhandler.eventStrike.Dispatch();
	}

	protected override void OnStrike( EventData kEvent )
	{
		// Uses the explosion acquired once in Start and the point stored at release, then runs the
		// base strike handling.
		bombExplosionEffectHandler.transform.position = bombLanding;
		bombExplosionEffectHandler.Pulse();
	
		base.OnStrike( kEvent );
	}

	//
	// VillagerActor Overrides
	//

	public override VillagerActor.AttackType GetLastAttackType() { return VillagerActor.AttackType.explosion; }
}
