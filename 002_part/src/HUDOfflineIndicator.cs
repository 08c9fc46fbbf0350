/*
 * Flashes a connection-status sprite driven by M3Server events. A sent request shows the online
 * sprite and an error shows the offline one, each hiding the whole indicator after two seconds;
 * busy shows its sprite with no timer. Start points the busy sprite at the offline sprite, so busy
 * and offline share one image, then hides the indicator and subscribes only if a server exists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Boo.Lang.Runtime;

[Serializable]
public class HUDOfflineIndicator : MonoBehaviour
{
	public UISprite m_kOffline;
	public UISprite m_kOnline;
	public UISprite m_kBusy;
	
	public HUDOfflineIndicator()
	{
	}

	// engine //////////////////////////////////////////////////
	public virtual void Start()
	{
		m_kBusy = m_kOffline;
		Hide();
		// The bool cast uses Unity's object test, so a destroyed server counts as absent.
		if ((bool)M3Server.inst) {
			M3Server.inst.eventSent += ShowOnline;
			M3Server.inst.eventError += ShowOffline;
			M3Server.inst.eventBusy += ShowBusy;
		}		
	}
	
	public virtual void OnDestroy()
	{
		if ((bool)M3Server.inst) {
			M3Server.inst.eventSent -= ShowOnline;
			M3Server.inst.eventError -= ShowOffline;
			M3Server.inst.eventBusy -= ShowBusy;
		}
	}
	
	public virtual void Hide()
	{
		gameObject.SetActive(false);
	}
	
	public virtual void ShowOnline(EventData kEvent)
	{
		gameObject.SetActive(true);
		m_kBusy.gameObject.SetActive(false);
		m_kOffline.gameObject.SetActive(false);
		m_kOnline.gameObject.SetActive(true);
		Invoke("Hide", (float)2);
	}
	
	public virtual void ShowOffline(EventData kEvent)
	{
		gameObject.SetActive(true);
		m_kBusy.gameObject.SetActive(false);
		m_kOffline.gameObject.SetActive(true);
		m_kOnline.gameObject.SetActive(false);
		Invoke("Hide", (float)2);
	}
	
	public virtual void ShowBusy(EventData kEvent)
	{
		gameObject.SetActive(true);
		// The offline sprite goes off first, as it is also the busy sprite.
		m_kOffline.gameObject.SetActive(false);
		m_kBusy.gameObject.SetActive(true);
		m_kOnline.gameObject.SetActive(false);
	}
}
