using UnityEngine;
using System.Collections;
using UnityScript.Lang;

/// <summary>
/// Base of every character model on the battlefield. It sits on the model's GameObject beside its
/// faction, skill, animation handler, toon, shadow and input components, and holds references to
/// them for the other classes.
/// </summary>
[System.Serializable]
public class VillagerActor : MonoBehaviour
{
	[System.Serializable]
	public enum AttackType
	{
		none,
		melee,
		projectile,
		explosion,
		fire
	}

	[System.NonSerialized] public AnimationHandler			animationhandler;
	[System.NonSerialized] public VillagerAnimationHandler	villageranimationhandler;
	[System.NonSerialized] public VillagerFaction			faction;
	[System.NonSerialized] public VillagerSkill				skill;
	[System.NonSerialized] public MortalActor				mortal;
	[System.NonSerialized] public VillagerActor				actor;
	[System.NonSerialized] public FactionHero				hero;
	[System.NonSerialized] public FactionEnemy				enemy;
	[System.NonSerialized] public VillagerHealthState		healthstate;
	[System.NonSerialized] public VillagerToon				toon;
	[System.NonSerialized] public VillagerShadow			shadow;
	[System.NonSerialized] public InputHandler				input;
	[System.NonSerialized] public VillagerSpawner			spawner;

	/// <summary>
	/// Only the actor in slot 0 takes the death-camera path of an exploded death.
	/// </summary>
	public int			slot;
	[System.NonSerialized] public bool		fourthwall;
	/// <summary>
	/// Scale applied to the model when its mob is a boss; 1 leaves it unchanged.
	/// </summary>
	public float		bossScale;
	/// <summary>
	/// Added to the local position of the mob's health bar.
	/// </summary>
	public Vector3		heartOffset;

	public VillagerActor()
	{
		bossScale = 1.0f;
		heartOffset = Vector3.zero;
	}

	//-------------------------------------------------------------------------
	protected virtual void Awake()
	{
		// The components are added first, so the references below find the ones the subclasses
		// add as well (ChickenActor adds its animation handler there).
		AddRuntimeComponents();

		animationhandler			= GetComponent<AnimationHandler>();
		villageranimationhandler	= GetComponent<VillagerAnimationHandler>();
		faction						= GetComponent<VillagerFaction>();
		skill						= GetComponent<VillagerSkill>();
		mortal						= GetComponent<MortalActor>();
		actor						= this;
		hero						= GetComponent<FactionHero>();
		enemy						= GetComponent<FactionEnemy>();
		healthstate					= GetComponent<VillagerHealthState>();
		toon						= GetComponent<VillagerToon>();
		shadow						= GetComponent<VillagerShadow>();
		input						= GetComponent<InputHandler>();
		spawner						= GetComponent<VillagerSpawner>();

		// The packs go to the animation handler, so they are added once it is known.
		AddRuntimeAnimationPacks();
	}

	protected virtual void Start()
	{
	}

	protected virtual void OnDestroy()
	{
	}

	/// <summary>
	/// Called by the faction when it shows or hides the actor.
	/// </summary>
	public virtual void OnActivate(bool bActivate)
	{
	}

	/// <summary>
	/// Every actor is dimmed, outlined, shadowed and touched, so these three are always added.
	/// </summary>
	protected virtual void AddRuntimeComponents()
	{
		RigUtils.AddUniqueComponent<VillagerToon>(gameObject);
		RigUtils.AddUniqueComponent<InputHandler>(gameObject);
		RigUtils.AddUniqueComponent<VillagerShadow>(gameObject);
	}

	protected virtual void AddRuntimeAnimationPacks()
	{
	}

	protected virtual void PrepareDamageEffect()
	{
	}

	//-------------------------------------------------------------------------
	protected virtual void InitIdleAnimList()
	{
	}
	protected virtual void DeinitIdleAnimList()
	{
	}

	protected virtual void InitCelebrationAnimList()
	{
	}
	protected virtual void DeinitCelebrationAnimList()
	{
	}

	protected virtual void InitAttackAnimList()
	{
	}
	protected virtual void DeinitAttackAnimList()
	{
	}

	protected virtual void InitPowerupAttackAnimList()
	{
	}
	protected virtual void DeinitPowerupAttackAnimList()
	{
	}

	//-------------------------------------------------------------------------
	public virtual string[] GetDeathAnimList(AttackType kType)
	{
		return new string[]{};
	}

	protected virtual void RegisterBodyRigs()
	{
	}

	public virtual AttackType GetLastAttackType()
	{
		return AttackType.none;
	}

	/// <summary>
	/// Where the last attack came from; a death by explosion throws the victim away from it.
	/// </summary>
	public virtual Vector3 GetLastAttackPosition()
	{
		return transform.position;
	}

	public virtual float GetHealth()
	{
		return faction.GetHealth();
	}

	public virtual float GetHealthMax()
	{
		return faction.GetHealthMax();
	}

	public virtual void VillagerRun()
	{
	}
	public virtual void VillagerWalk()
	{
	}
	public virtual void VillagerStop()
	{
	}
	public virtual void VillagerStun(bool bStunned)
	{
	}

	/// <summary>
	/// Runs last in MortalActor, after the faction has handled the death.
	/// </summary>
	public virtual void VillagerKilled(AttackType kType, Vector3 vPosition)
	{
		if(healthstate != null)
			healthstate.state = VillagerHealthState.HealthState.dead;
	}
	protected virtual IEnumerator JobDeath(AttackType kType)
	{
		return UnityRuntimeServices.EmptyEnumerator;
	}
	protected virtual IEnumerator JobExploded()
	{
		return UnityRuntimeServices.EmptyEnumerator;
	}

	public virtual void VillagerDamage(VillagerActor kAttacker, int nDamage)
	{
	}
	protected virtual void VillagerVictim(VillagerActor kAttacker, int nDamage)
	{
	}
	protected virtual void VillagerAttacker(VillagerActor kVictim, int nDamage)
	{
	}
	protected virtual void EmitBlood()
	{
	}
	public virtual void VillagerHeal(int amount)
	{
	}
	public virtual void VillagerRevive(int amount)
	{
	}

	public virtual void VillagerAttack()
	{
	}
	public virtual void VillagerAttackEnd()
	{
	}
	public virtual void PlayAttack()
	{
	}
	protected virtual IEnumerator JobAttack()
	{
		return UnityRuntimeServices.EmptyEnumerator;
	}
	protected virtual IEnumerator JobAttackBegin()
	{
		return UnityRuntimeServices.EmptyEnumerator;
	}
	protected virtual IEnumerator JobAttackEnd()
	{
		return UnityRuntimeServices.EmptyEnumerator;
	}
	public virtual void PlayRetreat()
	{
	}
	protected virtual IEnumerator JobRetreat()
	{
		return UnityRuntimeServices.EmptyEnumerator;
	}
	protected virtual IEnumerator JobRetreatBegin()
	{
		return UnityRuntimeServices.EmptyEnumerator;
	}
	protected virtual IEnumerator JobRetreatEnd()
	{
		return UnityRuntimeServices.EmptyEnumerator;
	}

	//-------------------------------------------------------------------------
	// Spawning, for actors that carry a VillagerSpawner
	public virtual IEnumerator JobSpawnBegin()
	{
		return UnityRuntimeServices.EmptyEnumerator;
	}
	public virtual IEnumerator JobSpawnActor(VillagerActor kActor)
	{
		return UnityRuntimeServices.EmptyEnumerator;
	}
	public virtual IEnumerator JobSpawnEnd()
	{
		return UnityRuntimeServices.EmptyEnumerator;
	}

	//-------------------------------------------------------------------------
	protected virtual void OnVillagerFootstep(EventData kEvent)
	{
	}
	protected virtual void OnIdleLapse(EventData kEvent)
	{
	}
	protected virtual void OnCelebrationLapse(EventData kEvent)
	{
	}
	protected virtual void OnStrike(EventData kEvent)
	{
	}
	protected virtual void OnWeaponRelease(EventData kEvent)
	{
	}
	protected virtual void OnWeaponLoad(EventData kEvent)
	{
	}
	protected virtual void OnAttackBegin(EventData kEvent)
	{
	}
	protected virtual void OnAttackEnd(EventData kEvent)
	{
	}

	// Gates and bridges
	protected virtual void OnDestructionBegin(EventData kEvent)
	{
	}
	protected virtual void OnDestructionEnd(EventData kEvent)
	{
	}
	protected virtual void SetActiveBridge(int nIndex)
	{
	}

	public virtual void Introduction(bool bBegin)
	{
	}

	public virtual void Main()
	{
	}
}
