/*
 * Pops one of three board icons with a bounce, holds it, then fades it out while it grows. The FP
 * icon is driven by the model's FP-mode event, while the tower and princess icons are shown by
 * direct calls. All three share bShowingIcon, so only one is up at a time and a show request made
 * while another icon is showing is dropped. Each icon runs the same cycle: Show, a timed Invoke of
 * Close, a 0.2-second fade and grow, then Hide, which clears the flag.
 */
using UnityEngine;

[System.SerializableAttribute]
public class BoardIcons : MonoBehaviour 
{
	public UISprite kFPIcon;
	public UISprite kTowerIcon;
	public UISprite kPrincessIcon;

	protected Vector3 vFPStartScale;
	protected Vector3 vTowerStartScale;
	protected Vector3 vPrincessStartScale;

	protected Transform kCurrIcon;
	protected bool bShowingIcon;

	public BoardIcons ()
	{
	}

	public virtual void Start ()
	{
		bShowingIcon = false;

		// The scales are recorded before the icons are hidden and shrunk, because the show tweens
		// animate back to these values.
		vFPStartScale = kFPIcon.gameObject.transform.localScale;
		vTowerStartScale = kTowerIcon.gameObject.transform.localScale;
		vPrincessStartScale = kPrincessIcon.gameObject.transform.localScale;

		HideFPIcon();
		HideTowerIcon();
		HidePrincessIcon();

		M3Model.instance.eventFPMode += ShowFPIcon;
	}
	
	public virtual void OnDestroy ()
	{
		M3Model.instance.eventFPMode -= ShowFPIcon;
	}

	public virtual void ShowFPIcon (EventData kEvent)
	{
		string sEvent = kEvent.data["event"].ToString();
		// Only the value "start" in the event's "event" entry shows the icon; every other value is
		// ignored.
		if(sEvent == "start" && !bShowingIcon)
		{
			kFPIcon.gameObject.SetActive(true);
			kFPIcon.alpha = 1;
			kFPIcon.gameObject.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
			iTween.ScaleTo(kFPIcon.gameObject, iTween.Hash("scale", vFPStartScale, "islocal", true, "time", 1, "easetype", "easeOutBounce"));

			// The FP icon holds for one second, while the tower and princess icons hold for 1.5
			// seconds.
			Invoke("CloseFPIcon", 1.0f);
			bShowingIcon = true;
		}
	}

	public virtual void CloseFPIcon ()
	{
		// The icon grows to three times its start x scale on every axis; for example, a start x of
		// 1 grows to (3, 3, 3).
		float newScale = vFPStartScale.x * 3.0f;
		Vector3 newScaleVec = new Vector3(newScale, newScale, newScale);

		// ValueTo runs on this object and passes each value from 1 down to 0 to UpdateFPAlpha, so
		// the fade runs alongside the scale tween.
		iTween.ValueTo(this.gameObject, iTween.Hash("from", 1.0f, "to", 0.0f, "time", 0.2f, "onupdate", "UpdateFPAlpha"));
		// oncompletetarget sends HideFPIcon to this object rather than to the icon that the tween
		// animates.
		iTween.ScaleTo(kFPIcon.gameObject, iTween.Hash("scale", newScaleVec, "islocal", true, "time", 0.2f, "easetype", "easeInQuad", "oncomplete", "HideFPIcon", "oncompletetarget", this.gameObject));
	}

	public virtual void UpdateFPAlpha (float fValue)
	{
		kFPIcon.alpha = fValue;
	}

	public virtual void HideFPIcon ()
	{
		kFPIcon.gameObject.SetActive(false);
		bShowingIcon = false;
	}

	public virtual void ShowTowerIcon ()
	{
		if(!bShowingIcon)
		{
			kTowerIcon.gameObject.SetActive(true);
			kTowerIcon.alpha = 1;
			kTowerIcon.gameObject.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
			iTween.ScaleTo(kTowerIcon.gameObject, iTween.Hash("scale", vTowerStartScale, "islocal", true, "time", 1, "easetype", "easeOutBounce"));

			Invoke("CloseTowerIcon", 1.5f);
			bShowingIcon = true;
		}
	}

	public virtual void CloseTowerIcon ()
	{
		float newScale = vTowerStartScale.x * 3.0f;
		Vector3 newScaleVec = new Vector3(newScale, newScale, newScale);
		
		iTween.ValueTo(this.gameObject, iTween.Hash("from", 1.0f, "to", 0.0f, "time", 0.2f, "onupdate", "UpdateTowerAlpha"));
		iTween.ScaleTo(kTowerIcon.gameObject, iTween.Hash("scale", newScaleVec, "islocal", true, "time", 0.2f, "easetype", "easeInQuad", "oncomplete", "HideTowerIcon", "oncompletetarget", this.gameObject));
	}
	
	public virtual void UpdateTowerAlpha (float fValue)
	{
		kTowerIcon.alpha = fValue;
	}

	public virtual void HideTowerIcon ()
	{
		kTowerIcon.gameObject.SetActive(false);
		bShowingIcon = false;
	}

	public virtual void ShowPrincessIcon ()
	{
		if(!bShowingIcon)
		{
			kPrincessIcon.gameObject.SetActive(true);
			kPrincessIcon.alpha = 1;
			kPrincessIcon.gameObject.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
			iTween.ScaleTo(kPrincessIcon.gameObject, iTween.Hash("scale", vPrincessStartScale, "islocal", true, "time", 1, "easetype", "easeOutBounce"));

			Invoke("ClosePrincessIcon", 1.5f);
			bShowingIcon = true;
		}
	}
	
	public virtual void ClosePrincessIcon ()
	{
		float newScale = vPrincessStartScale.x * 3.0f;
		Vector3 newScaleVec = new Vector3(newScale, newScale, newScale);
		
		iTween.ValueTo(this.gameObject, iTween.Hash("from", 1.0f, "to", 0.0f, "time", 0.2f, "onupdate", "UpdatePrincessAlpha"));
		iTween.ScaleTo(kPrincessIcon.gameObject, iTween.Hash("scale", newScaleVec, "islocal", true, "time", 0.2f, "easetype", "easeInQuad", "oncomplete", "HidePrincessIcon", "oncompletetarget", this.gameObject));
	}
	
	public virtual void UpdatePrincessAlpha (float fValue)
	{
		kPrincessIcon.alpha = fValue;
	}
	
	public virtual void HidePrincessIcon ()
	{
		kPrincessIcon.gameObject.SetActive(false);
		bShowingIcon = false;
	}
}
