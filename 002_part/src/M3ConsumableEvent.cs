/*
 * Event payload pairing a consumable item with a type string, normally one of the static start,
 * done, cooldown or update names.
 */
using System;

[Serializable]
public class M3ConsumableEvent : EventData
{
	public string sType;
	public M3ConsumableData kItem;

	public M3ConsumableEvent(string type, M3ConsumableData item)
	{
		sType = type;
		kItem = item;
	}

	static public string EVENT_START = "start";
	static public string EVENT_DONE = "done";
	static public string EVENT_COOLDOWN = "cooldown";
	static public string EVENT_UPDATE = "update";
}
