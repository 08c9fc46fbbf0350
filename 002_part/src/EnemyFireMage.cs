/*
 * Fire-casting enemy that sets its attack sound and clips and joins the enemy faction with a
 * caster skill. On each hit it pulses a pooled damage effect at the victim's root position.
 */
using UnityEngine;

[System.Serializable]
public class EnemyFireMage : HumanoidActor
{
	public EnemyFireMage(): base()
	{
	}

	protected override void Awake()
	{
		base.Awake();

		sndAttack = "FireMageAttack";

		animlistIdle = new string[] { "idle1", "idle2" };
		animlistAttackUpper = new string[] { "attack_upper" };
		animlistAttackLower = new string[] { "attack_lower" };
	}

	protected override void AddRuntimeComponents()
	{
		base.AddRuntimeComponents();

		RigUtils.AddUniqueComponent<FactionEnemy>( gameObject );
		RigUtils.AddUniqueComponent<SkillCaster>( gameObject );
	}

	protected override void AddRuntimeAnimationPacks()
	{
		base.AddRuntimeAnimationPacks();

		villageranimationhandler.AddAnimationPack( "FireMageAnimationPack" );
	}

	protected override void PrepareDamageEffect()
	{
		// Fills damageEffect, which VillagerAttacker below moves and pulses, so it must be set
		// before the first hit.
		damageEffect = Mgr<EffectsMgr>.inst.AcquireEffect( "FireMage_DamageEffect" );
	}

	//
	// VillagerActor Overrides
	//

	public override VillagerActor.AttackType GetLastAttackType() { return VillagerActor.AttackType.fire; }

	protected override void VillagerAttacker( VillagerActor kVictim, int nDamage )
	{
		// The base handler is not called: a hit only moves and pulses the effect.
		damageEffect.transform.position = kVictim.transform.position;
		damageEffect.Pulse();
	}
}
