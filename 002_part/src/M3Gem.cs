/*
 * Holds one gem definition created by key and filled by Parse from a hashtable, where each known
 * property sets one field and unknown properties are logged as errors.
 */
using UnityEngine;
using System;
using System.Collections;
using Boo.Lang.Runtime;
using CyvoRa;

[Serializable]
public class M3Gem
{
    public String 		sId;
    public int 			m_rarity;
    public int 			m_percent;
    public int 			m_wood;
    public HeroIndex 	m_hero;
    public int 			m_modifier;
	
	public M3Gem( String key )
	{
		sId 	    = key;
	}
	
	public virtual void Parse(Hashtable data)
	{
		String 	sKey 	= null;
		String 	sValue 	= null;
		
		foreach( object o in data.Keys )
		{
			sKey    = o.ToString();
			// Every value is turned into a string first; numeric fields pass their current value
			// as OlMathUtils.TryParse's second argument.
			sValue  = data[sKey].ToString();
			
			switch( sKey )
			{
				case "rarity"   : 	m_rarity 	= OlMathUtils.TryParse(sValue, m_rarity);		break;
				case "wood"     :   m_wood       = OlMathUtils.TryParse(sValue, m_wood);         break;
				case "percent"  :   m_percent 	= OlMathUtils.TryParse(sValue, m_percent);      break;
				// Hero names that M3Hero.ParseHero does not recognise give HERO_NONE.
				case "hero"     :   m_hero       = M3Hero.ParseHero( sValue );                   break;
				case "modifier" :   m_modifier   = 0; break;
				default         :   DebugInternal.LogError("M3Gem: Unknown JSON property: " + sKey    ); break;
			}
		}
	}
}
