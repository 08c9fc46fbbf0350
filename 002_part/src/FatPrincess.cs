using UnityEngine;

/// <summary>
/// The fat princess: comes in for princess mode, leaps onto the enemies, and jumps to the victory spot at the end of a level.
/// </summary>
[System.Serializable]
public class FatPrincess : HumanoidActor
{
	/// <summary>
	/// Trail effect shown while she runs in and out (set on the prefab).
	/// </summary>
	public GameObject trail;

	public FatPrincess(): base()
	{
	}

	protected override void Awake()
	{
		base.Awake();

		animlistAttackUpper = new string[] { "attack3" };
		animlistAttackLower = new string[] { "attack2" };
		animlistAttackPowerup = new string[] { "attack3" };

		// Set in Awake, before any strike, click or revive reports it to the model.
		hero.heroindex = HeroIndex.HERO_PRINCESS;
	}

	protected override void AddRuntimeComponents()
	{
		base.AddRuntimeComponents();

		RigUtils.AddUniqueComponent<FactionPrincess>( gameObject );
		RigUtils.AddUniqueComponent<SkillPrincess>( gameObject );
	}

	//
	// VillagerActor Overrides
	//

	public override VillagerActor.AttackType GetLastAttackType() { return VillagerActor.AttackType.melee; }
}
