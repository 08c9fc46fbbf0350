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

		animlistIdle = new string[] { "idle1", "idle2" };
		animlistAttackUpper = new string[] { "attack_upper" };
		animlistAttackLower = new string[] { "attack_lower" };
		animlistAttackPowerup = new string[] { "attack_powerup" };
		animlistCelebration = new string[] { "celebration" };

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
