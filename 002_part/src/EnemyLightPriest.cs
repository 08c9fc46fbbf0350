/*
 * Enemy priest that shows an effect during its attack. The effect is created once in Start and
 * hidden. It is shown at the priest's position with a fixed -90 degree yaw when an attack begins,
 * and hidden when the retreat ends.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class EnemyLightPriest : HumanoidActor
{
	protected GameObject attackEffect;

	public EnemyLightPriest(): base()
	{
	}

	protected override void Awake()
	{
		base.Awake();

		sndAttack = "AttackLightPriest";

		animlistIdle = new string[] { "idle1", "idle2" };
		animlistAttackUpper = new string[] { "attack1_upper" };
		animlistAttackLower = new string[] { "attack1_lower" };
	}

	protected override void Start()
	{
		base.Start();

		attackEffect = BootMgr.inst.InstantiatePrefab( "LightPriest_AttackEffect" );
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

		villageranimationhandler.AddAnimationPack( "EnemyLightPriestAnimationPack" );
	}

	//
	// VillagerActor Overrides
	//

	public override VillagerActor.AttackType GetLastAttackType() { return VillagerActor.AttackType.melee; }

	protected override IEnumerator JobAttackBegin()
	{
		attackEffect.SetActive( true );

		attackEffect.transform.position = this.transform.position;
		// Set on every attack, so the effect faces the same way each time.
		attackEffect.transform.localRotation = Quaternion.Euler( 0, -90, 0 );
		attackEffect.animation.Play();

		// There is no yield here, so the effect is shown when the method is called. The base
		// coroutine is returned for the caller to run.
		return base.JobAttackBegin();
	}

	protected override IEnumerator JobRetreatEnd()
	{
		// Hidden at call time, before the base retreat coroutine runs.
		attackEffect.SetActive( false );

		return base.JobRetreatEnd();
	}
}
