/*
 * Shows damage text one string at a time: it snaps to its parent, rises 2 units over 1.5 s, then
 * hides. Strings that arrive during a play wait in m_queue and play in arrival order.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using DordaZo;
using UnityScript.Lang;

[Serializable]
public class DamageIndicator : MonoBehaviour
{
	protected UILabel m_label;
	protected List<string> m_queue;
	protected bool m_playing;
	
	public DamageIndicator() {}
	
	protected virtual void Awake()
	{
		m_queue = new List<string>();
	}
	
	protected virtual void Start ()
	{
		m_label = GetComponentInChildren<UILabel>();
		gameObject.SetActive(false);
		m_playing = false;
	}
	
	public virtual void Set(string sResult)
	{
		Set(sResult, 0f);
	}

	public virtual void Set(string sResult, float nDelay)
	{
		if (m_playing)
		{
			m_queue.Add(sResult);
		}
		else
		{
			m_playing = true;
			// Runs on BootMgr.inst because this object is inactive between plays, and Unity cannot
			// start a coroutine on an inactive object.
			BootMgr.inst.StartCoroutine(JobPlay(sResult, nDelay));
		}
	}

	protected virtual IEnumerator JobPlay(string sResult, float nDelay)
	{
		yield return new WaitForSeconds(nDelay);
		// The indicator may be destroyed during the wait; each part re-checks this before touching
		// its own state.
		if (this != null)
		{
			transform.position = transform.parent.position;
			yield return null;
			
			m_label.text = sResult;
			yield return null;
			
			this.gameObject.SetActive(true);
			yield return null;
			
			LeanTween.move(gameObject, transform.position + new Vector3(0f, 2f, 0f), 1.5f).setEase(LeanTweenType.easeOutQuad);
			
			yield return new WaitForSeconds(1.6f);
		}
		
		if (this != null)
		{
			m_playing = false;
			gameObject.SetActive(false);
			
			if (m_queue.Count > 0)
			{
				// m_playing is already false here, so this Set starts the next play at once with
				// no delay.
				Set(m_queue[0]);
				m_queue.RemoveAt(0);
			}
		}
	}
}
