/*
 * Drives how a mortal villager looks and sounds in battle. Awake sets the animation-name lists and
 * sound keys. Start attaches the blood, stun and damage-label props and subscribes to animation
 * events. After that, gameplay calls (move, stun, damage, heal, revive, death, attack, retreat,
 * introduction) are answered by playing sounds, effects and animations on numbered layers: 0 for
 * idle, 3 for dizzy, 5 for locomotion and celebration, 6 for hurt, and 8 and 9 for death. Attack
 * and retreat each run as a coroutine chain that interleaves faction and skill steps. OnDestroy
 * removes the subscriptions Start made, using the same list fields, so those lists must not be
 * reassigned in between.
 */
using UnityEngine;
using System.Collections;
using CyvoRa;

[RequireComponent(typeof(VillagerAnimationHandler))]
[System.Serializable]
public class MortalActor : VillagerActor
{
	/// <summary>
	/// Static, so one switch covers every instance; EmitBlood checks it before emitting particles.
	/// </summary>
	[System.NonSerialized] public static bool			bloodEnabled = true;

	/// <summary>
	/// Keys passed to SoundMgr.PlayFx. This class assigns only sndHit and sndFall, yet it plays
	/// sndHurt, sndDeath and sndFootstep, so those three need values before they are used.
	/// </summary>
	[System.NonSerialized] public string          sndAttack;
	[System.NonSerialized] public string          sndStrike;
	[System.NonSerialized] public string          sndHurt;
	[System.NonSerialized] public string          sndDeath;
	[System.NonSerialized] public string          sndHit;
	[System.NonSerialized] public string          sndFall;
	[System.NonSerialized] public string          sndFootstep;
	
	/// <summary>
	/// Awake does not set animlistIdle, animlistAttackUpper or animlistCelebration, but Start's
	/// Init methods run foreach over them, so they must be non-null before Start or it throws.
	/// </summary>
	[System.NonSerialized] public string[]        animlistIdle;
	[System.NonSerialized] public string[]        animlistAttackUpper;
	[System.NonSerialized] public string[]        animlistAttackLower;
	[System.NonSerialized] public string[]        animlistAttackPowerup;
	[System.NonSerialized] public string[]        animlistExplodeDeath;
	[System.NonSerialized] public string[]        animlistDead;
	[System.NonSerialized] public string[]			animlistHurt;
	[System.NonSerialized] public string[]			animlistCelebration;
	[System.NonSerialized] public string          animRun;
    [System.NonSerialized] public string          animWalk;

	//-------------------------------------------------------------------------
	[System.NonSerialized] protected static string textStun;
	/// <summary>
	/// Static caches shared by all instances; Start fills each one only while it is null or empty.
	/// </summary>
	[System.NonSerialized] protected static string textBlocked;

	//-------------------------------------------------------------------------
	protected VillagerStun 			stunProp;
	protected VillagerBlood 		bloodProp;
	/// <summary>
	/// Acquired through PrepareDamageEffect; VillagerAttacker moves it onto the victim and pulses
	/// it when this actor deals damage.
	/// </summary>
	protected EffectsHandler 		damageEffect;
	protected DamageIndicator 		damageIndicator;
	/// <summary>
	/// A second instance of the same prefab, used only for the stun text, so it never replaces the
	/// damage or heal number shown by damageIndicator.
	/// </summary>
	protected DamageIndicator 		damageLabel;
	protected EffectsHandler 		healEffect;
    protected string                boneChest;
    protected string                bonePelvis;
	/// <summary>
	/// Added on the pelvis bone in Start; JobExploded turns on its ground sound once the ragdoll is
	/// falling.
	/// </summary>
	protected VillagerCollision 	collision;

	//-------------------------------------------------------------------------
	protected override void Awake()
	{
        // Runs the base setup first, then overrides the defaults below.
        base.Awake();

        // Empty rather than null, so the powerup subscribe and unsubscribe loops run zero times
        // without throwing.
        animlistAttackPowerup 	= new string[]{};
		animlistExplodeDeath	= new[]{"explodeDeath"};
		animlistDead			= new[]{"dead"};
		animlistHurt			= new[]{"hurt1", "hurt2", "hurt3"};
		animRun					= "run";
		// Walking uses the "jog" clip, which Start slows to 0.75 speed.
		animWalk				= "jog";
		boneChest               = "bone_chest";
		bonePelvis              = "bone_pelvis";
	    sndHit					= "MortalHit";
	    sndFall					= "MortalFall";
	}

	protected override void Start()
	{
		// Awake has already filled the name lists used below, and the props are found through
		// BootMgr prefabs.
		base.Start();

		//Prep props
		bloodProp        = RigUtils.AttachProp<VillagerBlood>((GameObject)BootMgr.inst.FindPrefab("BloodParticles"), transform, boneChest);
		// Attached without a bone name, unlike the blood prop, which follows the chest bone.
		stunProp         = RigUtils.AttachProp<VillagerStun>((GameObject)BootMgr.inst.FindPrefab("StunWithStars"), transform);
		// Both labels are parented to the actor's parent rather than to the actor itself.
		damageIndicator  = RigUtils.AttachProp<DamageIndicator>((GameObject)BootMgr.inst.FindPrefab("DamageLabel"), transform.parent, false);
		damageLabel      = RigUtils.AttachProp<DamageIndicator>((GameObject)BootMgr.inst.FindPrefab("DamageLabel"), transform.parent, false);
		healEffect       = Mgr<EffectsMgr>.inst.AcquireEffect("HealEffect");

		// Virtual step, so a subclass can swap in a different damage effect.
		PrepareDamageEffect();

		//Register limbs
		RegisterBodyRigs();

		animationhandler.AnimationSpeed(animWalk, 0.75f);
		// Each of these four subscriptions has a matching removal in OnDestroy.
		villageranimationhandler.eventVillagerFootstep 	+= OnVillagerFootstep;
		villageranimationhandler.eventStrike 				+= OnStrike;
		villageranimationhandler.eventProjectileRelease	+= OnWeaponRelease;
		villageranimationhandler.eventProjectileLoad		+= OnWeaponLoad;

		// Must run after the lists are set, because each entry's events are fetched by name.
		InitIdleAnimList();
		InitCelebrationAnimList();
		InitAttackAnimList();
		InitPowerupAttackAnimList();

		villageranimationhandler.ApplyRigAnimList(2, animlistExplodeDeath);
		villageranimationhandler.ApplyRigAnimList(2, animlistDead);

		collision = RigUtils.AddUniqueComponent<VillagerCollision>(RigUtils.FindChild(transform, bonePelvis).gameObject);
		// Only the first instance to start performs the lookup; later ones reuse the static text.
		if(string.IsNullOrEmpty(textStun)) 		textStun 	= Mgr<LocalizationMgr>.inst.StringLookup("VillagerStun");
		if(string.IsNullOrEmpty(textBlocked)) 	textBlocked = Mgr<LocalizationMgr>.inst.StringLookup("VillagerMissed");
	}
    protected override void OnDestroy()
    {
	    // Mirrors Start in reverse: handlers are removed before base.OnDestroy runs.
	    villageranimationhandler.eventVillagerFootstep -= OnVillagerFootstep;
		villageranimationhandler.eventStrike -= OnStrike;
		villageranimationhandler.eventProjectileRelease -= OnWeaponRelease;
		villageranimationhandler.eventProjectileLoad -= OnWeaponLoad;

		DeinitIdleAnimList();
		DeinitCelebrationAnimList();
		DeinitAttackAnimList();
		DeinitPowerupAttackAnimList();
        base.OnDestroy();
    }
	public override void OnActivate(bool bActivate)
	{
		if(bActivate)
		{
			// Starts idle on layer 0; OnIdleLapse keeps it going after this.
			animationhandler.Randomize(animationhandler.PlayLayer(0, animlistIdle));
		}
		else
		{
			animationhandler.StopLayer(0);
		}
		base.OnActivate(bActivate);
	}

	protected override void AddRuntimeComponents()
	{
		base.AddRuntimeComponents();

		//Add missing components
		RigUtils.AddUniqueComponent<VillagerHealthState>(gameObject);
	}
	protected override void PrepareDamageEffect()
	{
	    damageEffect = Mgr<EffectsMgr>.inst.AcquireEffect("DamageEffect");
	}

	//-------------------------------------------------------------------------
	protected override void InitIdleAnimList()
	{
		AnimationHandler.AnimEvents animevents = null;
		// Every idle clip's lapse event calls OnIdleLapse, which replays the idle list on layer 0.
		foreach(string entry in animlistIdle)
		{
			animevents = animationhandler.GetAnimEvents(entry);
			animevents.eventLapse += OnIdleLapse;
		}
	}
	protected override void DeinitIdleAnimList()
	{
		AnimationHandler.AnimEvents animevents = null;
		foreach(string entry in animlistIdle)
		{
			animevents = animationhandler.GetAnimEvents(entry);
			animevents.eventLapse -= OnIdleLapse;
		}
	}

	protected override void InitCelebrationAnimList()
	{
		AnimationHandler.AnimEvents animevents = null;
		foreach(string entry in animlistCelebration)
		{
			animevents = animationhandler.GetAnimEvents(entry);
			animevents.eventLapse += OnCelebrationLapse; 
		}
	}
	protected override void DeinitCelebrationAnimList()
	{
		AnimationHandler.AnimEvents animevents = null;
		foreach(string entry in animlistCelebration)
		{
			animevents = animationhandler.GetAnimEvents(entry);
			animevents.eventLapse -= OnCelebrationLapse; 
		}
	}

	protected override void InitAttackAnimList()
	{
		AnimationHandler.AnimEvents animevents = null;
		// Only the upper attack list is hooked; animlistAttackLower is never subscribed in this
		// class. When an attack clip ends, OnAttackEnd leads to VillagerAttackEnd and then to
		// PlayRetreat.
		foreach(string entry in animlistAttackUpper)
		{
			animevents = animationhandler.GetAnimEvents(entry);
			animevents.eventBegin 	+= OnAttackBegin;
			animevents.eventEnd 	+= OnAttackEnd;
		}
	}
	protected override void DeinitAttackAnimList()
	{
		AnimationHandler.AnimEvents animevents = null;
		foreach(string entry in animlistAttackUpper)
		{
			animevents = animationhandler.GetAnimEvents(entry);
			animevents.eventBegin 	-= OnAttackBegin;
			animevents.eventEnd 	-= OnAttackEnd; 
		}
	}

	protected override void InitPowerupAttackAnimList()
	{
		AnimationHandler.AnimEvents animevents = null;
		foreach(string entry in animlistAttackPowerup)
		{
			animevents = animationhandler.GetAnimEvents(entry);
			animevents.eventBegin	+= OnAttackBegin;
			animevents.eventEnd		+= OnAttackEnd;
		}
	}
	protected override void DeinitPowerupAttackAnimList()
	{
		AnimationHandler.AnimEvents animevents = null;
		foreach(string entry in animlistAttackPowerup)
		{
			animevents = animationhandler.GetAnimEvents(entry);
			animevents.eventBegin	-= OnAttackBegin;
			animevents.eventEnd 	-= OnAttackEnd; 
		}
	}

	//-------------------------------------------------------------------------
	public override string[] GetDeathAnimList(AttackType kType)
	{
		// Ignores kType and always returns the single "death" clip.
		return new []{"death"};
	}

	//--------------------------------------------------------------------------
	//For each body part we need to rig, call BodyPartRig() here
	protected override void RegisterBodyRigs()
	{
	}

	public override void VillagerRun()
	{
		// The guard stops an inactive or dead actor from restarting locomotion on layer 5.
		if(gameObject.activeInHierarchy && healthstate.alive)
			animationhandler.Randomize(animationhandler.PlayLayer(5, animRun));
	}
	public override void VillagerWalk()
	{
		if(gameObject.activeInHierarchy && healthstate.alive)
			animationhandler.Randomize(animationhandler.PlayLayer(5, animWalk));
	}
	public override void VillagerStop()
	{
		if(gameObject.activeInHierarchy && healthstate.alive)
			animationhandler.StopLayer(5);
	}
	public override void VillagerStun(bool bStunned)
	{
		if(bStunned)
		{
			// Layer 3 is also used by JobDeath for its dizzy lead-in.
			animationhandler.Randomize(animationhandler.PlayLayer(3,"dizzy"));
			damageLabel.Set(textStun, 0.5f);
			stunProp.Play();
		}
		else
		{
			animationhandler.StopLayer(3);
			stunProp.Stop();
		}
	}
	public override void VillagerKilled(AttackType kType, Vector3 vPosition)
	{
		switch(kType)
		{
			case AttackType.explosion:
				// The explosion path needs a Rigidbody in the children for the ragdoll; without
				// one it falls back to a plain death clip and the death sound.
				Rigidbody explodingJob = GetComponentInChildren<Rigidbody>();
				if(explodingJob != null)
				{
					animationhandler.StopAllLayers();
					animationhandler.PlayLayer(8, ArrayUtils.RandomItem(animlistDead));
					animationhandler.PlayLayer(9, ArrayUtils.RandomItem(animlistExplodeDeath));
					RigUtils.EnableRagdoll(gameObject, true, true, true);
					// The impulse is 300 plus OlMathUtils.RandomFloat(400f). Its origin is one
					// unit from the body toward vPosition and 1.75 units lower, so the body is
					// pushed away from the blast and upward. For example, a blast to the right
					// puts the origin right and below, which throws the body left and up. With a
					// radius of 0, the full force applies regardless of distance.
					explodingJob.AddExplosionForce(OlMathUtils.RandomFloat(400f)+300f, explodingJob.transform.position+(vPosition-explodingJob.transform.position).normalized+new Vector3(0,-1.75f,0), 0f, 0f, ForceMode.Impulse);
					StartCoroutine(JobExploded());
				}
				else
				{
					animationhandler.PlayLayer(8, ArrayUtils.RandomItem(GetDeathAnimList(kType)));
					Mgr<SoundMgr>.inst.PlayFx(sndDeath);
				}
				break;

			case AttackType.fire:
			case AttackType.melee:
			case AttackType.projectile:
			default:
				// Every non-explosion kill goes through the delayed JobDeath sequence.
				StartCoroutine(JobDeath(kType));
				break;
		}

        if (faction.IsBoss())
        {
            Mgr<SoundMgr>.inst.PlayFx("BossDefeated");
        }

		// Clears any stun stars still showing when the actor dies.
		stunProp.Stop();

		faction.VillagerKilled(kType, vPosition);

		base.VillagerKilled(kType, vPosition);
	}
	protected override IEnumerator JobDeath(AttackType kType)
	{
		Mgr<SoundMgr>.inst.PlayFx(sndDeath);
		animationhandler.Randomize(animationhandler.PlayLayer(3,"dizzy"));
		// A random delay of 0.5 to 1.5 seconds, during which layer 3 keeps playing dizzy before
		// the death clip starts on layer 8.
		yield return new WaitForSeconds(OlMathUtils.RandomRangeFloat(0.5f, 1.5f));
		animationhandler.PlayLayer(8, ArrayUtils.RandomItem(GetDeathAnimList(kType)));
	}
	protected override IEnumerator JobExploded()
	{
		Transform parent = null;
		// Only slot 0 gets the death-camera sequence. It increments BattleCamera.inst.deaths here,
		// and the matching decrement at the end is reached only through the fourthwall flag.
		if(slot == 0)
		{
			yield return null;
			BattleCamera.inst.deaths++;
			yield return null;
			fourthwall = true;
			Mgr<SoundMgr>.inst.PlayFx("FourthWallDeaths");
			RigUtils.ReassignLayer(gameObject, LayerMask.NameToLayer("Death"));
			if(enemy != null)
			{
				// The old parent is saved so it can be restored after the death-camera shot.
				parent = transform.parent;
				transform.parent = BattleCamera.inst.deathcam.transform;
			}
		}
		else
		{
			Mgr<SoundMgr>.inst.PlayFx(sndDeath);
		}
		// Total timing: 0.5 s, then layer 9 stops over 2.5 s, then another 4.5 s wait before all
		// layers stop.
		yield return new WaitForSeconds(0.5f);

		collision.playGroundSound = true;
		animationhandler.StopLayer(9, 2.5f);
		yield return new WaitForSeconds(4.5f);
		animationhandler.StopAllLayers();

		if(fourthwall)
		{
			if(enemy != null)
			{
				// If the enemy exists but the saved parent was null, the parent and health state
				// are left unchanged.
				if(parent != null)
				{
					transform.parent = parent;
					healthstate.state = VillagerHealthState.HealthState.ghosting;
				}
			}
			else healthstate.state = VillagerHealthState.HealthState.deactive;
			BattleCamera.inst.deaths--;
		}
	}
	public override void VillagerDamage(VillagerActor kAttacker, int nDamage)
	{
		// The victim side runs first. The attacker's mortal then pulses its own damage effect at
		// this actor's position.
		VillagerVictim(kAttacker, nDamage);
		if(kAttacker != null)
		{
			kAttacker.mortal.VillagerAttacker(actor, nDamage);
		}
	}
	protected override void VillagerVictim(VillagerActor kAttacker, int nDamage)
	{
		// Red color-tag prefix for the indicator text.
		string redtext = "[FF0000]";
		// Zero damage counts as blocked: it shows the missed text and plays the block sound
		// instead of a number.
		if(nDamage == 0)
		{
			damageIndicator.Set(redtext+textBlocked);
			Mgr<SoundMgr>.inst.PlayFx("BossBlock");
		}
		else
		{
			damageIndicator.Set(redtext+nDamage);
			// With a null attacker, only the number is shown. Fire damage shows the number but
			// plays no hurt animation, sound or blood.
			if(kAttacker != null)
			{
				switch(kAttacker.GetLastAttackType())
				{
					case AttackType.explosion:
					case AttackType.melee:
					case AttackType.projectile:
						Mgr<SoundMgr>.inst.PlayFx(sndHurt);
						animationhandler.PlayLayer(6, animlistHurt);
						EmitBlood();
						break;

					case AttackType.fire:
						break;
				}
			}

		}
	}
	protected override void VillagerAttacker(VillagerActor kVictim, int nDamage)
	{
		damageEffect.transform.position = kVictim.transform.position;
		damageEffect.Pulse();
	}
	protected override void EmitBlood()
	{
		if(bloodEnabled)
		bloodProp.Emit(10);
	}
	public override void VillagerHeal(int amount)
	{
		// A heal of zero still shows "0" and pulses the effect; a negative amount shows nothing.
		if(amount >= 0)
		{
			damageIndicator.Set("[00EC00]"+amount);
			healEffect.transform.position = transform.position;
			healEffect.Pulse();
		}
	}
	public override void VillagerRevive(int amount)
	{
		faction.VillagerRevive(amount);
		// The faction is told about every revive, but the green number appears only for a positive
		// amount.
		if(amount > 0) damageIndicator.Set("[00EC00]"+amount);
	}
	
	public override void VillagerAttack()
	{
		PlayAttack();
	}
	public override void VillagerAttackEnd()
	{
		PlayRetreat();
	}
	public override void PlayAttack()
	{
		// The skill is prepared before the coroutine chain starts.
		skill.PrepareAttack();
		StartCoroutine(JobAttack());
	}
	protected override IEnumerator JobAttack()
	{
		// Each yielded StartCoroutine waits for the inner job to finish. The order is faction
		// begin, skill begin, skill end, faction end, so skill steps are nested inside faction
		// steps.
		yield return StartCoroutine(JobAttackBegin());
		yield return StartCoroutine(JobAttackEnd());
	}
	protected override IEnumerator JobAttackBegin()
	{
		yield return StartCoroutine(faction.JobAttackBegin());
		yield return StartCoroutine(skill.JobAttackBegin());
	}
	protected override IEnumerator JobAttackEnd()
	{
		yield return StartCoroutine(skill.JobAttackEnd());
		yield return StartCoroutine(faction.JobAttackEnd());
	}
	public override void PlayRetreat()
	{
		StartCoroutine(JobRetreat());
	}
	protected override IEnumerator JobRetreat()
	{
		// Same nesting as the attack chain: faction begin, skill begin, skill end, faction end.
		yield return StartCoroutine(JobRetreatBegin());
		yield return StartCoroutine(JobRetreatEnd());
	}
	protected override IEnumerator JobRetreatBegin()
	{
		yield return StartCoroutine(faction.JobRetreatBegin());
		yield return StartCoroutine(skill.JobRetreatBegin());
	}
	protected override IEnumerator JobRetreatEnd()
	{
		yield return StartCoroutine(skill.JobRetreatEnd());
		yield return StartCoroutine(faction.JobRetreatEnd());
	}

	//-------------------------------------------------------------------------
	protected override void OnVillagerFootstep(EventData kEvent)
	{
		Mgr<SoundMgr>.inst.PlayFx(sndFootstep);
	}

	protected override void OnIdleLapse(EventData kEvent)
	{
		// Unlike OnActivate, the replay is not passed through Randomize.
		animationhandler.PlayLayer(0, animlistIdle);
	}
	protected override void OnCelebrationLapse(EventData kEvent)
	{
		// Layer 5 is shared with run and walk, so VillagerStop also ends a celebration.
		animationhandler.PlayLayer(5, animlistCelebration);
	}
	protected override void OnStrike(EventData kEvent)
	{
		faction.VillagerStrike();
	}
	protected override void OnWeaponRelease(EventData kEvent)
	{
	}
	protected override void OnWeaponLoad(EventData kEvent)
	{
	}
	protected override void OnAttackBegin(EventData kEvent)
	{
	}
	protected override void OnAttackEnd(EventData kEvent)
	{
		// The end of an attack clip triggers the retreat chain.
		VillagerAttackEnd();
	}

	public override void Introduction(bool bBegin)
	{
		if(bBegin)
		{
			// Celebration plays on layer 5; the end branch tells the faction first and then stops
			// that layer.
			animationhandler.Randomize(animationhandler.PlayLayer(5, animlistCelebration));
			faction.Introduction(true);
		}
		else
		{
			faction.Introduction(false);
			animationhandler.StopLayer(5);
		}
	}

	public override void Main()
	{
	}
}
