using System;
using System.Collections;
using UnityEngine;
using CyvoRa;

/**
 * Contains the first time event data... this is each message that appears in the
 * dialog... it can be keyed to appear with other events (like tutorial sections).
 * This allows an optional system built completely on data for showing Villagers popups. 
 */
[System.Serializable]
public class M3FirstTimeData : IGameFirstTime
{
	static public int TUTORIAL_NONE = 0;
	
	public string	sId;			// key of this message (or NULL)
	public int		m_index;		// index within the complete list (or 0)
	public string	m_sText;		// text for display within the dialog (or NULL)
	public string   m_sLocation;    // top, bottom, left, or right (or NULL)
	public string   m_sFlags;       // various bitwise flags
	public string	m_sEnd;			// sound to play at end of message (or NULL)
	public int		m_iTutorial;	// tutorial group, can be there from more than one index
	public string   m_sImageName;   // name of image in atlas to appear with text (or NULL)
	public string	m_sAtlasName;   // name of atlas for image, defaults to "tile" (or NULL)
	public string 	m_sItem;		// name of item to optionally highlight (or NULL)
	public string   m_sNext;        // continuation message, same as if m_index were incremented
	
	/// <summary>
	/// Seconds, unlike the milliseconds used for damage over time.
	/// </summary>
	public float	m_delay;		// delay in seconds from start of event to start of this type (or 0.).  One does not have to be defined for each index, but once defined, it sticks and will be used until the next value overrides it. 
	public bool		m_bPrimary;		// true if this is a primary key (or FALSE).  When TRUE, when triggered, the m_index is updated with m_iIndex.
	
	
	
	public M3FirstTimeData(string sKey)
	{
		sId = sKey;
		m_index = 0;
		m_bPrimary = true;
		m_sText = String.Empty;
		m_sFlags = String.Empty;
		m_sEnd = String.Empty;
		m_sLocation = "bottom";
		m_sImageName = String.Empty;
		m_sAtlasName = "tile";
		m_iTutorial = TUTORIAL_NONE;
		m_delay = 0;
		m_sItem = String.Empty;
		m_sNext = String.Empty;
	}

	
	virtual public string GetKey() { return sId; }
	virtual public int GetIndex() { return m_index; }
	virtual public bool IsPrimaryKey() { return m_bPrimary; }
	virtual public string GetText() { return m_sText; }
	virtual public string GetLocation() { return m_sLocation; }
	virtual public string GetEnd() { return m_sEnd; }
	virtual public string GetFlags() { return m_sFlags; }
	virtual public float GetDelay() { return m_delay; }
	virtual public string GetNext() { return m_sNext; }
	virtual public int GetTutorialSection() { return m_iTutorial; }
	virtual public string GetImageName() { return m_sImageName; }
	virtual public string GetAtlasName() { return m_sAtlasName; }
	
    virtual public void Parse(Hashtable data)
	{ 
		string key = null;
		string value = null;
		
        foreach ( object k in data.Keys )
        {
            key = k.ToString();
            value = data[ key ].ToString();

			switch (key)
			{
				case "index":
					m_index = OlMathUtils.TryParse(value, m_index);
					break;
				case "text":
					m_sText = value;
					break;
				case "location":
					m_sLocation = value;
					break;
				case "end":
					m_sEnd = value;
					break;
				case "flags":
					m_sFlags = value;
					break;
				case "tutorial":
					m_iTutorial = OlMathUtils.TryParse(value, m_iTutorial);
					break;
				case "secondary":
					// Presence of the key alone marks the message secondary, whatever its value.
					m_bPrimary = false;
					break;
				case "image":
					m_sImageName = value;
					break;
				case "atlas":
					m_sAtlasName = value;
					break;
				case "delay":
					m_delay = OlMathUtils.TryParse(value, m_delay);
					break;
				case "item":
					m_sItem = value;
					break;
				case "next":
					m_sNext = value;
					break;
				default:
					// Unknown keys are logged and ignored, so the defaults set in the constructor
					// stay.
					DebugInternal.LogError("M3FirstTimeData: Unknown JSON property: "+key);
					break;
			}
		}		
	}
}
