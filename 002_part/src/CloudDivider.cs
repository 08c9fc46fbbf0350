/*
 * Loops an object's scale between its start size and 1.2 times that, with a random 2 to 5 second
 * leg per object so copies fall out of step.
 */
using UnityEngine;

public class CloudDivider : MonoBehaviour 
{
	protected Vector3 vStartScale;
	protected Vector3 vEndScale;
	
	protected float fScaleTime;
	
	public virtual void Start () 
	{
		vStartScale = gameObject.transform.localScale;
		vEndScale = vStartScale * 1.2f;
		
		fScaleTime = Random.Range(2f, 5f);
		
		iTween.ScaleTo(gameObject, iTween.Hash("time", fScaleTime, "scale", vEndScale, "easeType", "easeInOutQuad", "looptype", "pingPong"));
	}
}
