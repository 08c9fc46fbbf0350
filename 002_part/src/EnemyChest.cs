/*
 * Stationary enemy chest that joins the enemy faction with melee skill. It ignores strike events
 * and runs no code when killed, not even the base handler.
 */
using UnityEngine;

[System.Serializable]
public class EnemyChest : VillagerActor
{
	public EnemyChest(): base()
	{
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
	// VillagerActor Overrides
	//

	public override void VillagerKilled( VillagerActor.AttackType kType, Vector3 vPosition )
	{
	}
}
