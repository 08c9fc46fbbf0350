/*
 * Plays a critical-hit effect made of four child parts (glaive, glaiveGlow, ring and ringGlow),
 * which Awake finds by name. Start makes each part transparent and deactivates the object. Play
 * reactivates it, resets the parts to transparent and fades each to full alpha over 0.25 s with
 * LeanTween. Stop only deactivates.
 */
using UnityEngine;
using System;
using DordaZo;
using Boo.Lang;
using UnityScript.Lang;

[Serializable]
public class CriticalAttack : MonoBehaviour
{
	protected Transform glaive;
	protected Transform glaiveGlow;
	protected Transform ring;
	protected Transform ringGlow;
	
	public CriticalAttack() {}
	
	public virtual void HeroHealth() {}
	
	protected virtual void Awake()
	{
		glaive = transform.FindChild("glaive");
		glaiveGlow = transform.FindChild("glaiveGlow");
		ring = transform.FindChild("ring");
		ringGlow = transform.FindChild("ringGlow");
	}
	
	protected virtual void Start()
	{
		Color material;
		
		// Color is a struct, so it is copied, changed and written back to the material.
		material = glaive.renderer.material.color;
		material.a = 0;
		glaive.renderer.material.color = material;
		
		material = glaiveGlow.renderer.material.color;
		material.a = 0;
		glaiveGlow.renderer.material.color = material;
		
		material = ring.renderer.material.color;
		material.a = 0;
		ring.renderer.material.color = material;
		
		material = ringGlow.renderer.material.color;
		material.a = 0;
		ringGlow.renderer.material.color = material;
		
		this.gameObject.SetActive(false);
	}
	
	public virtual void OnDestroy()
	{
		
	}
	
	public virtual void Play()
	{
		this.gameObject.SetActive(true);
		
		Color material;
		
		// Resetting alpha to 0 makes every Play fade in from transparent, even after an earlier
		// fade has finished.
		material = glaive.renderer.material.color;
		material.a = 0;
		glaive.renderer.material.color = material;
		
		material = glaiveGlow.renderer.material.color;
		material.a = 0;
		glaiveGlow.renderer.material.color = material;
		
		material = ring.renderer.material.color;
		material.a = 0;
		ring.renderer.material.color = material;
		
		material = ringGlow.renderer.material.color;
		material.a = 0;
		ringGlow.renderer.material.color = material;
		LeanTween.alpha(glaive.gameObject, 1, 0.25f);
		LeanTween.alpha(ring.gameObject, 1, 0.25f);
		LeanTween.alpha(glaiveGlow.gameObject, 1, 0.25f);
		LeanTween.alpha(ringGlow.gameObject, 1, 0.25f);
	}
	
	public virtual void Stop()
	{
		this.gameObject.SetActive(false);
	}
}
