using UnityEngine;

/// <summary>
/// Priest hero: casts from where he stands.
/// </summary>
[System.Serializable]
public class HeroPriest : HumanoidActor
{
	public HeroPriest(): base()
	{
	}

	protected override void Awake()
	{
		base.Awake();

		animlistAttackPowerup = new string[] { "attack_powerup" };

		// Set in Awake, before FactionEscort.Start hands the index on to the health bar.
		hero.heroindex = HeroIndex.HERO_PRIEST;
	}

	protected override void AddRuntimeComponents()
	{
		base.AddRuntimeComponents();

		RigUtils.AddUniqueComponent<FactionEscort>( gameObject );
		RigUtils.AddUniqueComponent<SkillCaster>( gameObject );
	}

	//
	// VillagerActor Overrides
	//

	public override VillagerActor.AttackType GetLastAttackType() { return VillagerActor.AttackType.fire; }
}
