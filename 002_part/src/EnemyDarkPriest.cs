/*
 * Spellcasting enemy with a soul hurt animation and its own run and jog clips. One attack effect
 * object is created in Start and hidden. It is shown and played at the priest's position when an
 * attack begins, and hidden again when the retreat ends. Each hit pulses a pooled damage effect at
 * the victim's head bone.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class EnemyDarkPriest : HumanoidActor
{
	protected GameObject attackEffect;

	public EnemyDarkPriest(): base()
	{
	}

	protected override void Awake()
	{
		base.Awake();

		sndAttack = "DarkPriestAttack";

		animlistIdle = new string[] { "evilIdle1", "evilIdle2" };
		animlistHurt = new string[] { "hurtSoul" };
		animlistAttackUpper = new string[] { "attack2_upper" };
		animlistAttackLower = new string[] { "attack2_lower" };

		animRun = "evilRun";
		animWalk = "evilJog";
	}

	protected override void Start()
	{
		base.Start();

		attackEffect = BootMgr.inst.InstantiatePrefab( "DarkPriest_AttackEffect" );
		attackEffect.SetActive( false );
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

		villageranimationhandler.AddAnimationPack( "DarkPriestAnimationPack" );
	}

	protected override void PrepareDamageEffect()
	{
		// Fills damageEffect, which VillagerAttacker pulses, so this must have run before the
		// first hit.
		damageEffect = Mgr<EffectsMgr>.inst.AcquireEffect( "DarkPriest_DamageEffect" );
	}

	//
	// VillagerActor Overrides
	//

	public override VillagerActor.AttackType GetLastAttackType() { return VillagerActor.AttackType.fire; }

	protected override IEnumerator JobAttackBegin()
	{
		attackEffect.SetActive( true );

		attackEffect.transform.position = this.transform.position;
		attackEffect.animation.Play();

		// This method has no yield, so the effect is shown as soon as the method is called. The
		// base coroutine is then returned for the caller to run.
		return base.JobAttackBegin();
	}

	protected override IEnumerator JobRetreatEnd()
	{
		attackEffect.SetActive( false );

		// Also not an iterator: the effect is hidden at call time, before the base retreat
		// coroutine runs.
		return base.JobRetreatEnd();
	}

	protected override void VillagerAttacker( VillagerActor kVictim, int nDamage )
	{
		// Replaces the base handling. It looks up the victim's bone_head child on every hit.
		damageEffect.transform.position = RigUtils.FindChild( kVictim.transform, "bone_head" ).position;
		damageEffect.Pulse();
	}
}
