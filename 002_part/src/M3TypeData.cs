/*
 * Describes one NPC or map object type read from a key/value table: display keys, stats, resource
 * costs, attacks, defenses, quick-time event and spawn list. Parse applies each key, pulling
 * attacks, defenses, spawns and quick-time events from the shared model by name, then derives
 * health, blocking range and localization keys from what was read. At run time, GetAttack chooses
 * an attack that still has ammo and fits the range, Begin and Complete trigger combat, transit or
 * level end, and GetInvulnerableDuration steps through the invulnerability cycle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CyvoRa;

[System.Serializable]
public class M3TypeData 
{
    public string sId;		// Type for asset loading
    public string sBase;
    public int iTier;
    public string sStatus;
    public string icon;
    public string sPrefab;
    public string sName;
    public string sDesc;
    public float speed;
    public int width;
    public string special;
    public int taps;
    public bool inanimate;
    public int health;
    public string reward;
    public M3QuickTimeData m_qte;
    public M3SpawnData spawns;

    public int m_wood;
    public int m_stone;
    public int m_construction;
    public int blockingRange = 0;
    public int actionInterval = 1;
    public bool shield = false;
    public int slot = -1;
    
    public string onBegin;
    public string onFirst;
    public string onReady;
    public string onComplete;
    public float knockbackMultiplier = 1f;
    public float stunMultiplier = 1f;
    
    /// <summary>
    /// Durations read from the "invulnerable" key; a negative entry marks a step where the type
    /// can't be hurt.
    /// </summary>
    public float[] invulnerableCycle;
    
    public M3DefenseData onDamage; // what happens when the player attacks this npc
    public M3DefenseData onEnemyHeal;
    public M3DefenseData onDeath;

    /// <summary>
    /// Filled only by ParseAttacks, which replaces the whole list.
    /// </summary>
    protected List<M3AttackData> m_attacks;

    public M3TypeData( string key )
    {
        sId = key;
        sBase = key;
        iTier = 1;
        sStatus = "INVALID";
        sPrefab = key;
        sName = String.Empty;
        sDesc = String.Empty;
        icon = String.Empty;
        special = String.Empty;
        reward = String.Empty;
        m_qte = null;
        health = 0;
        // A type stays inanimate until the data gives it a "health" key. The onReady, onFirst and
        // onComplete handlers can raise health without changing this flag.
        inanimate = true;
        stunMultiplier = 1f;
        knockbackMultiplier = 1f;
        m_wood = 0;
        m_stone = 0;
        m_construction = 0;
        blockingRange = 0;
        shield = false;
        width = 500;
        onFirst = String.Empty;
        onBegin = String.Empty;
        onComplete = String.Empty;
        onReady = String.Empty;
        actionInterval = 1;

        m_attacks = new List<M3AttackData>();
        onDamage = null;
        onEnemyHeal = null;
        onDeath = null;
    }

    virtual public void Parse( Hashtable data )
    {
        string sLabel = null;
        string sValue = null;
        object keyLabel;

	    IEnumerator eItem = data.Keys.GetEnumerator();
	    while(eItem.MoveNext())
	    {
	        keyLabel = eItem.Current;
	        sLabel = keyLabel.ToString();
	        sValue = data[sLabel].ToString();
	        switch(sLabel)
	        {
			case "base":
				sBase = sValue;
				break;
			case "name":
				sName = sValue;
				break;
			case "tier":
				iTier = OlMathUtils.TryParse(sValue, iTier);
				break;
			case "desc":
				sDesc = sValue;
				break;
			case "icon":
				icon = sValue;
				break;
			case "prefab":
				sPrefab = sValue;
				break;
			case "action":
				actionInterval = OlMathUtils.TryParse(sValue, actionInterval);
				break;
			case "speed":
				speed = OlMathUtils.TryParse(sValue, speed);
				break;
			case "width":
				width = OlMathUtils.TryParse(sValue, width, 1000);
				break;
			case "blockingRange":
				blockingRange = OlMathUtils.TryParse(sValue, blockingRange, 1000);
				break;
			case "slot":
				slot = OlMathUtils.TryParse(sValue, slot);
				break;
			case "onReady":
				onReady = sValue;
				// An onReady handler gives the type 1 health unless health is already set. A
				// "health" key may be read before or after this, since key order isn't fixed.
				if (health == 0)
				    health = 1;
				break;
			case "onFirst":
				onFirst = sValue;
				// The else belongs to the inner if. With zero health, a "combat" onFirst leaves
				// health at 0 and turns blocking off, while any other value sets health to 1.
				if (health == 0)
				    if (onFirst != "combat")
				        health = 1;
				    else
				        blockingRange = BLOCKING_NONE;
				break;
			case "onBegin":
				onBegin = sValue;
				break;
			case "onComplete":
				onComplete = sValue;
				if (health == 0)
				{
				    health = 1;
				    blockingRange = BLOCKING_NONE;
				}
				break;
			case "special":
				special = sValue;
				break;
			case "attacks":
				ParseAttacks(sValue);
				break;
            case "defense":
				onDamage = M3Model.instance.GetDefense(sValue);
				break;
            case "onEnemyHeal":
				onEnemyHeal = M3Model.instance.GetDefense(sValue);
				break;
            case "onDeath":
				onDeath = M3Model.instance.GetDefense(sValue);
				break;
	        case "health":
				health = OlMathUtils.TryParse(sValue, health);
				inanimate = false;
				break;
			case "taps":
				taps = OlMathUtils.TryParse(sValue, taps);
				break;
	        case "construct":
	            m_construction = OlMathUtils.TryParse(sValue, m_construction);
				break;
	        case "wood":
	            m_wood = OlMathUtils.TryParse(sValue, m_wood);
				break;
	        case "stone":
	            m_stone = OlMathUtils.TryParse(sValue, m_stone);
				break;
			case "reward":
				reward = sValue;
				break;
			case "qte":
				InitQuickTime(sValue);
				break;
			case "stun":
				break;
			case "knockbackMultiplier":
			    knockbackMultiplier = OlMathUtils.TryParse(sValue, knockbackMultiplier);
				break;
			case "stunMultiplier":
			    stunMultiplier = OlMathUtils.TryParse(sValue, stunMultiplier);
				break;
			case "invulnerable":
			    invulnerableCycle = GameModel.ParseFloatArray(sValue, 0);
				break;
			case "shield":
				shield = OlMathUtils.TryParse(sValue, shield);
				break;
			case "spawns":
				spawns = M3Model.instance.GetSpawn(sValue);
				break;
			default:
				DebugInternal.LogError("M3TypeData: Unknown JSON property: " + sLabel);
				break;
			}
        }

        // Resource costs replace any parsed health: wood 3 and stone 2 give health 5.
        if (m_wood > 0 || m_stone > 0 || m_construction > 0)
            health = m_wood + m_stone + m_construction;
        
        // Only a range of exactly 0 gets the default of 2000, so a BLOCKING_NONE (-1) set above is
        // kept.
        if (health > 0 && blockingRange == 0)
        {
            blockingRange = NPC_BLOCKING_RANGE;
        }
        if (sName == String.Empty)
        {
            // sBase+1 is string concatenation. For id "Orc3" with base "Orc", the lookup tries
            // NPC_Orc3, then NPC_Orc2 because the id isn't "Orc1", then settles on NPC_Orc without
            // checking that it exists.
            if (Mgr<LocalizationMgr>.inst.HasKey("NPC_"+sId))
                sName = "NPC_"+sId;
            else if (sId != sBase+1 && Mgr<LocalizationMgr>.inst.HasKey("NPC_"+sBase+"2"))
                sName = "NPC_"+sBase+"2";
            else
                sName = "NPC_"+sBase;
        }
        if (sDesc == String.Empty)
        {
            if (Mgr<LocalizationMgr>.inst.HasKey("NPCDesc_"+sId))
                sDesc = "NPCDesc_"+sId;
            else if (sId != sBase+1 && Mgr<LocalizationMgr>.inst.HasKey("NPCDesc_"+sBase+"2"))
                sDesc = "NPCDesc_"+sBase+"2";
            else if (sId != sBase+1 && sBase == "LightPriest")
                sDesc = "NPCDesc_Priest2";
            else
                sDesc = "NPCDesc_"+sBase;
        }
    }

    virtual protected void InitQuickTime( string sValue )
    {
        // An empty name leaves m_qte null.
        if (sValue != String.Empty)
            m_qte = M3Model.instance.GetQuickTimeEvent(sValue);
    }

    virtual public bool BlocksAttacks()
    {
        return shield;
    }
    
    virtual public bool BlocksProcessing()
    {
        // Only these three ids block processing.
        return sId == "start_transit" || sId == "end_transit" || sId == "start";
    }
    
    virtual public void Create()
    {
    }
    
    virtual public void Begin(M3Mob mob)
    {
        if (onBegin != String.Empty)
        {
            // Only "combat" is acted on here; other onBegin values do nothing.
            switch(onBegin)
            {
            case "combat":
                M3Model.instance.StartCombat();
                break;
            }
        }
    }

    virtual public void Complete(M3Mob mob)
    {
        if (onComplete != String.Empty)
        {
            // Unrecognised onComplete values do nothing; "transit" hands the completing mob to the
            // combat object.
            switch(onComplete)
            {
            case "combat":
                M3Model.instance.StartCombat();
                break;
            case "transit":
                M3Model.instance.GetCombat().StartTransit(mob);
                break;
            case "end":
                M3Model.instance.CompletedLevel();
                break;
            }
        }

    }

    virtual protected void ParseAttacks( string data )
    {
        M3AttackData attack;

        // The list is cleared first, so a repeated "attacks" key doesn't accumulate. Names are
        // split on commas without trimming, and unknown names are logged and skipped.
        m_attacks.Clear();
        var allUses = data.Split(","[0]);
        for(var i = 0; i < allUses.Length; i++)
        {
            attack = M3Model.instance.GetAttack(allUses[i]);
            if (attack != null)
                m_attacks.Add(attack);
            else
                DebugInternal.LogError("missing attack type: "+allUses[i]);
        }
    }

    virtual public bool HasAttacks()
    {
        return m_attacks.Count > 0;
    }

    virtual public M3AttackData GetAttack(int range)
    {
        return GetAttack(range, null);
    }
    
    virtual public M3AttackData GetAttack(int range, Dictionary<String, int> kUses)
    {
        int i;
        int count = m_attacks.Count;
        M3AttackData attack = null;
        int used = 0;

        if (count == 0) // no attacks
        {
            return null;
        }
        else if (count == 1) // only one option
        {
            // With a single attack, range is ignored and only ammo matters: an attack with ammo 2
            // that has been used twice gives null.
            attack = m_attacks[0];
            if (kUses != null && kUses.ContainsKey(attack.sId))
                used = kUses[attack.sId];
            return used >= attack.ammo ? null : attack;
        }
        else // list a candidates
        {
            List<M3AttackData> candidates = new List<M3AttackData>();
            for(i = 0; i < count; i++)
            {
                attack = m_attacks[i];
                used = 0;
                if (kUses != null && kUses.ContainsKey(attack.sId))
                    used = kUses[attack.sId];
                // Range bounds are inclusive, so with range 300 an attack spanning 100 to 300
                // qualifies. The pick among candidates is uniform, through UnityEngine.Random.
                if (used < attack.ammo && range <= attack.dmgMaxRange && range >= attack.dmgMinRange)
                    candidates.Add(attack);
            }
            if (candidates.Count > 0)
            {
                int rand = UnityEngine.Random.Range(0, candidates.Count);
                return candidates[rand];
            }
            return null; // Failed to find an attack
        }
    }
    
    /// <summary>
    /// Sentinel values: GetInvulnerableDuration returns the negative vulnerability codes, and
    /// BLOCKING_NONE turns blocking off.
    /// </summary>
    public static int NPC_BLOCKING_RANGE = 2000;
    public static int BLOCKING_NONE = -1;
    public static int ALWAYS_VULNERABLE = -1;
    public static int NEVER_VULNERABLE = -2;
    public static int BOSS_VULNERABLE = -3;
    
    virtual public int GetInvulnerableDuration(int step) 
    {
        if (invulnerableCycle != null)
        {
            int cycleLength = invulnerableCycle.Length;
            // The step wraps around the cycle. With [2, -1, 3], step 4 reads index 1, whose
            // negative entry returns NEVER_VULNERABLE. Fractional durations are truncated, and
            // with no cycle the type is ALWAYS_VULNERABLE.
            step = step % cycleLength;
            float duration = invulnerableCycle[step];
            return duration >= 0 ? (int)duration : NEVER_VULNERABLE;
        }
        return ALWAYS_VULNERABLE;
    }

}
