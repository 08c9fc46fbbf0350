using UnityEngine;

/// <summary>
/// Ranger hero: steps forward and shoots.
/// </summary>
[System.Serializable]
public class HeroRanger : HumanoidActor
{
	public HeroRanger(): base()
	{
	}

	protected override void Awake()
	{
		base.Awake();

		animlistAttackPowerup = new string[] { "attack_powerup" };

		// Set in Awake, before FactionEscort.Start hands the index on to the health bar.
		hero.heroindex = HeroIndex.HERO_RANGER;
	}

	protected override void AddRuntimeComponents()
	{
		base.AddRuntimeComponents();

		RigUtils.AddUniqueComponent<FactionEscort>( gameObject );
		RigUtils.AddUniqueComponent<SkillRange>( gameObject );
	}

	//
	// VillagerActor Overrides
	//

	public override VillagerActor.AttackType GetLastAttackType() { return VillagerActor.AttackType.projectile; }
}
