/*
 * Spawns and tracks the scene objects for combat mobs, and runs an enemy introduction that
 * spotlights queued mobs one at a time. Start fills a table from prefab-type strings to
 * inspector-assigned prefabs, creates a hidden spotlight cone and subscribes to model events;
 * OnDestroy removes the same handlers. On a create-NPC event, OnCreateNPC instantiates the
 * matching prefab under this transform, binds the mob, and records the actor in a dictionary and a
 * list that the getters, ActivateMobActor and Dim read. Introduction queues mobs, and the
 * spotlight-end handlers advance the queue until it empties and the introduction-end event fires.
 */
using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// Static inst is set by both the constructor and Awake, so it refers to whichever instance ran
/// either most recently; Dim goes through it rather than through this.
/// </summary>
[System.Serializable]
public class CombatActors : MonoBehaviour
{
	[System.NonSerialized]
	static public CombatActors inst;

	public Transform actorDefault;
	/// <summary>
	/// These prefab groups are read only in Start, to build the lookup table; an empty slot maps
	/// its keys to null, and OnCreateNPC then removes mobs of that type from battle.
	/// </summary>
	public ActorEnemies actorEnemies;
	public ActorConstructions actorConstructions;
	public ActorDestructions actorDestructions;
	public ActorChests actorChests;
	
	/// <summary>
	/// Three prefab tiers per enemy kind: in Start, keys ending 1 to 3 map to the tier with the
	/// same number, and keys ending 4 to 8 reuse tier 3.
	/// </summary>
	[System.Serializable]
	public class ActorEnemies
	{
		public Transform worker1;
		public Transform worker2;
		public Transform worker3;
		public Transform archer1;
		public Transform archer2;
		public Transform archer3;
		public Transform warrior1;
		public Transform warrior2;
		public Transform warrior3;
		public Transform bomber1;
		public Transform bomber2;
		public Transform bomber3;
		public Transform gunner1;
		public Transform gunner2;
		public Transform gunner3;
		public Transform polearm1;
		public Transform polearm2;
		public Transform polearm3;
		public Transform fireMage1;
		public Transform fireMage2;
		public Transform fireMage3;
		public Transform lightPriest1;
		public Transform lightPriest2;
		public Transform lightPriest3;
		public Transform iceMage1;
		public Transform iceMage2;
		public Transform iceMage3;
		public Transform darkPriest1;
		public Transform darkPriest2;
		public Transform darkPriest3;
		public Transform pirate1;
		public Transform pirate2;
		public Transform pirate3;
		public Transform ninja1;
		public Transform ninja2;
		public Transform ninja3;
		public Transform giant1;
		public Transform giant2;
		public Transform giant3;
		public Transform chicken1;
		public Transform chicken2;
		public Transform chicken3;
		public Transform giantChicken1;
		public Transform giantChicken2;
		public Transform giantChicken3;
		public Transform reaper1;
		public Transform reaper2;
		public Transform reaper3;
	}

	[System.Serializable]
	public class ActorConstructions
	{
		public Transform bridge;
	}

	/// <summary>
	/// One gate prefab serves every key from Destruct01 to Destruct10.
	/// </summary>
	[System.Serializable]
	public class ActorDestructions
	{
		public Transform gate;
	}

	/// <summary>
	/// Chest prefabs are looked up by colour, as ChestRed, ChestBlue and ChestGreen.
	/// </summary>
	[System.Serializable]
	public class ActorChests
	{
		public Transform red;
		public Transform blue;
		public Transform green;
	}
	
	/// <summary>
	/// Every actor spawned by OnCreateNPC, in creation order; this class only adds to it, and Dim
	/// skips entries that have become null.
	/// </summary>
	protected List<CombatActor> m_kCombatActorList;
	/// <summary>
	/// Maps a mob to its spawned actor; creating a second actor for the same mob overwrites this
	/// entry, while the list keeps both.
	/// </summary>
	protected Dictionary<M3Mob, CombatActor> m_kMobActorDict;
	/// <summary>
	/// Keyed by the string that mob.GetPrefabType() returns; it is created in Awake but stays empty
	/// until Start, so GetPrefab finds nothing before then.
	/// </summary>
	protected Dictionary<string, Transform> m_kNpcLookupDict;
	/// <summary>
	/// The one cone instance, moved under whichever actor is spotlit and returned under this
	/// transform afterwards.
	/// </summary>
	protected Transform m_kSpotLightCone;
	/// <summary>
	/// Introduction queue; element 0 is the mob currently spotlit, and a count of 1 right after an
	/// Add means no sequence was running.
	/// </summary>
	protected List<M3Mob> m_kIntroductionList;
	[System.NonSerialized]
	public static float INTRODUCTION_DURATION = 5.0f;

	public CombatActors()
	{
        inst = this;
	}
	
	/// <summary>
	/// Creates the collections that Start and the event handlers fill, so it must run before any of
	/// them.
	/// </summary>
	public virtual void Awake()
	{
        inst = this;
		m_kCombatActorList = new List<CombatActor>();
		m_kMobActorDict = new Dictionary<M3Mob, CombatActor>();
		m_kNpcLookupDict = new Dictionary<string, Transform>();
		m_kIntroductionList = new List<M3Mob>();
	}
	
	public virtual void Start()
	{
		// Example: a mob whose prefab type is "Archer2" gets archer2, while "Archer6" gets
		// archer3; both tutorial keys use worker1.
		m_kNpcLookupDict["TutorialWorker1"] = actorEnemies.worker1;
		m_kNpcLookupDict["TutorialWorker2"] = actorEnemies.worker1;
		m_kNpcLookupDict["Worker1"] = actorEnemies.worker1;
		m_kNpcLookupDict["Worker2"]	= actorEnemies.worker2;
		m_kNpcLookupDict["Worker3"] = actorEnemies.worker3;
		m_kNpcLookupDict["Worker3"]	= actorEnemies.worker3;
		m_kNpcLookupDict["Worker4"] = actorEnemies.worker3;
		m_kNpcLookupDict["Worker5"]	= actorEnemies.worker3;
		m_kNpcLookupDict["Worker6"] = actorEnemies.worker3;
		m_kNpcLookupDict["Worker7"]	= actorEnemies.worker3;
		m_kNpcLookupDict["Worker8"] = actorEnemies.worker3;		
		m_kNpcLookupDict["Archer1"] = actorEnemies.archer1;
		m_kNpcLookupDict["Archer2"]	= actorEnemies.archer2;
		m_kNpcLookupDict["Archer3"] = actorEnemies.archer3;
		m_kNpcLookupDict["Archer4"]	= actorEnemies.archer3;
		m_kNpcLookupDict["Archer5"] = actorEnemies.archer3;
		m_kNpcLookupDict["Archer6"]	= actorEnemies.archer3;
		m_kNpcLookupDict["Archer7"] = actorEnemies.archer3;
		m_kNpcLookupDict["Archer8"]	= actorEnemies.archer3;
		m_kNpcLookupDict["Warrior1"] = actorEnemies.warrior1;
		m_kNpcLookupDict["Warrior2"] = actorEnemies.warrior2;
		m_kNpcLookupDict["Warrior3"] = actorEnemies.warrior3;
		m_kNpcLookupDict["Warrior4"] = actorEnemies.warrior3;
		m_kNpcLookupDict["Warrior5"] = actorEnemies.warrior3;
		m_kNpcLookupDict["Warrior6"] = actorEnemies.warrior3;
		m_kNpcLookupDict["Warrior7"] = actorEnemies.warrior3;
		m_kNpcLookupDict["Warrior8"] = actorEnemies.warrior3;
		m_kNpcLookupDict["Bomber1"] = actorEnemies.bomber1;
		m_kNpcLookupDict["Bomber2"]	= actorEnemies.bomber2;
		m_kNpcLookupDict["Bomber3"] = actorEnemies.bomber3;
		m_kNpcLookupDict["Bomber4"]	= actorEnemies.bomber3;
		m_kNpcLookupDict["Bomber5"] = actorEnemies.bomber3;
		m_kNpcLookupDict["Bomber6"] = actorEnemies.bomber3;
		m_kNpcLookupDict["Bomber7"] = actorEnemies.bomber3;
		m_kNpcLookupDict["Bomber8"] = actorEnemies.bomber3;
		m_kNpcLookupDict["Gunner1"] = actorEnemies.gunner1;
		m_kNpcLookupDict["Gunner2"]	= actorEnemies.gunner2;
		m_kNpcLookupDict["Gunner3"] = actorEnemies.gunner3;
		m_kNpcLookupDict["Gunner4"]	= actorEnemies.gunner3;
		m_kNpcLookupDict["Gunner5"] = actorEnemies.gunner3;
		m_kNpcLookupDict["Gunner6"] = actorEnemies.gunner3;
		m_kNpcLookupDict["Gunner7"] = actorEnemies.gunner3;
		m_kNpcLookupDict["Gunner8"] = actorEnemies.gunner3;
		m_kNpcLookupDict["Polearm1"] = actorEnemies.polearm1;
		m_kNpcLookupDict["Polearm2"] = actorEnemies.polearm2;
		m_kNpcLookupDict["Polearm3"] = actorEnemies.polearm3;
		m_kNpcLookupDict["Polearm4"] = actorEnemies.polearm3;
		m_kNpcLookupDict["Polearm5"] = actorEnemies.polearm3;
		m_kNpcLookupDict["Polearm6"] = actorEnemies.polearm3;
		m_kNpcLookupDict["Polearm7"] = actorEnemies.polearm3;
		m_kNpcLookupDict["Polearm8"] = actorEnemies.polearm3;
		m_kNpcLookupDict["FireMage1"] = actorEnemies.fireMage1;
		m_kNpcLookupDict["FireMage2"]	= actorEnemies.fireMage2;
		m_kNpcLookupDict["FireMage3"] = actorEnemies.fireMage3;
		m_kNpcLookupDict["FireMage4"]	= actorEnemies.fireMage3;
		m_kNpcLookupDict["FireMage5"] = actorEnemies.fireMage3;
		m_kNpcLookupDict["FireMage6"]	= actorEnemies.fireMage3;
		m_kNpcLookupDict["FireMage7"] = actorEnemies.fireMage3;
		m_kNpcLookupDict["FireMage8"]	= actorEnemies.fireMage3;
		m_kNpcLookupDict["LightPriest1"] = actorEnemies.lightPriest1;
		m_kNpcLookupDict["LightPriest2"] = actorEnemies.lightPriest2;
		m_kNpcLookupDict["LightPriest3"] = actorEnemies.lightPriest3;
		m_kNpcLookupDict["LightPriest4"] = actorEnemies.lightPriest3;
		m_kNpcLookupDict["LightPriest5"] = actorEnemies.lightPriest3;
		m_kNpcLookupDict["LightPriest6"] = actorEnemies.lightPriest3;
		m_kNpcLookupDict["LightPriest7"] = actorEnemies.lightPriest3;
		m_kNpcLookupDict["LightPriest8"] = actorEnemies.lightPriest3;
		m_kNpcLookupDict["IceMage1"] = actorEnemies.iceMage1;
		m_kNpcLookupDict["IceMage2"] = actorEnemies.iceMage2;
		m_kNpcLookupDict["IceMage3"] = actorEnemies.iceMage3;
		m_kNpcLookupDict["IceMage4"] = actorEnemies.iceMage3;
		m_kNpcLookupDict["IceMage5"] = actorEnemies.iceMage3;
		m_kNpcLookupDict["IceMage6"] = actorEnemies.iceMage3;
		m_kNpcLookupDict["IceMage7"] = actorEnemies.iceMage3;
		m_kNpcLookupDict["IceMage8"] = actorEnemies.iceMage3;
		m_kNpcLookupDict["DarkPriest1"] = actorEnemies.darkPriest1;
		m_kNpcLookupDict["DarkPriest2"] = actorEnemies.darkPriest2;
		m_kNpcLookupDict["DarkPriest3"] = actorEnemies.darkPriest3;
		m_kNpcLookupDict["DarkPriest4"] = actorEnemies.darkPriest3;
		m_kNpcLookupDict["DarkPriest5"] = actorEnemies.darkPriest3;
		m_kNpcLookupDict["DarkPriest6"] = actorEnemies.darkPriest3;
		m_kNpcLookupDict["DarkPriest7"] = actorEnemies.darkPriest3;
		m_kNpcLookupDict["DarkPriest8"] = actorEnemies.darkPriest3;
		m_kNpcLookupDict["Pirate1"] = actorEnemies.pirate1;
		m_kNpcLookupDict["Pirate2"] = actorEnemies.pirate2;
		m_kNpcLookupDict["Pirate3"] = actorEnemies.pirate3;
		m_kNpcLookupDict["Pirate4"] = actorEnemies.pirate3;
		m_kNpcLookupDict["Pirate5"] = actorEnemies.pirate3;
		m_kNpcLookupDict["Pirate6"] = actorEnemies.pirate3;
		m_kNpcLookupDict["Pirate7"] = actorEnemies.pirate3;
		m_kNpcLookupDict["Pirate8"] = actorEnemies.pirate3;
		m_kNpcLookupDict["Ninja1"] = actorEnemies.ninja1;
		m_kNpcLookupDict["Ninja2"] = actorEnemies.ninja2;
		m_kNpcLookupDict["Ninja3"] = actorEnemies.ninja3;
		m_kNpcLookupDict["Ninja4"] = actorEnemies.ninja3;
		m_kNpcLookupDict["Ninja5"] = actorEnemies.ninja3;
		m_kNpcLookupDict["Ninja6"] = actorEnemies.ninja3;
		m_kNpcLookupDict["Ninja7"] = actorEnemies.ninja3;
		m_kNpcLookupDict["Ninja8"] = actorEnemies.ninja3;
		m_kNpcLookupDict["Giant1"] = actorEnemies.giant1;
		m_kNpcLookupDict["Giant2"] = actorEnemies.giant2;
		m_kNpcLookupDict["Giant3"] = actorEnemies.giant3;
		m_kNpcLookupDict["Giant4"] = actorEnemies.giant3;
		m_kNpcLookupDict["Giant5"] = actorEnemies.giant3;
		m_kNpcLookupDict["Giant6"] = actorEnemies.giant3;
		m_kNpcLookupDict["Giant7"] = actorEnemies.giant3;
		m_kNpcLookupDict["Giant8"] = actorEnemies.giant3;
		m_kNpcLookupDict["Chicken1"] = actorEnemies.chicken1;
		m_kNpcLookupDict["Chicken2"] = actorEnemies.chicken2;
		m_kNpcLookupDict["Chicken3"] = actorEnemies.chicken3;
		m_kNpcLookupDict["Chicken4"] = actorEnemies.chicken3;
		m_kNpcLookupDict["Chicken5"] = actorEnemies.chicken3;
		m_kNpcLookupDict["Chicken6"] = actorEnemies.chicken3;
		m_kNpcLookupDict["Chicken7"] = actorEnemies.chicken3;
		m_kNpcLookupDict["Chicken8"] = actorEnemies.chicken3;
		m_kNpcLookupDict["GiantChicken1"]	= actorEnemies.giantChicken1;
		m_kNpcLookupDict["GiantChicken2"]	= actorEnemies.giantChicken2;
		m_kNpcLookupDict["GiantChicken3"] = actorEnemies.giantChicken3;
		m_kNpcLookupDict["GiantChicken4"]	= actorEnemies.giantChicken3;
		m_kNpcLookupDict["GiantChicken5"] = actorEnemies.giantChicken3;
		m_kNpcLookupDict["GiantChicken6"]	= actorEnemies.giantChicken3;
		m_kNpcLookupDict["GiantChicken7"] = actorEnemies.giantChicken3;
		m_kNpcLookupDict["GiantChicken8"]	= actorEnemies.giantChicken3;
		m_kNpcLookupDict["Reaper1"]	= actorEnemies.reaper1;
		m_kNpcLookupDict["Reaper2"]	= actorEnemies.reaper2;
		m_kNpcLookupDict["Reaper3"] = actorEnemies.reaper3;
		m_kNpcLookupDict["Reaper4"]	= actorEnemies.reaper3;
		m_kNpcLookupDict["Reaper5"] = actorEnemies.reaper3;
		m_kNpcLookupDict["Reaper6"]	= actorEnemies.reaper3;
		m_kNpcLookupDict["Reaper7"] = actorEnemies.reaper3;
		m_kNpcLookupDict["Reaper8"]	= actorEnemies.reaper3;
		m_kNpcLookupDict["ChestRed"] = actorChests.red;
		m_kNpcLookupDict["ChestBlue"]	= actorChests.blue;
		m_kNpcLookupDict["ChestGreen"] = actorChests.green;
		m_kNpcLookupDict["Destruct01"] = actorDestructions.gate;
		m_kNpcLookupDict["Destruct02"] = actorDestructions.gate;
		m_kNpcLookupDict["Destruct03"] = actorDestructions.gate;
		m_kNpcLookupDict["Destruct04"] = actorDestructions.gate;
		m_kNpcLookupDict["Destruct05"] = actorDestructions.gate;
		m_kNpcLookupDict["Destruct06"] = actorDestructions.gate;
		m_kNpcLookupDict["Destruct07"] = actorDestructions.gate;
		m_kNpcLookupDict["Destruct08"] = actorDestructions.gate;
		m_kNpcLookupDict["Destruct09"] = actorDestructions.gate;
		m_kNpcLookupDict["Destruct10"] = actorDestructions.gate;
		m_kNpcLookupDict["Construct01"] = actorConstructions.bridge;
		m_kNpcLookupDict["Construct02"] = actorConstructions.bridge;
		m_kNpcLookupDict["Construct03"] = actorConstructions.bridge;
		m_kNpcLookupDict["Construct04"] = actorConstructions.bridge;
		m_kNpcLookupDict["Construct05"] = actorConstructions.bridge;
		m_kNpcLookupDict["Construct06"] = actorConstructions.bridge;
		m_kNpcLookupDict["Construct07"] = actorConstructions.bridge;
		m_kNpcLookupDict["Construct08"] = actorConstructions.bridge;
		m_kNpcLookupDict["Construct09"] = actorConstructions.bridge;
		m_kNpcLookupDict["Construct10"] = actorConstructions.bridge;
		// Same dark grey that OnEnemyIntroductionBegin applies.
		RenderSettings.ambientLight = new Color(0.25f, 0.25f, 0.25f, 1.0f);

		// The cone is attached under this transform and hidden until a spotlight begins.
		m_kSpotLightCone = RigUtils.AttachProp(BootMgr.inst.FindPrefab("SpotLightCone"), transform, true);
		m_kSpotLightCone.gameObject.SetActive(false);
		
		// setup events
		M3Model.instance.eventCreateNpc 			+= OnCreateNPC;
		M3Model.instance.eventActivateNpc 			+= OnActivateNPC;
		M3Model.instance.eventEnemyIntroductionBegin 	+= OnEnemyIntroductionBegin;
		M3Model.instance.eventEnemyIntroductionEnd 	+= OnEnemyIntroductionEnd;
		M3Model.instance.eventEnemySpotLightBegin 	+= OnEnemySpotLightBegin;
		M3Model.instance.eventEnemySpotLightEnd 	+= OnEnemySpotLightEnd;
		// Advancing the queue lives in its own handler on slot 500, so OnEnemySpotLightEnd
		// restores the current mob before SpotLightNextMob dispatches the next begin event.
		M3Model.instance.eventEnemySpotLightEnd[500] 	+= OnEnemySpotLightEndLast;	// after events such as shake camera.
	}

	/// <summary>
	/// Removes exactly the handlers Start added, including the slot-500 one; otherwise the model
	/// would keep calling into a destroyed component.
	/// </summary>
	public virtual void OnDestroy()
	{
		M3Model.instance.eventCreateNpc 			-= OnCreateNPC;
		M3Model.instance.eventActivateNpc 			-= OnActivateNPC;
		M3Model.instance.eventEnemyIntroductionBegin 	-= OnEnemyIntroductionBegin;
		M3Model.instance.eventEnemyIntroductionEnd 	-= OnEnemyIntroductionEnd;
		M3Model.instance.eventEnemySpotLightBegin 	-= OnEnemySpotLightBegin;
		M3Model.instance.eventEnemySpotLightEnd 	-= OnEnemySpotLightEnd;
		M3Model.instance.eventEnemySpotLightEnd[500] 	-= OnEnemySpotLightEndLast;
	}

	/// <summary>
	/// Ticks the combat model once per frame whenever a combat exists; a null combat skips the
	/// tick.
	/// </summary>
	public virtual void Update()
	{
		M3Combat kM3Combat = M3Model.instance.GetCombat();
		if(	kM3Combat != null)
			kM3Combat.UpdateCombat();
	}
	
	protected virtual void OnStart(M3Events kEvent)
	{
	}
	
	/// <summary>
	/// Mobs without a spawned actor, such as the marker types that OnCreateNPC skips, are ignored.
	/// </summary>
	public virtual void OnActivateNPC(EventData kEvent)
	{
		M3Mob mob = kEvent.data["mob"] as M3Mob;
		if(mob != null){
			CombatActor 	combatActor	= GetCombatActor(mob);
			if( combatActor)
				combatActor.Activate();
		}
	}
	
	public virtual void OnCreateNPC(EventData kEvent)
	{
		M3Mob mob = kEvent.data["mob"] as M3Mob;
		if(mob != null)
		{
			string strType = mob.GetNPCType();
			// Marker types get no actor, so GetActor and GetCombatActor return null for them.
			if(strType == "start" || strType == "end" || strType == "next" || strType == "start_transit" || strType == "end_transit" || strType == "loop" || strType == "special")
				return;
			
			// The prefab is chosen by GetPrefabType, while the skip test and the warning use
			// GetNPCType.
			Transform npcPrefabPrefab		= GetPrefab(mob.GetPrefabType());
			if(npcPrefabPrefab != null){
				// Position along the x axis only: a mob at m_position 2000 is placed at 2000 ×
				// DISTANCE_PER_MSEC.
				Vector3	kPos			= new Vector3(mob.m_position * M3Model.DISTANCE_PER_MSEC, 0, 0);
				Transform		actor			= (Transform)Object.Instantiate(npcPrefabPrefab, kPos, Quaternion.identity);
				// After parenting, the local transform is set again, so x becomes relative to this
				// transform, with identity rotation and unit scale whatever the parent's scale.
				actor.parent		= this.transform;
				actor.localPosition = kPos;
				actor.localRotation = Quaternion.identity;
				actor.localScale	= Vector3.one;
				
				// The prefab must carry a CombatActor; SetMob runs before the actor is registered
				// in the dictionary and list.
				CombatActor 	combatActor	= actor.GetComponent<CombatActor>();
				
				combatActor.SetMob(mob);
				m_kMobActorDict[mob]	= combatActor;
				m_kCombatActorList.Add(combatActor);
			}
			else
			{
				// GetPrefab has already logged an error; destroying the mob lets the battle go on
				// without it.
				DebugInternal.LogWarning("Invalid mob: " + mob.GetNPCType() + " will be removed from battle");
				mob.Destroy();
			}
		}
	}

	/// <summary>
	/// Returns null for unknown keys, and also for known keys whose inspector slot is empty.
	/// </summary>
	virtual public Transform GetPrefab(string npcType)
	{
		Transform tf;
		if (m_kNpcLookupDict.ContainsKey(npcType) == true)
		{
			tf = m_kNpcLookupDict[npcType];
		}
		else
		{
			DebugInternal.LogError("CombatActor - missing npcType prefab: " + npcType);
			tf = null;
		}
		return tf;
	}
	
	/// <summary>
	/// Returns the VillagerActor held by the mob's CombatActor, or null for a null or untracked
	/// mob.
	/// </summary>
	virtual public VillagerActor GetActor(M3Mob mob)
	{
		return (mob == null || !m_kMobActorDict.ContainsKey(mob)) ? null : m_kMobActorDict[mob].actor;
	}

	virtual public CombatActor GetCombatActor(M3Mob mob)
	{
		return (mob == null || !m_kMobActorDict.ContainsKey(mob)) ? null : m_kMobActorDict[mob];
	}
		
	/// <summary>
	/// Returns a snapshot array, so callers can iterate while actors are still being added.
	/// </summary>
	virtual public CombatActor[] GetAllCombatActor()
	{
		return m_kCombatActorList.ToArray();
	}
	
	/// <summary>
	/// Deactivating also sets m_dead on the mob; reactivating does not clear it.
	/// </summary>
	virtual public void ActivateMobActor(M3Mob kMob, bool bActivate)
	{
		if(kMob != null && m_kMobActorDict.ContainsKey(kMob))
		{
			m_kMobActorDict[kMob].gameObject.SetActive(bActivate);
			if(!bActivate)
				kMob.m_dead		= true;
		}
	}
	
	/// <summary>
	/// Returns false for null or inanimate mobs; otherwise it queues the mob and returns true.
	/// Example: A then B: A makes the count 1, so the introduction begins and A is spotlit. B makes
	/// it 2 and waits. When A's spotlight ends, A is removed and B is spotlit, and once B is
	/// removed the empty queue dispatches introduction end.
	/// </summary>
	virtual public bool Introduction(M3Mob mob)
	{
		if(mob != null && mob.m_inanimate == true)
			return false;
		
		if(mob != null)
		{
			m_kIntroductionList.Add(mob);
			if(m_kIntroductionList.Count == 1)
			{
				M3Model.instance.eventEnemyIntroductionBegin.Dispatch();
				SpotLightNextMob();
			}
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Spotlights the front mob, or ends the introduction when the queue is empty.
	/// </summary>
	virtual protected void SpotLightNextMob()
	{
		if(m_kIntroductionList.Count > 0)
		{
			EventEnemySpotLight eventEnemySpotLight = new EventEnemySpotLight(m_kIntroductionList[0] as M3Mob);
			M3Model.instance.eventEnemySpotLightBegin.Dispatch(eventEnemySpotLight);
		}
		else
		{
			M3Model.instance.eventEnemyIntroductionEnd.Dispatch();
		}
	}
	
	/// <summary>
	/// Darkens the ambient light, the three battle lights and both backdrop materials to 0.25 grey.
	/// </summary>
	virtual protected void OnEnemyIntroductionBegin(EventData kEvent)
	{
		RenderSettings.ambientLight = new Color(0.25f, 0.25f, 0.25f, 1.0f);
		BattleZone.inst.lightEnemy.color			= new Color(0.25f, 0.25f, 0.25f, 1.0f);
		BattleZone.inst.lightHero.color				= new Color(0.25f, 0.25f, 0.25f, 1.0f);
		BattleZone.inst.lightShadow.color			= new Color(0.25f, 0.25f, 0.25f, 1.0f);
		Battleground.inst.SetMaterialColor(new Color(0.25f, 0.25f, 0.25f, 1.0f));
		Background.inst.SetMaterialColor(new Color(0.25f, 0.25f, 0.25f, 1.0f));
	}
	
	/// <summary>
	/// Restores the lights and materials to white; the ambient light ends at 0.5, brighter than the
	/// 0.25 that Start set.
	/// </summary>
	virtual protected void OnEnemyIntroductionEnd(EventData kEvent)
	{
		Background.inst.SetMaterialColor(new Color(1.0f, 1.0f, 1.0f, 1.0f));
		Battleground.inst.SetMaterialColor(new Color(1.0f, 1.0f, 1.0f, 1.0f));
		BattleZone.inst.lightEnemy.color			= new Color(1.0f, 1.0f, 1.0f, 1.0f);
		BattleZone.inst.lightHero.color				= new Color(1.0f, 1.0f, 1.0f, 1.0f);
		BattleZone.inst.lightShadow.color			= new Color(1.0f, 1.0f, 1.0f, 1.0f);
		RenderSettings.ambientLight = new Color(0.5f, 0.5f, 0.5f, 1.0f);

	}
	
	/// <summary>
	/// Dims every other actor to 0.25, leaving the spotlit one at full brightness, then parents the
	/// cone to it so the cone follows its movement.
	/// </summary>
	virtual protected void OnEnemySpotLightBegin(EventData kEvent)
	{
		EventEnemySpotLight eventEnemySpotLight = kEvent as EventEnemySpotLight;
		CombatActor combatActor = GetCombatActor(eventEnemySpotLight.mob);
		Dim(combatActor, 0.25f);
		combatActor.actor.Introduction(true);
		// The layer is reassigned on every begin, over the whole cone hierarchy.
		RigUtils.ReassignLayer(m_kSpotLightCone.gameObject, LayerMask.NameToLayer("SpotLight"));
		m_kSpotLightCone.position = combatActor.actor.transform.position;
		m_kSpotLightCone.localScale = Vector3.one;
		m_kSpotLightCone.parent = combatActor.actor.transform;
		m_kSpotLightCone.gameObject.SetActive(true);
	}
	
	/// <summary>
	/// Hides the cone and moves it back under this transform before undimming, so the cone is not
	/// lost if that actor's object is destroyed.
	/// </summary>
	virtual protected void OnEnemySpotLightEnd(EventData kEvent)
	{
		EventEnemySpotLight eventEnemySpotLight = kEvent as EventEnemySpotLight;
		CombatActor combatActor = GetCombatActor(eventEnemySpotLight.mob);
		m_kSpotLightCone.gameObject.SetActive(false);
		m_kSpotLightCone.parent = this.transform;
		combatActor.actor.Introduction(false);
		Dim(combatActor, 1.0f);
		
	}
	
	/// <summary>
	/// Removes the first matching mob from the queue and advances to the next one, which also ends
	/// the introduction once the queue is empty.
	/// </summary>
	virtual protected void OnEnemySpotLightEndLast(EventData kEvent)
	{
		EventEnemySpotLight eventEnemySpotLight = kEvent as EventEnemySpotLight;
		m_kIntroductionList.Remove(eventEnemySpotLight.mob);
		SpotLightNextMob();
	}
	
	/// <summary>
	/// Applies the value to the toon and shadow dimmers of every non-null actor except
	/// kIgnoreActor; passing null dims all of them.
	/// </summary>
	virtual public void Dim(CombatActor kIgnoreActor, float nValue)
	{
		CombatActor[]  kAllCombatActor = CombatActors.inst.GetAllCombatActor();
		for(int i = 0, iMax = kAllCombatActor.Length; i < iMax; ++i)
		{
			if(kAllCombatActor[i] != null && kAllCombatActor[i] != kIgnoreActor)
			{
				kAllCombatActor[i].actor.toon.SetDimmer(nValue);
				kAllCombatActor[i].actor.shadow.SetDimmer(nValue);
			}
		}
	}	
}
