/*
 * Slides one transform between an offset position and the local position it had at Awake, with an
 * optional delay and sound cues. Awake stores the owning UICinematic and the current position as
 * the target, and builds the start position by replacing one axis with offset. TriggerBegin and
 * TriggerEnd then run coroutines on the owner that wait delay seconds, tween with iTween, wait the
 * tween time, and play the completion sound. Awake must run before either trigger.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class CinematicHandler
{	
	public float delay;
	public float timeBegin = 0.25f;
	public float timeEnd = 0.2f;
	public Transform transform;
	
	[System.Serializable]
	public enum SlideType
	{
		X,
		Y
	}
	public SlideType slideType = SlideType.X;	
		
	public float offset = 0.0f;
	
	public GameObject audioOnBeginStart;
	public GameObject audioOnBeginComplete;
	public GameObject audioOnEndStart;
	public GameObject audioOnEndComplete;
		
	protected UICinematic uiCinematic;
	protected Vector3 moveFrom;
	protected Vector3 moveTo;
	
	public virtual void Awake(UICinematic kUiCinematic)
	{
		uiCinematic = kUiCinematic;
		
		// offset replaces the axis rather than adding to it. For example, local (120, 40, 0) with
		// slideType X and offset -500 gives moveTo (120, 40, 0) and moveFrom (-500, 40, 0).
		moveTo = transform.localPosition;
		moveFrom = transform.localPosition;
		
		switch (slideType)
		{
			case SlideType.X:
				moveFrom.x = offset;
				break;
			case SlideType.Y:
				moveFrom.y = offset;
				break;
		}		
	}
	
	public virtual void TriggerBegin()
	{
		// This class is not a MonoBehaviour, so its coroutines run on the owning component.
		uiCinematic.StartCoroutine(JobTriggerBegin());	
	}
	
	public virtual void TriggerEnd()
	{
		uiCinematic.StartCoroutine(JobTriggerEnd());	
	}
	
	protected virtual IEnumerator JobTriggerBegin()
	{
		// The same delay applies before both the begin slide and the end slide.
		yield return new WaitForSeconds(delay);
		yield return OnTriggerBegin();
	}
	
	protected virtual IEnumerator JobTriggerEnd()
	{
		yield return new WaitForSeconds(delay);
		yield return OnTriggerEnd();
	}		
	
	public virtual IEnumerator OnTriggerBegin()
	{
		if (audioOnBeginStart)
			Mgr<SoundMgr>.inst.PlayFx(audioOnBeginStart.ToString());
		
		// Moves the assigned transform, which can differ from the UICinematic's own object and
		// whose own position was captured.
		iTween.MoveTo(transform.gameObject, 
            	iTween.Hash(
					"position", moveTo,
					"islocal", true,
					"time", timeBegin,
					"easeType", iTween.EaseType.easeInQuad));		

		// Waits out the tween so that the completion sound lines up with the end of the move.
		yield return new WaitForSeconds(timeBegin); 
		
		if (audioOnBeginComplete)
			Mgr<SoundMgr>.inst.PlayFx(audioOnBeginComplete.ToString());
	}

	public virtual IEnumerator OnTriggerEnd()
	{
		if (audioOnEndStart)
			Mgr<SoundMgr>.inst.PlayFx(audioOnEndStart.ToString());
		
		// Slides back to the offset position built in Awake.
		iTween.MoveTo(transform.gameObject, 
            	iTween.Hash(
					"position", moveFrom,
					"islocal", true,
					"time", timeEnd,
					"easeType", iTween.EaseType.easeInQuad));					

		yield return new WaitForSeconds(timeEnd); 
		
		if (audioOnEndComplete)
			Mgr<SoundMgr>.inst.PlayFx(audioOnEndComplete.ToString());	
	}
}
