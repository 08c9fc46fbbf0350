/*
 * Page whose localized title and optional PSN login controls are set up again whenever the
 * platform goes online or offline. Both events are routed to OnOnline. The page starts hidden.
 */
using UnityEngine;

//NGUI
[System.Serializable]
public class VitaPage : MonoBehaviour 
{
	public UILabel 	kTitleLabel;
	public string	sTitleKey;
	
	public Transform kPSNLogin;
	public bool		bShowPSNLogin;
	public UILabel 	kConnectText;
	
	//------------------ NGUI

	public virtual void Start()
	{
		Mgr<NetworkMgr>.inst.platform.eventOnline += OnOnline;
		Mgr<NetworkMgr>.inst.platform.eventOffline += OnOnline;

		gameObject.SetActive(false);
	}
	
	public virtual void OnDestroy()
	{
		Mgr<NetworkMgr>.inst.platform.eventOnline -= OnOnline;
		Mgr<NetworkMgr>.inst.platform.eventOffline -= OnOnline;
	}

	protected virtual void OnOnline(EventData kEvent)
	{
		SetUpPage();
	}
	
	protected virtual void SetUpPage()
	{
		kTitleLabel.text = Mgr<LocalizationMgr>.inst.StringLookup(sTitleKey);
		
		// The connect text and login controls are toggled by bShowPSNLogin only when kPSNLogin is
		// assigned.
		if(kPSNLogin != null)
		{
			kConnectText.gameObject.SetActive(bShowPSNLogin);
			kPSNLogin.gameObject.SetActive(bShowPSNLogin);
		}
	}
	
	public virtual void OnPSN()
	{
	}
	
	public virtual void UpdateTitleText(string sText)
	{
		// Replaces the localized title until the next SetUpPage call.
		kTitleLabel.text = sText;
	}
}
