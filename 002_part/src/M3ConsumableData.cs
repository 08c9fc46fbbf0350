using System;
using System.Collections;
using DordaZo;
using CyvoRa;

[System.Serializable]
public class M3ConsumableData : M3StoreItem
{
	public int m_iCount;
	public int m_slot;
	public int m_iCooldown;
	public bool m_immediate;
	public bool m_hidden;
	public M3PowerupData m_kPowerup;
	public string m_sReward;
	public string m_sExclusive;
	public bool m_unlocked;	// false to support bought powerups
	
	// event for count changes
	public EventAgent eventCount;
	
	public M3ConsumableData(string sKey, int slot) : base(sKey)
	{
		eventCount = new EventAgent(this);
		
		m_sId = sKey;
		m_iCount = 0;
		m_slot = slot;
		m_sReward = String.Empty;
		m_sExclusive = String.Empty;
		m_immediate = false;
		m_hidden = false;		// show up in the panel by default
		m_unlocked = true;
	}

	public virtual int GetCount()
	{
		return m_iCount;
	}

    /**
     * Use this consumable, call dispatchers as needed.
     */
	public virtual void Use()
	{
		// The count is not checked here, so it can go below zero if Use is called with none left.
		m_iCount--;
		
		if (m_kPowerup!=null)
			m_iCooldown = (int)m_kPowerup.cooldown;
		else 
			m_iCooldown = -1;
		eventCount.Dispatch();
	}

    /**
     * Add iCount to consumables, increment statistics
     */
	public virtual void Add(int iCount)
	{
		// Zero or negative amounts are ignored and fire no event.
		if (iCount > 0)
		{
			m_iCount += iCount;
			eventCount.Dispatch();
        }
	}

    /**
     * Returns true if unlocked (game won't have strings, so parse events will be non-existant)
     */
    public virtual bool IsUnlocked()
    {
        return m_unlocked;
    }

    /**
     * Reset the cooldown
     */
    public virtual void ResetCooldown()
    {
        m_iCooldown = 0;
    }

    /**
     * Every turn, this is called, returns true for those abilities that
     * are ready for use.  Dispatches a message that it has cooled down.
     */
    public virtual bool Cooldown()
    {
        // Fires the cooldown event once, only on the turn the count reaches zero; 0 and -1 stay
        // put.
        if (m_iCooldown > 0)
        {
            m_iCooldown--;
            if (m_iCooldown == 0)
            {
                M3Model.instance.eventConsumable.Dispatch(
                    new M3ConsumableEvent(M3ConsumableEvent.EVENT_COOLDOWN, this));
                return true;
            }
        }
        return false;
    }

    override public void Parse(Hashtable data)
    {
		string key = null;
		string value = null;
		
        foreach ( object k in data.Keys )
        {
            key = k.ToString();
            value = data[ key ].ToString();

            switch( key )
            {
				case "immediate":
					m_immediate = OlMathUtils.TryParse(value, m_immediate);
	                break;
				case "hidden":
					m_hidden = OlMathUtils.TryParse(value, m_hidden);
	                break;
				case "slot":
					m_slot = OlMathUtils.TryParse(value, m_slot);
	                break;
				case "count":
					m_iCount = OlMathUtils.TryParse(value, m_iCount);
	                break;
				case "powerup":
					// get the powerup
					m_kPowerup = M3Model.instance.GetPowerup(value);
					break;
				case "reward":
					m_sReward = value;
					break;
				case "exclusive":
					m_sExclusive = value;
					break;
                case "locked":
                    // The mere presence of the key locks the item, whatever its value.
                    m_unlocked = false;
                    break;
                default:
					// Keys this class does not know go to the base store item parser first; only
					// those neither knows are logged.
					if (ParseData(key, value) == false)
		        		DebugInternal.LogError("M3ConsumableData: Unknown JSON property: "+key);
					break;
			}
        }
		// Runs after all keys are read, so the sale flag and category set by the base parser are
		// both in place.
		if (m_onsale == true)
			M3Model.instance.AddSaleItem(m_category);
    }
}
