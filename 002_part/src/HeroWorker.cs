using UnityEngine;

/// <summary>
/// Worker hero: steps forward and throws a bomb.
/// </summary>
[System.Serializable]
public class HeroWorker : HumanoidActor
{
	public HeroWorker(): base()
	{
	}

	protected override void Awake()
	{
		base.Awake();

		animlistAttackPowerup = new string[] { "attack_powerup" };

		// Set in Awake, before FactionEscort.Start hands the index on to the health bar.
		hero.heroindex = HeroIndex.HERO_WORKER;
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

	public override VillagerActor.AttackType GetLastAttackType() { return VillagerActor.AttackType.explosion; }
}
