/*
 * A navigation bar whose five buttons grow from a tenth of full size when it starts, and which can
 * be hidden and shown as a group. Each button leads to a scene through a debounced hand-off to the
 * parent MasterUIScene, delayed by one frame.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class Subnav : MonoBehaviour {

	public Transform	m_kHomeButton;
	public Transform	m_kSocialButton;
	public Transform	m_kUpgradeButton;
	public Transform	m_kStoreButton;
	public UISprite		m_kSaleIcon;
	public Transform	m_kSettingsButton;
	public Transform	m_kAllButtons;		//	Allow us to access both the background and the buttons
	public MasterUIScene m_kParent;
	
	protected float 	fLastTimeClicked;
	
	public bool 		m_bButtonsHidden;
	
	// Use this for initialization
	public virtual void Start () {
		// Seeding with the start time also blocks navigation during the first second after the bar
		// appears.
		fLastTimeClicked = Time.time;
		
		// Set the initial button scale
		m_kHomeButton.localScale = new Vector3(0.1f, 0.1f, 0.1f);
		m_kSocialButton.localScale = new Vector3(0.1f, 0.1f, 0.1f);
		m_kUpgradeButton.localScale = new Vector3(0.1f, 0.1f, 0.1f);
		m_kStoreButton.localScale = new Vector3(0.1f, 0.1f, 0.1f);
		m_kSettingsButton.localScale = new Vector3(0.1f, 0.1f, 0.1f);
		
		// One shared argument table, so each button scales to full size after a 0.3s delay over
		// 0.2s.
		Hashtable args = new Hashtable();
		args.Add("scale", new Vector3(1, 1, 1));
		args.Add("delay", 0.3f);
		args.Add("time", 0.2f);
		args.Add("easetype", "easeOutQuad");
		
		iTween.ScaleTo(m_kHomeButton.gameObject, args);
		iTween.ScaleTo(m_kSocialButton.gameObject, args);
		iTween.ScaleTo(m_kUpgradeButton.gameObject, args);
		iTween.ScaleTo(m_kStoreButton.gameObject, args);
		iTween.ScaleTo(m_kSettingsButton.gameObject, args);
		
		m_kAllButtons.gameObject.SetActive(true);
		m_bButtonsHidden = false;
		
		m_kSaleIcon.gameObject.SetActive(M3Model.instance.HasSaleItem(0));
	}
	
	public virtual void HideButtons()
	{
		m_kAllButtons.gameObject.SetActive(false);
		m_bButtonsHidden = true;
	}
	
	public virtual void ShowButtons()
	{
		m_kAllButtons.gameObject.SetActive(true);
		m_bButtonsHidden = false;
	}
	
	public virtual void UpdateButtonStates()
	{
	}
	
	public virtual void OnNavHome()		{ OnGoToScene(SceneName.MAP);		}
	public virtual void OnNavUpgrade()	{ OnGoToScene(SceneName.UPGRADE);	}
	/// <summary>
	/// Makes the store open on its main menu rather than on a panel left from an earlier SetTarget
	/// call.
	/// </summary>
	public virtual void OnNavStore()	{ StoreScene.SetTarget(StorePanelType.MENU);	OnGoToScene(SceneName.STORE);		}
	public virtual void OnNavSocial()	{ OnGoToScene(SceneName.SOCIAL);	}
	public virtual void OnNavOptions()	{ OnGoToScene(SceneName.OPTIONS);	}
	
	protected virtual void ClearAnimations()
	{
		m_kParent.ClearScreen();
	}
		
	public virtual void OnGoToScene(SceneName sName)
	{
		float fTime = Time.time - fLastTimeClicked;
		
		// Clicks within 1 second of the last accepted one are dropped without updating the timer.
		// After an accepted click at 9.8s, a click at 10.4s is ignored and one at 10.9s goes
		// through.
		if(fTime > 1.0f) {
			fLastTimeClicked = Time.time;
			StartCoroutine(JobGoToScene(sName));
		}
	}

	protected virtual IEnumerator JobGoToScene(SceneName sName)
	{
		Mgr<SoundMgr>.inst.PlayFx("NewPlayerStart");
		// The sound starts first; the scene change waits one frame.
		yield return null;
		m_kParent.SubnavSelected(sName);
	}

}
