/*
 * Drives a list of CinematicHandler slides from one component. Awake hands itself to each handler
 * so each can capture its positions and run coroutines, Start calls Begin when beginOnStart is
 * set, and End sends every handler back.
 */
using UnityEngine;

[System.Serializable]
public class UICinematic : MonoBehaviour
{
	public bool beginOnStart = true;
	
	[InspectorArray]
	public CinematicArray cinematicArray;
	
	public virtual void Awake()
	{
		// Handlers need their owner and captured positions before any trigger, which is why this
		// happens in Awake rather than Start.
		foreach (CinematicHandler handler in cinematicArray)
			handler.Awake(this);
	}
	
	public virtual void Start()
	{
		if (beginOnStart)
			Begin();
	}

	public virtual void Begin()
	{
		foreach (CinematicHandler handler in cinematicArray)
			handler.TriggerBegin();	
	}
	
	public virtual void End()
	{
		foreach (CinematicHandler handler in cinematicArray)
			handler.TriggerEnd();
	}
}
