/*
 * Hides the object and shrinks it to near zero. After fDelay seconds it shows the object again and
 * tweens its local scale back to the original over fDuration, with an elastic ease when bBounce is
 * set and a quad ease otherwise.
 */
using System;
using UnityEngine;

[System.Serializable]
public class ScalePopIn : MonoBehaviour
{	
	public float fDelay;
	public float fDuration;
	public bool bBounce;	
	
	protected Vector3 m_initialScale;
	
    public ScalePopIn()
    {
		fDelay = 0.3f;
		fDuration = 1;
		bBounce = true;
    }

	virtual public void Start ()
	{
		gameObject.SetActive(false);
		// The authored scale is saved before the shrink so the tween can return to it.
		m_initialScale = gameObject.transform.localScale;
		gameObject.transform.localScale = new Vector3(0.01f,0.01f,0.01f);
		Invoke("BeginSequence", fDelay);	
	}

	virtual protected void BeginSequence()
	{
		gameObject.SetActive(true);
		
		string sAnimName = "easeOutQuad";
		if(bBounce) sAnimName = "easeOutElastic";
		
		iTween.ScaleTo(gameObject, 
			iTween.Hash("scale", m_initialScale, 
				"islocal", true,
				"easetype", sAnimName,
				"time", fDuration));
	}
}
