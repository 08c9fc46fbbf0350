/*
 * Melee boss-type enemy. It scales up by 1.1, raises its heart offset by 0.2, sets its strike
 * sound and single attack clips, and reports its attacks as explosions.
 */
using UnityEngine;

[System.Serializable]
public class EnemyGiant : HumanoidActor
{
	public EnemyGiant(): base()
	{
	}

	protected override void Awake()
	{
		base.Awake();

		// Set after base.Awake, so these values replace any set there.
		bossScale = 1.1f;
		heartOffset = new Vector3( 0, 0.2f, 0 );

		sndStrike = "GiantAttack";
		
		animlistIdle = new string[] { "idle" };
		animlistAttackUpper = new string[] { "attack1_upper" };
		animlistAttackLower = new string[] { "attack1_lower" };
	}

	protected override void AddRuntimeComponents()
	{
		base.AddRuntimeComponents();

		RigUtils.AddUniqueComponent<FactionEnemy>( gameObject );
		RigUtils.AddUniqueComponent<SkillMelee>( gameObject );
	}

	protected override void AddRuntimeAnimationPacks()
	{
		base.AddRuntimeAnimationPacks();

		villageranimationhandler.AddAnimationPack( "GiantAnimationPack" );
	}

	public override VillagerActor.AttackType GetLastAttackType() { return VillagerActor.AttackType.explosion; }
}
