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

		animlistIdle = new string[] { "idle1", "idle2" };
		animlistAttackUpper = new string[] { "attack_upper" };
		animlistAttackLower = new string[] { "attack_lower" };
		animlistAttackPowerup = new string[] { "attack_powerup" };
		animlistCelebration = new string[] { "celebration" };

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
