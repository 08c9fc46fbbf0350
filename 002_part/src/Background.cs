using System;
using UnityEngine;

/// <summary>
/// The backdrop of the battle. SetMaterialColor tints the backdrop's materials (the enemy
/// introduction dims it to 0.25 and restores 1.0, CombatActors).
/// </summary>
[System.Serializable]
public class Background : MonoBehaviour
{
	[NonSerialized]
	public static Background inst;

	/// <summary>
	/// The colour last set; white until then.
	/// </summary>
	public Color color = Color.white;

	public Background()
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
	/// Tints every material of the renderers of the backdrop and below it.
	/// </summary>
	public virtual void SetMaterialColor(Color kColor)
	{
		color = kColor;
		foreach (Renderer kRenderer in GetComponentsInChildren<Renderer>(true))
			foreach (Material kMaterial in kRenderer.materials)
				if (kMaterial != null) kMaterial.color = kColor;
	}
}
