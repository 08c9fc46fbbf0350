using UnityEngine;
using System.Collections;

public class EventData
{
 	/// <summary>
 	/// Set by EventAgent.Dispatch before the handlers run.
 	/// </summary>
 	public	object 			target;			// The target component that caused this event.
 	public 	Hashtable		data;			// Event data to be used.
  	public	bool			stop;			// Used to instruct whether to stop the event.

  	public EventData(){}
  	public EventData(Hashtable kData) {data = kData;}
}
