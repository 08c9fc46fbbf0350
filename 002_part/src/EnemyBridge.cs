/*
 * Destructible bridge enemy that shows one of three child models, stage 0, 1 or 2, according to
 * its damage. It has no strike of its own. Damage and death only swap the visible stage through
 * SetActiveBridge.
 */
using UnityEngine;

[System.Serializable]
public class EnemyBridge : VillagerActor
{
	protected Transform bridge0;
	protected Transform bridge1;
	protected Transform bridge2;
	protected int       active_bridge;

	public EnemyBridge(): base()
	{
		// -1 matches no stage, so the first SetActiveBridge(0) in Start is not skipped.
		active_bridge = -1;
	}

	protected override void Start()
	{
		base.Start();

		bridge0 = RigUtils.FindChild( transform, "BridgeStage0" );	// Pristine
		bridge1 = RigUtils.FindChild( transform, "BridgeStage1" );	// Damaged
		bridge2 = RigUtils.FindChild( transform, "BridgeStage2" );	// Destroyed

		SetActiveBridge( 0 );
	}

	protected override void AddRuntimeComponents()
	{
		base.AddRuntimeComponents();

		RigUtils.AddUniqueComponent<FactionEnemy>( gameObject );
		RigUtils.AddUniqueComponent<SkillMelee>( gameObject );
	}

	// Called from animation
	protected override void OnStrike( EventData kEvent ) {}

	//
	// VillagerActor
	//

	public override void VillagerDamage( VillagerActor kAttacker, int nDamage )
	{
		// Example with max health 100: health of 50 or more gives stage 0, 1 to 49 gives stage 1,
		// and 0 or less gives stage 2. The base damage handler is not called.
		SetActiveBridge( GetHealth() <= 0 ? 2 : ( GetHealth() >= GetHealthMax() * 0.5f ? 0 : 1 ) );
	}

	public override void VillagerKilled( VillagerActor.AttackType kType, Vector3 vPosition )
	{
		SetActiveBridge( 2 );
	}

	protected override void SetActiveBridge( int nIndex )
	{
		// A repeated call with the same stage returns early. Any index outside 0 to 2 hides all
		// three models.
		if( nIndex == active_bridge ) return;

		active_bridge = nIndex;

		bridge0.gameObject.SetActive( false );
		bridge1.gameObject.SetActive( false );
		bridge2.gameObject.SetActive( false );

		if( active_bridge == 0 ) bridge0.gameObject.SetActive( true );
		else
		if( active_bridge == 1 ) bridge1.gameObject.SetActive( true );
		else
		if( active_bridge == 2 ) bridge2.gameObject.SetActive( true );
	}
}
