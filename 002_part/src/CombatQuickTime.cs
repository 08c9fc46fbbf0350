/*
 * Shows a quick-time tile. It hides itself in Start. On each model quick-time event, empty data
 * hides it again; otherwise kTile is reinitialised with the model's current quick-time type and
 * shown.
 */
using System;
using UnityEngine;


[System.Serializable]
public class CombatQuickTime : MonoBehaviour
{
	public Match3Tile kTile;
		
	public CombatQuickTime()
	{
	}
	
	public virtual void Awake()
	{
	}
	
	protected virtual void Start()
	{
		M3Model.instance.eventQuickTime += OnQuickTime;
		gameObject.SetActive( false );
	}
	
	public virtual void OnDestroy()
	{
		M3Model.instance.eventQuickTime -= OnQuickTime;
	}
	
	protected virtual void OnQuickTime( EventData kEvent )
	{
		// The handler relies on the event being an M3Events; with "as", any other type gives null
		// here.
		M3Events kEventData = kEvent as M3Events;
		string sData = kEventData.GetData();
		
		if ( sData == string.Empty )
		{
			// no more quick time events
			gameObject.SetActive( false );
		}
		else
		{
			kTile.InitStatic( M3Model.instance.GetQuickTimeType() );
			
			gameObject.SetActive( true );
		}
	}
}
