using System;
using UnityEngine;

/// <summary>
/// The field the battle is fought on. villagers is the parent that a killed hero's rig is moved
/// under (out of the formation) until it revives (FactionEscort). When not given in the inspector
/// it is the child "Villagers", made if missing.
/// </summary>
[System.Serializable]
public class Battlefield : MonoBehaviour
{
	[NonSerialized]
	public static Battlefield inst;

	public Transform villagers;

	public Battlefield()
	{
	}

	protected virtual void Awake()
	{
		inst = this;
		if (villagers == null)
		{
			villagers = transform.Find("Villagers");
			if (villagers == null)
			{
				GameObject kVillagers = new GameObject("Villagers");
				villagers = kVillagers.transform;
				villagers.parent = transform;
				villagers.localPosition = Vector3.zero;
			}
		}
	}

	protected virtual void OnDestroy()
	{
		if (inst == this) inst = null;
	}
}
