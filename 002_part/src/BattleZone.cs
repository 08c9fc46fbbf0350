using System;
using UnityEngine;

/// <summary>
/// The battle's lights: the one on the enemies, the one on the heroes and the one casting the
/// shadows. The enemy introduction dims all three to 0.25 and brings them back to 1.0
/// (CombatActors). A light not given in the inspector is made as a child, so the three are always
/// there.
/// </summary>
[System.Serializable]
public class BattleZone : MonoBehaviour
{
	[NonSerialized]
	public static BattleZone inst;

	public Light lightEnemy;
	public Light lightHero;
	public Light lightShadow;

	public BattleZone()
	{
	}

	protected virtual void Awake()
	{
		inst = this;
		if (lightEnemy == null) lightEnemy = MakeLight("LightEnemy");
		if (lightHero == null) lightHero = MakeLight("LightHero");
		if (lightShadow == null) lightShadow = MakeLight("LightShadow");
	}

	protected virtual void OnDestroy()
	{
		if (inst == this) inst = null;
	}

	protected virtual Light MakeLight(string sName)
	{
		Transform kChild = transform.Find(sName);
		if (kChild != null)
		{
			Light kFound = kChild.GetComponent<Light>();
			if (kFound != null) return kFound;
		}
		GameObject kObject = new GameObject(sName);
		kObject.transform.parent = transform;
		return kObject.AddComponent<Light>();
	}
}
