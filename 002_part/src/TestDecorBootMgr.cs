/*
 * After the base boot-completion handling, dispatches the model's pre-start event.
 */
using System; 
using UnityEngine; 
using Random = UnityEngine.Random; 
using Object = UnityEngine.Object; 
public class TestDecorBootMgr:GameBootMgr{
	protected override void OnBootCompleted(EventData kEvent){
		base.OnBootCompleted(kEvent);
		M3Model.instance.eventPreStart.Dispatch();
	}
}
