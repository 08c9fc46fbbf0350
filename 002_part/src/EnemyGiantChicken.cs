/*
 * Larger enemy chicken with the same setup as the enemy chicken, but with bossScale 1.1, set after
 * base.Awake so it replaces any value set there.
 */
using UnityEngine;

[System.Serializable]
public class EnemyGiantChicken : ChickenActor
{
	public EnemyGiantChicken(): base()
	{
	}

	protected override void Awake()
	{
		base.Awake();

		bossScale = 1.1f;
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
