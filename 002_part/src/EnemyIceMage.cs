/*
 * Ice-casting enemy set up like the other casters: its own attack sound, idle and attack clips,
 * enemy faction, caster skill and animation pack.
 */
using UnityEngine;

[System.Serializable]
public class EnemyIceMage : HumanoidActor
{
	public EnemyIceMage(): base()
	{
	}

	protected override void Awake()
	{
		base.Awake();

		sndAttack = "IceMageAttack";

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

		villageranimationhandler.AddAnimationPack( "IceMageAnimationPack" );
	}

	protected override void PrepareDamageEffect()
	{
		// damageEffect comes from the effects manager. VillagerAttacker moves it to the victim's
		// position and pulses it on each hit instead of calling the base.
		damageEffect = Mgr<EffectsMgr>.inst.AcquireEffect( "IceMage_DamageEffect" );
	}

	//
	// VillagerActor Overrides
	//

	public override VillagerActor.AttackType GetLastAttackType() { return VillagerActor.AttackType.fire; }

	protected override void VillagerAttacker( VillagerActor kVictim, int nDamage )
	{
		damageEffect.transform.position = kVictim.transform.position;
		damageEffect.Pulse();
	}
}
