/*
 * Combat actor for destruction mobs; every override only calls the base.
 */
using UnityEngine;

[System.Serializable]
public class CombatDestruction : CombatActor
{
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
}
