/*
 * Builds and shows an info card with a 3D actor for enemy types whose first-time flags are not yet
 * completed. On each NPC creation event with an animate mob, it preloads an actor for that mob.
 * Actors are cached by prefab name and parked off to the side until ShowCard puts one into the
 * card's placeholder and slides the card in. CloseCard slides the card out, and HideCard, run when
 * that tween completes, hides the card and the actor and dispatches a spotlight-end event for the
 * shown mob.
 */
using System.Collections.Generic;
using System;

using UnityEngine;

[System.SerializableAttribute]
public class BaseballCard : MonoBehaviour 
{
	public UILabel m_kName;
	public UILabel m_kDesc;

	protected Transform placeholder;
	protected CombatActor actor;
	protected M3Mob mob;

	/// <summary>
	/// Keyed by the mob type's prefab name, so mob types that share a prefab share one actor
	/// instance.
	/// </summary>
	protected Dictionary<string, CombatActor> m_actors;

	public BaseballCard ()
	{
	}

	public virtual void Start ()
	{
		placeholder = RigUtils.FindChild( transform, "ActorPlaceholder" );
		gameObject.SetActive(false);
		m_actors = new Dictionary<string, CombatActor>();
		M3Model.instance.eventCreateNpc += OnCreateNPC;
	}

	public virtual void OnDestroy ()
	{
		M3Model.instance.eventCreateNpc -= OnCreateNPC;
		CombatActor actor = null;
		
		foreach( object item in m_actors.Values )
		{
			actor = (CombatActor)item;
			GameObject.Destroy(actor);
		}
	}

	public virtual void OnCreateNPC( EventData kEvent )
	{
		M3Mob mob = kEvent.data["mob"] as M3Mob;
		if( mob != null && mob.m_type.inanimate == false )
		{
			// The base-type flag is checked first, and the id flag is checked only when the base
			// flag is completed. This way an uncompleted variant of a completed base still gets an
			// actor.
			if( !M3Model.instance.GetFirstTimeHandler().IsCompleted("FIRST_" + mob.m_type.sBase) ) AddActor(mob);
			else if( !M3Model.instance.GetFirstTimeHandler().IsCompleted("FIRST_" + mob.m_type.sId)) AddActor(mob);
		}
	}

	public virtual CombatActor AddActor( M3Mob kMob )
	{
		// This returns null both when the prefab is already cached and when CombatActors has no
		// prefab for it. Callers that need an existing actor go through GetActor instead.
		if( !m_actors.ContainsKey(kMob.m_type.sPrefab) )
		{
			Transform prefab = CombatActors.inst.GetPrefab(kMob.m_type.sPrefab);
			if( prefab != null )
			{
				Transform actorTransform = (Transform)GameObject.Instantiate(prefab, Vector3.zero, Quaternion.identity);
				ParticleSystem[] particles = actorTransform.gameObject.GetComponentsInChildren<ParticleSystem>(true);
				for( int i = 0; i < particles.Length; i++ )
				{
					SetRenderQueue queue = particles[i].gameObject.AddComponent<SetRenderQueue>();
					// Queue 4000 is Unity's Overlay queue, so these particles draw after geometry
					// in lower queues.
					queue.renderQueue = 4000;
				}
				
				CombatActor newActor = actorTransform.GetComponent<CombatActor>();
				newActor.actor.toon.SetMaterialOutline(0.005f);
				if( newActor.actor.healthstate != null ) newActor.actor.healthstate.state = VillagerHealthState.HealthState.ui;
				
				// Parks the new actor at x = -1000 on its local axis, where it stays out of view
				// until ShowCard moves it into the placeholder.
				int FAR_AWAY = -1000;
				Vector3 pos = newActor.transform.localPosition;
				pos.x = (float)FAR_AWAY;
				newActor.transform.localPosition = pos;
				m_actors[kMob.m_type.sPrefab] = newActor;
				
				return newActor;
			}
		}
		return null;
	}

	public virtual CombatActor GetActor( M3Mob kMob )
	{
			return m_actors.ContainsKey(kMob.m_type.sPrefab) ? m_actors[kMob.m_type.sPrefab] : AddActor(kMob);
	}

	public virtual void ShowCard( M3Mob kMob )
	{
		gameObject.SetActive(true);
		Mgr<InputMgr>.inst.PushDialog(InputDialog.CARD, CallableWrapper.From(CloseCard));
		mob = kMob;
		m_kName.text = Mgr<LocalizationMgr>.inst.StringLookup(mob.m_type.sName);
		m_kDesc.text = Mgr<LocalizationMgr>.inst.StringLookup(mob.m_sDesc);
		
		int FAR_AWAY = -1000;
		Vector3 temp = gameObject.transform.localPosition;
		temp.x = (float)FAR_AWAY;
		gameObject.transform.localPosition = temp;
		
		temp = gameObject.transform.localPosition;
		float START_Y = 0;
		temp.y = (float)START_Y;
		gameObject.transform.localPosition = temp;
		
		iTween.MoveTo(gameObject, iTween.Hash("x", 0, "time", 0.4f, "islocal", true, "easeType", "easeOutQuad"));
		
		actor = GetActor(kMob);
		actor.transform.parent = placeholder;
		actor.transform.localPosition = Vector3.zero;
		actor.transform.localRotation = Quaternion.Euler(0, 300.0f, 0);
		actor.transform.localScale = new Vector3(200.0f, 200.0f, 200.0f);
		actor.gameObject.SetActive(true);
		RigUtils.ReassignLayer(gameObject, LayerMask.NameToLayer("UiOverlays"));
	}

	public virtual void CloseCard()
	{
		Mgr<InputMgr>.inst.PopDialog(InputDialog.CARD);
		iTween.MoveTo(gameObject, iTween.Hash("x", 1200, "time", 0.3f, "islocal", true, "easeType", "easeInQuad", "oncomplete", "HideCard"));
	}

	/// <summary>
	/// Runs as the oncomplete callback of CloseCard's tween and uses the mob and actor that
	/// ShowCard stored, so ShowCard must have run first.
	/// </summary>
	protected virtual void HideCard()
	{
		gameObject.SetActive(false);
		actor.gameObject.SetActive(false);
		EventEnemySpotLight kEvent = new EventEnemySpotLight(mob);
		M3Model.instance.eventEnemySpotLightEnd.Dispatch(kEvent);
	}
}
