/*
 * Enemy-faction chicken: on top of the ChickenActor setup it adds the enemy faction component and
 * the chicken animation pack.
 */
using UnityEngine;

[System.Serializable]
public class EnemyChicken : ChickenActor
{
	public EnemyChicken(): base()
	{
	}

	protected override void AddRuntimeComponents()
	{
		base.AddRuntimeComponents();

		RigUtils.AddUniqueComponent<FactionEnemy>( gameObject );
	}

	protected override void AddRuntimeAnimationPacks()
	{
		base.AddRuntimeAnimationPacks();

		villageranimationhandler.AddAnimationPack( "ChickenAnimationPack" );
	}
}
