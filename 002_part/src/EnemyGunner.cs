/*
 * Rifle-armed ranged enemy. Start attaches a gun blast effect to the bone_rifle_barrel bone. Each
 * strike event from the animation pulses that blast before the base strike handling runs.
 */
using UnityEngine;

[System.Serializable]
public class EnemyGunner : HumanoidActor
{
	protected EffectsHandler gunBlastEffectsHandler;

	public EnemyGunner(): base()
	{
	}

	protected override void Awake()
	{
		base.Awake();
		
		sndStrike = "GunnerStrike";

		animlistIdle = new string[] { "idle1", "idle2" };
		animlistAttackUpper = new string[] { "attack_upper" };
		animlistAttackLower = new string[] { "attack_lower" };
	}

	protected override void Start()
	{
		base.Start();

		// Attached once to the barrel bone, so the blast follows the rifle. OnStrike relies on
		// Start having run first.
		gunBlastEffectsHandler = RigUtils.AttachProp<EffectsHandler>( BootMgr.inst.FindPrefab( "GunBlast" ), this.transform, "bone_rifle_barrel" );
	}

	protected override void AddRuntimeComponents()
	{
		base.AddRuntimeComponents();

		RigUtils.AddUniqueComponent<FactionEnemy>( gameObject );
		RigUtils.AddUniqueComponent<SkillRange>( gameObject );
	}

	protected override void AddRuntimeAnimationPacks()
	{
		base.AddRuntimeAnimationPacks();

		villageranimationhandler.AddAnimationPack( "GunnerAnimationPack" );
	}

	// Called from animation
	protected override void OnStrike( EventData kEvent )
	{
		gunBlastEffectsHandler.Pulse();

		base.OnStrike( kEvent );
	}

	public override VillagerActor.AttackType GetLastAttackType() { return VillagerActor.AttackType.projectile; }
}
