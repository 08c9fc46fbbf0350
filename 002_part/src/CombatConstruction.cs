/*
 * Combat actor for construction mobs: damage is forwarded to the victim's VillagerDamage as zero,
 * and DestroyGameObject does nothing, keeping the object; other overrides only call the base.
 */
using UnityEngine;

[System.Serializable]
public class CombatConstruction : CombatActor
{
	public CombatConstruction()
	{
	}
	
	protected override void Awake()
	{
		base.Awake();
	}
	
	protected override void Start()
	{
		base.Start();
	}
	
	protected override void OnDestroy()
	{
		base.OnDestroy();
	}
	
	public override void SetMob(M3Mob mob)
	{
		base.SetMob(mob);
	}
	
	override protected void OnDamage(EventData kEvent)
	{
		M3DamageEvent kM3DamageEvent = kEvent as M3DamageEvent;
		kM3DamageEvent.victim.VillagerDamage(kM3DamageEvent.attacker, 0);
	}	
	
	virtual protected void OnWood(EventData kEvent)
	{
	}
	
	virtual protected void OnStone(EventData kEvent)
	{
	}
	
	override protected void DestroyGameObject()
	{
	}
}
