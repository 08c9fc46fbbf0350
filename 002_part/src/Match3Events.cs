/*
 * Event payloads for the match-3 game: damage between two actors, a death with its attack type and
 * position, an enemy carrying its mob, and a generic string message. Each one stores only what its
 * constructor receives.
 */
using System;
using DordaZo;
using UnityEngine;

[System.Serializable]
public class M3DamageEvent : EventData
{
	public VillagerActor victim;
	public VillagerActor attacker;
	public int damage;
	
	public M3DamageEvent(VillagerActor kVictim, VillagerActor kAttacker, int nDamage)
	{
		victim = kVictim;
		attacker = kAttacker;
		damage = nDamage;
	}
}

[System.Serializable]
public class M3DeathEvent : EventData
{
	public VillagerActor.AttackType type;
	public Vector3 position;
	/// <summary>
	/// The two-argument constructor leaves hero at HERO_NONE; only the three-argument form sets it.
	/// </summary>
	public HeroIndex hero = HeroIndex.HERO_NONE;
	public M3DeathEvent(VillagerActor.AttackType kType, Vector3 vPosition)
	{
		type = kType;
		position = vPosition;
	}

	public M3DeathEvent(HeroIndex kHero, VillagerActor.AttackType kType, Vector3 vPosition)
	{
		hero = kHero;
		type = kType;
		position = vPosition;
	}
	
	
}

[System.Serializable]
public class M3EnemyEvent : EventData
{
	public M3Mob m_MobData;
	
	/// <summary>
	/// Leaves m_MobData null.
	/// </summary>
	public M3EnemyEvent() : base() {}
	public M3EnemyEvent(M3Mob kMob) { m_MobData = kMob; }
}

[System.Serializable]
public class M3Events : EventData
{
	public string m_data;
	
	public M3Events() {}
	public M3Events(string data) { m_data = data; }
	
	public virtual string GetData() { return m_data; }
	
}
