/*
 * Shows the level's wood count, GetLevelWood(false), and refreshes it on the model's wood event.
 * Real events while active also play a sound and particles, stopped two seconds later. The null
 * call in Start fills the label silently.
 */
using System;
using UnityEngine;


[System.Serializable]
public class DiamondMeter : MonoBehaviour
{
	public UILabel 		txtDiamond;
	
	public HudPlacement kHudPlacement;
	protected float fStartX;
	
		
	public ParticleSystem kDiamondParticles;
	
	
	public virtual void Start()
	{
		M3Model.instance.eventWood += OnWood;
	
		OnWood(null);
		
		fStartX = gameObject.transform.localPosition.x;
	}
	
	public void OnDestroy()
	{
		M3Model.instance.eventWood -= OnWood;
	}
	
	protected void OnWood( EventData kEvent )
	{
		
		txtDiamond.text = M3Model.instance.GetLevelWood(false).ToString();
			
		// A null event, as from Start, or an inactive object updates only the label.
		if ( kEvent != null && gameObject.activeSelf )
		{
			Mgr<SoundMgr>.inst.PlayFx("DiamondCollected");
			
			kDiamondParticles.Play();
			
			// Each event schedules its own stop two seconds after it fires.
			Invoke("StopParticles", 2 );
		}
		
		kHudPlacement.UpdateHudLocation();
	}
	
	protected void StopParticles()
	{
		kDiamondParticles.Stop();
	}
}
