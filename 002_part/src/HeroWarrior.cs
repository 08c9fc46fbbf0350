using UnityEngine;

/// <summary>
/// Warrior hero: jumps at the enemy it strikes and hits it.
/// </summary>
[System.Serializable]
public class HeroWarrior : HumanoidActor
{
	public HeroWarrior(): base()
	{
	}

	protected override void Awake()
	{
		base.Awake();

		animlistAttackPowerup = new string[] { "attack_powerup" };

		// Set in Awake, before FactionEscort.Start hands the index on to the health bar.
		hero.heroindex = HeroIndex.HERO_WARRIOR;
	}

	protected override void AddRuntimeComponents()
	{
		base.AddRuntimeComponents();

		RigUtils.AddUniqueComponent<FactionEscort>( gameObject );
		RigUtils.AddUniqueComponent<SkillMelee>( gameObject );
	}

	//
	// VillagerActor Overrides
	//

	public override VillagerActor.AttackType GetLastAttackType() { return VillagerActor.AttackType.melee; }
}
