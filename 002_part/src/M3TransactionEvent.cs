/*
 * Event payload for a purchase flow, carrying type, transaction id, item id and note strings.
 * Static names cover start, gold cancel, complete and fail, and item fail and complete.
 */
using System;

[Serializable]
public class M3TransactionEvent : EventData
{
	public string sType;
	public string sTransactionId;
	public string sItemId;
	public string sNote;

	public M3TransactionEvent(string type, string transactionId, string itemId, string note)
	{
		sType = type;
		sTransactionId = transactionId;
		sItemId = itemId;
		sNote = note;
	}

	static public string EVENT_START = "start";
	static public string EVENT_GOLD_CANCELLED = "cancel";
	static public string EVENT_GOLD_COMPLETED = "complete";
	static public string EVENT_GOLD_FAILED = "fail";
	static public string EVENT_ITEM_FAILED = "item_fail";
	static public string EVENT_ITEM_COMPLETED = "item_complete";

	/// <summary>
	/// The ERROR_ codes cover a gold or key shortfall, an item not found and a timeout. Like the
	/// event names, they are assignable static fields.
	/// </summary>
	static public string ERROR_NOT_ENOUGH_GOLD = "error_gold";
    static public string ERROR_NOT_ENOUGH_KEYS = "error_keys";
    static public string ERROR_ITEM_NOT_FOUND = "error_invalid";
	static public string ERROR_TIMEOUT = "error_timeout";
}
