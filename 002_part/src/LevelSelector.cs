/*
 * Marks the selected level with a marker. While selected, the marker pulses between its start
 * scale and 1.5 times that and spins at 40 degrees per second; ending the selection hides it and
 * stops the pulse.
 */
using UnityEngine;

public class LevelSelector : MonoBehaviour 
{
	protected bool bSelected;
	protected float fStartScale;
	protected Vector3 vEndScale;
	
	public virtual void Start () 
	{
		bSelected = false;
		fStartScale = gameObject.transform.localScale.x;
		vEndScale = new Vector3(fStartScale * 1.5f, fStartScale * 1.5f, fStartScale * 1.5f);
		
		// Start pins the marker to local x 2, y -22, keeping z, and begins hidden.
		gameObject.transform.localPosition = new Vector3(2, -22, gameObject.transform.localPosition.z);
		EndSelection();
	}
	
	public virtual void StartSelection()
	{
		gameObject.SetActive(true);
		bSelected = true;
		gameObject.transform.localScale = new Vector3(fStartScale, fStartScale, fStartScale);
		iTween.ScaleTo(gameObject, iTween.Hash("time", 0.5f, "scale", vEndScale, "easeType", "easeOutQuad", "looptype", "pingPong"));
	}
	
	public virtual void EndSelection()
	{
		gameObject.SetActive(false);
		bSelected = false;
		iTween.Stop(gameObject);
	}
	
	public virtual void Update()
	{
		if(bSelected)
		gameObject.transform.Rotate(0, 0, -40 * Time.deltaTime);
	}
}
