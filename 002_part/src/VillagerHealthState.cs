using UnityEngine;

/// <summary>
/// Where a villager stands between life and death. Run, walk and stop animations only play while it
/// is alive.
/// </summary>
[System.Serializable]
public class VillagerHealthState : MonoBehaviour
{
	/// <summary>
	/// active: alive and fighting; dead: killed; reviving: coming back (alive again); inactive:
	/// alive but not in the fight (the princess); ghosting, deactive: the body of an exploded death,
	/// put back in its place or left hidden; ui: a model shown in the interface.
	/// </summary>
	[System.Serializable]
	public enum HealthState
	{
		active,
		dead,
		reviving,
		inactive,
		ghosting,
		deactive,
		ui
	}

	[System.NonSerialized] public HealthState state;

	public VillagerHealthState()
	{
		state = HealthState.active;
	}

	/// <summary>
	/// False from the death until the revival.
	/// </summary>
	public bool alive
	{
		get { return state != HealthState.dead && state != HealthState.ghosting && state != HealthState.deactive; }
	}
}
