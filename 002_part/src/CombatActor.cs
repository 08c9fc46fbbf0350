/*
 * Links a scene object to a combat mob and keeps the two in step. SetMob unsubscribes every
 * handler from the previous mob, then subscribes them all to the new one and pushes the mob onto
 * the actor's enemy. Subclasses override the empty On* handlers to react. The slot sets the z
 * position and the mob's position sets x. Camera move events are subscribed in Start and removed
 * in OnDestroy. Removal clears the mob and destroys the object at most once.
 */
using System; 
using UnityEngine; 
using Object = UnityEngine.Object; 
using Random = UnityEngine.Random; 
public class CombatActor:MonoBehaviour{
	[NonSerialized]
	public static float SLOT_WIDTH = 2.5f;
	[NonSerialized]
	public static float SLOT_OFFSET = 1.5f;
	public string DEBUGDATA;
	[NonSerialized]
	public M3Mob m_mob;
	[NonSerialized]
	public VillagerActor actor;
	protected bool m_destroyed;
	protected virtual void Awake(){
		// Needs a child at "Actor/Model" that has a VillagerActor; if Find returns null, this line
		// throws a NullReferenceException.
		actor = transform.Find("Actor/Model").GetComponent<VillagerActor>();
		m_destroyed = false;
	}
	protected virtual void Start(){
		M3Model.instance.eventMove += OnCameraMove;
		M3Model.instance.eventMoveBackground += OnCameraMove;
		// Stays disabled until a mob is assigned, and SetMob switches this on and off as the mob
		// changes.
		enabled = (m_mob != null);
	}
	protected virtual void OnDestroy(){
		M3Model.instance.eventMove -= OnCameraMove;
		M3Model.instance.eventMoveBackground -= OnCameraMove;
		// Runs SetMob(null) and then DestroyGameObject, whose m_destroyed flag stops a second
		// Destroy after an earlier removal.
		OnRemove(null);
	}
	public virtual void Activate(){
		UpdatePosition();
	}
	protected virtual void OnCameraMove(EventData kEvent){
	}
	public virtual void SetMob(M3Mob mob){
		// Unsubscribing first means a replaced mob can no longer call into this object.
		if(m_mob != null){
			m_mob.eventState -= OnState;
			m_mob.eventAttack -= OnAttack;
			m_mob.eventDamage -= OnDamage;
			m_mob.eventHeal -= OnHeal;
			m_mob.eventKilled -= OnKilled;
			m_mob.eventReward -= OnReward;
			m_mob.eventPrepAttack -= OnPrepAttack;
			m_mob.eventMove -= OnMove;
			m_mob.eventRemove -= OnRemove;
			m_mob.eventKnockBack -= OnKnockback;
			m_mob.eventStun -= OnStun;
			m_mob.eventShield -= OnShield;
			m_mob.eventDamageMultiplier -= OnDamageMultiplier;
			m_mob = null;
			actor.enemy.mob = null;
			enabled = false;
		}
		m_mob = mob;
		if(m_mob != null){
			enabled = true;
			// UpdatePosition reads m_mob, so it runs only after the mob is assigned.
			UpdatePosition();
			actor.enemy.mob = m_mob;
			m_mob.eventState += OnState;
			m_mob.eventAttack += OnAttack;
			m_mob.eventHeal += OnHeal;
			m_mob.eventDamage += OnDamage;
			m_mob.eventKilled += OnKilled;
			m_mob.eventReward += OnReward;
			m_mob.eventPrepAttack += OnPrepAttack;
			m_mob.eventMove += OnMove;
			m_mob.eventRemove += OnRemove;
			m_mob.eventKnockBack += OnKnockback;
			m_mob.eventStun += OnStun;
			m_mob.eventShield += OnShield;
			m_mob.eventDamageMultiplier += OnDamageMultiplier;
			// Calls the state handler with null so a subclass can sync to the mob's current state
			// at once, so overrides must accept a null event.
			OnState(null);
		}
	}
	protected virtual void UpdatePosition(){
		// For example, slot 2 gives z = 2.5 * 2 + 1.5 = 6.5.
		var posZ = SLOT_WIDTH*m_mob.m_slot+SLOT_OFFSET;
		var pos = transform.localPosition;
		pos.z = posZ;
		transform.localPosition = pos;
	}
	public virtual void Click(){
		if(m_mob != null){
			m_mob.Tap();
		}
	}
	protected virtual void OnState(EventData kEvent){
	}
	protected virtual void OnAttack(EventData kEvent){
	}
	protected virtual void OnDamage(EventData kEvent){
	}
	protected virtual void OnHeal(EventData kEvent){
	}
	protected virtual void OnKnockback(EventData kEvent){
	}
	protected virtual void OnStun(EventData kEvent){
	}
	protected virtual void OnShield(EventData kEvent){
	}
	protected virtual void OnKilled(EventData kEvent){
		var data = kEvent as M3DeathEvent;
		actor.VillagerKilled(data.type,data.position);
	}
	protected virtual void OnReward(EventData kEvent){
	}
	protected virtual void OnDamageMultiplier(EventData kEvent){
	}
	protected virtual void OnPrepAttack(EventData kEvent){
	}
	protected virtual void OnMove(EventData kEvent){
		// The x position is the mob's position scaled by the model's distance per millisecond.
		var posX = m_mob.m_position*M3Model.DISTANCE_PER_MSEC;
		var pos = transform.localPosition;
		pos.x = posX;
		transform.localPosition = pos;
	}
	protected virtual void OnRemove(EventData kEvent){
		SetMob(null);
		DestroyGameObject();
	}
	protected virtual void DestroyGameObject(){
		if(!m_destroyed){
			m_destroyed = true;
			Destroy(gameObject);
		}
	}
}
