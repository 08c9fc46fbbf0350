/*
 * Two serializable EventData payloads: one pairs a mob with its attack data, the other carries
 * only a mob.
 */
using UnityEngine;
using System;

[System.Serializable]
public class M3MobAttackEvent : EventData
{
	public M3Mob 				mob;
	public M3AttackData 		attack;
	
	public M3MobAttackEvent(M3Mob kMob, M3AttackData kAttack )
	{
		mob = kMob;
		attack = kAttack;
	}
}
[System.Serializable]
public class EventEnemySpotLight : EventData
{
	public M3Mob mob;
	
	public EventEnemySpotLight(M3Mob kMob)
	{
		mob = kMob;
	}
}
