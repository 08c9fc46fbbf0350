/*
 * Makes the enemy this component belongs to summon helper mobs during combat. After BeginSpawning,
 * a coroutine waits until the combat position nears the enemy, then runs a first spawn wave. On
 * each NPCStart combat state afterwards, dead spawns get a decomposition round, the earliest-dying
 * one is dropped when all are dead, and decomposed ones are removed. A new wave then refills the
 * list up to the maximum. mobSpawnList records current spawns, dead or alive, and nextSpawn keeps
 * advancing through the spawn table across waves.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class VillagerSpawner : VillagerComponent
{
 	public bool spawnEnabled;

	protected List<MobSpawn> mobSpawnList;
	protected int nextSpawn;

	// initialization
	protected override void Awake()
	{
		base.Awake();

		mobSpawnList = new List<MobSpawn>();
		spawnEnabled = false;
		nextSpawn = 0;
	}
	
	protected override void Start()
	{
		base.Start();

		M3Model.instance.eventCombatState += OnCombatState;
	}
	
	protected override void OnDestroy()
	{
		M3Model.instance.eventCombatState -= OnCombatState;

		base.OnDestroy();
	}

	// public API
	public override void BeginSpawning()
	{
		StartCoroutine(JobSpawner());
	}

	// mob spawning
	protected override IEnumerator JobSpawner()
	{
		M3Combat kCombat = M3Model.instance.GetCombat();
		
		// Polled every 0.2 s; e.g. with the mob at 5000 and a blocking range of 1000, spawning
		// starts once the combat position reaches 4000.
		while(kCombat.GetPosition() < enemy.mob.m_position - enemy.mob.m_type.blockingRange)
		{
			yield return new WaitForSeconds(0.2f);
		}

		yield return new WaitForSeconds(0.1f);

		spawnEnabled = true;

		// Later waves keep counting from this starting index.
		nextSpawn = enemy.mob.m_type.spawns.FirstSpawnIndex(M3Model.instance.GetSpawn(enemy.mob.m_type.spawns.sBase));

		yield return StartCoroutine(JobSpawn());

		kCombat.SpawnInPosition();
	}

	protected override IEnumerator JobSpawn()
	{
		M3Combat kCombat = M3Model.instance.GetCombat();

		// Make sure the target is alive when we start spawning.
		if(enemy.mob.m_health > 0)
		{
			// Pause combat and play spawning (jump) animation.
			kCombat.PauseCombat(M3CombatPauseReason.SPAWN);

			yield return StartCoroutine( actor.JobSpawnBegin() );

			// Dead entries not yet removed still count toward the maximum, so a wave may spawn
			// fewer than max mobs.
			while(mobSpawnList.Count < enemy.mob.m_type.spawns.max)
			{
				MobSpawn kMobSpawn = new MobSpawn();

				int nDistance = 0;

				// Each retry places the mob 1000 further beyond the enemy's position (1000, 2000,
				// ...) and also consumes another spawn-table index.
				while(kMobSpawn.mob == null)
				{
					nDistance = nDistance + 1000;
					kMobSpawn.mob = kCombat.SpawnActiveMob(enemy.mob.m_type.spawns.NextSpawn(nextSpawn++), (int)(enemy.mob.m_position + nDistance));
				}

				mobSpawnList.Add(kMobSpawn);
				
				yield return StartCoroutine( actor.JobSpawnActor( CombatActors.inst.GetActor( kMobSpawn.mob ) ) );
			}

			yield return StartCoroutine( actor.JobSpawnEnd() );

			// Resumes the combat that was paused for SPAWN above.
			kCombat.ContinueCombat(M3CombatPauseReason.SPAWN, HeroIndex.HERO_NONE);
		}
	}

	protected override void OnCombatState(EventData kEvent)
	{
		M3CombatStateEvent kStateEvent = kEvent as M3CombatStateEvent;

		if(kStateEvent.m_state == M3CombatState.NPCStart)
		{
			if(spawnEnabled)
			{
				int nDead = UpdateDead();

				// When every tracked spawn is dead, the one that died earliest is dropped at once,
				// so a replacement can spawn without waiting for decomposition.
				if(nDead == enemy.mob.m_type.spawns.max)
				{
					RemoveOldestDead();
				}

				// Clean out any decomposed NPCs so new could be spawned if applicable.
				RemoveDecomposed();

				if(mobSpawnList.Count < enemy.mob.m_type.spawns.max)
				{
					StartCoroutine(JobSpawn());
				}
			}
		}
	}

	protected override int UpdateDead()
	{
		int nDead = 0;
		
		int nCurrentRound = M3Model.instance.GetCombat().GetRounds();

		foreach(MobSpawn kMobSpawn in mobSpawnList)
		{
			// A spawn whose mob is null counts as dead too.
			if(kMobSpawn.mob == null || kMobSpawn.mob.GetHealth() <= 0)
			{
				// Mark the round in which the dead enemy decomposes.
				if(kMobSpawn.diedRound == -1)
				{
					// Set only once, so later calls don't push the round back; e.g. dying in round
					// 7 with delay 2 gives diedRound 9.
					kMobSpawn.diedRound = nCurrentRound + enemy.mob.m_type.spawns.delay;
				}

				++nDead;
			}
		}

		return nDead;
	}
	
	protected override void RemoveOldestDead()
	{
		// Sentinel above any expected round, so the entry with the smallest diedRound is the one
		// removed.
		int nFirstRound = 9999999;
		int nIndex = 0;

		for(int nMobSpawn = 0; nMobSpawn < mobSpawnList.Count; ++nMobSpawn)
		{
			MobSpawn kMobSpawn = mobSpawnList[nMobSpawn];

			if(kMobSpawn.diedRound < nFirstRound)
			{
				nFirstRound = kMobSpawn.diedRound;
				nIndex = nMobSpawn;
			}
		}

		mobSpawnList.RemoveAt(nIndex);
	}

	protected override void RemoveDecomposed()
	{
		int nCurrentRound = M3Model.instance.GetCombat().GetRounds();

		// Iterating backwards keeps RemoveAt from shifting entries that have not been checked yet.
		for(int nMobSpawn = mobSpawnList.Count - 1; nMobSpawn >= 0; --nMobSpawn)
		{
			MobSpawn kMobSpawn = mobSpawnList[nMobSpawn];

			if( (kMobSpawn.diedRound != -1) && (nCurrentRound >= kMobSpawn.diedRound) )
			{
				mobSpawnList.RemoveAt(nMobSpawn);
			}
		}
	}

	[System.Serializable]
	public class MobSpawn
	{
		public MobSpawn()
		{
			// A value of -1 means the mob has not been seen dead yet.
			diedRound = -1;
		}

		public M3Mob mob;

		public int diedRound;
	}
}
