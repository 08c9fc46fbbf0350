using System;
using UnityEngine;

/// <summary>
/// The ground of the battle. SetMaterialColor tints the ground's materials (the enemy introduction
/// dims it to 0.25 and restores 1.0, CombatActors).
/// </summary>
[System.Serializable]
public class Battleground : MonoBehaviour
{
	[NonSerialized]
	public static Battleground inst;

	/// <summary>
	/// The colour last set; white until then.
	/// </summary>
	public Color color = Color.white;

	public Battleground()
	{
	}

	protected virtual void Awake()
	{
		inst = this;
	}

	protected virtual void OnDestroy()
	{
		if (inst == this) inst = null;
	}

	/// <summary>
	/// Tints every material of the renderers of the ground and below it.
	/// </summary>
	public virtual void SetMaterialColor(Color kColor)
	{
		color = kColor;
		foreach (Renderer kRenderer in GetComponentsInChildren<Renderer>(true))
			foreach (Material kMaterial in kRenderer.materials)
				if (kMaterial != null) kMaterial.color = kColor;
	}
}
