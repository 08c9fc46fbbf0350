using UnityEngine;
using System.Collections;
using UnityScript.Lang;

/// <summary>
/// Base of the helper components on a villager's model (spawner, toon). It finds the actor and,
/// on enemies, the enemy faction on the same GameObject.
/// </summary>
[System.Serializable]
public class VillagerComponent : MonoBehaviour
{
	[System.NonSerialized] public VillagerActor	actor;
	[System.NonSerialized] public FactionEnemy		enemy;

	public VillagerComponent()
	{
	}

	protected virtual void Awake()
	{
		actor = GetComponent<VillagerActor>();
		enemy = GetComponent<FactionEnemy>();
	}

	protected virtual void Start()
	{
		// Read again: the actor may add the faction after this component has woken.
		actor = GetComponent<VillagerActor>();
		enemy = GetComponent<FactionEnemy>();
	}

	protected virtual void OnDestroy()
	{
	}

	//-------------------------------------------------------------------------
	// Spawning (VillagerSpawner)
	public virtual void BeginSpawning()
	{
	}
	protected virtual IEnumerator JobSpawner()
	{
		return UnityRuntimeServices.EmptyEnumerator;
	}
	protected virtual IEnumerator JobSpawn()
	{
		return UnityRuntimeServices.EmptyEnumerator;
	}
	protected virtual void OnCombatState(EventData kEvent)
	{
	}
	protected virtual int UpdateDead()
	{
		return 0;
	}
	protected virtual void RemoveOldestDead()
	{
	}
	protected virtual void RemoveDecomposed()
	{
	}

	//-------------------------------------------------------------------------
	// Rendering (VillagerToon)
	protected virtual IEnumerator JobInitRendererList()
	{
		return UnityRuntimeServices.EmptyEnumerator;
	}
	public virtual bool IsRendering()
	{
		return false;
	}
	public virtual void SetMaterialOutline(float nWidth)
	{
	}
	public virtual void SetMaterialOutline(Color kColor, float nWidth)
	{
	}
	public virtual void SetMaterialColor(Color kColor)
	{
	}
	public virtual void SetDimmer(float nValue)
	{
	}
	protected virtual void OnPerformanceChanged()
	{
	}
	protected virtual void UpdateMaterialShader(bool bForce)
	{
	}
}
