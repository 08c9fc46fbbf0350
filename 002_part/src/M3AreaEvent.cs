/*
 * Event payload that carries a type string and the list of combat cells it applies to.
 */
using System.Collections.Generic;

[System.Serializable]
public class M3AreaEvent : EventData
{
	public string m_type;
	public List<M3CombatCell> m_list;
	
	public M3AreaEvent(string type, List<M3CombatCell> list)
	{
		m_type = type;
		m_list = list;
	}
}
