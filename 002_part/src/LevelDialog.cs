/*
 * Shows the level popup on the map. The play button appears only for an open level, the stamina
 * group only when stamina is lacking, and weekly levels show their multiplier or a locked note.
 * While open, the popup holds MAPLEVEL navigation, where enter clicks play and cancel closes;
 * closing pops that navigation and stops the play text pulse. OnStamina sends the player to the
 * stamina store panel, with the map as the return scene.
 */
using UnityEngine;
public class LevelDialog : MonoBehaviour
{
	public Transform m_kPlayButton;
	public Transform m_kStaminaGroup;
	
	public MasterUIScene kMasterUI;
	
	public Transform kPlayText;

	protected Vector3 m_vLocalScale;
	
	protected bool m_bInit;
	
	protected float m_fPlayTextStartScale;
	protected float m_playTextScale;
	
public UILabel kWeeklyText;
	public UISprite kWeeklyIcon;

public virtual void Start ()
{
	m_bInit = true;
	
	m_vLocalScale = gameObject.transform.localScale;
	
	m_fPlayTextStartScale = 1F;
	
	gameObject.SetActive(false);
}

public virtual void OnNavigation (InputNavigation navigation)
{
	switch (navigation)
	{
	case InputNavigation.ENTER:
		Mgr<InputMgr>.inst.ClickButton(m_kPlayButton.gameObject);
		break;
	case InputNavigation.CANCEL:
		CloseLevelPopup();
		break;
	}
}

public virtual void ShowLevelPopup (M3LevelData kLevel, M3LevelStatus kLevelStatus)
{
	// Navigation is pushed on every show; only CloseLevelPopup pops it, not HideLevelPopup.
	Mgr<InputMgr>.inst.PushNavigation(InputDialog.MAPLEVEL, CallableWrapper.From(OnNavigation));
	
	if(m_bInit)
	{
		m_bInit = false;
	}
	
	m_kStaminaGroup.gameObject.SetActive(false);
	
		if(kLevelStatus == M3LevelStatus.OPEN)
		{
			m_kPlayButton.gameObject.SetActive(true);
			
			StartPlayButtonTween();
		}
		else m_kPlayButton.gameObject.SetActive(false);

	if(kLevelStatus == M3LevelStatus.NEED_STAMINA)
		{
			m_kStaminaGroup.gameObject.SetActive(true);
			
			kWeeklyText.text = string.Empty;
			kWeeklyIcon.gameObject.SetActive(false);
		}
		else if(kLevel.bWeekly)
	{
		if(kLevelStatus == M3LevelStatus.OPEN)
		{
			// The multiplier becomes a floored percentage: 1.257 gives 125%.
			kWeeklyText.text = Mathf.Floor(kLevel.npcMultiplier * 100f).ToString() + "%";
		kWeeklyIcon.gameObject.SetActive(true);
		}
		else
			kWeeklyText.text = Mgr<LocalizationMgr>.inst.StringLookup("WeeklyLocked");
	}
		else
		{
			kWeeklyText.text = string.Empty;
			kWeeklyIcon.gameObject.SetActive(false);
		}

	gameObject.SetActive(true);

	transform.localPosition += (Vector3.right * transform.localPosition.x * -1);	// move back to center of view port
	transform.localPosition += (Vector3.up * transform.localPosition.y * -1);			// move back to center of view port
}

protected virtual void StartPlayButtonTween ()
		{
			// Resetting to the start scale first makes each show pulse between 1 and 1.1, instead
			// of starting from wherever a stopped tween left the text.
			m_playTextScale = m_fPlayTextStartScale;
			kPlayText.gameObject.transform.localScale = new Vector3(m_fPlayTextStartScale, m_fPlayTextStartScale, m_fPlayTextStartScale);
			
			float fEnd = m_playTextScale * 1.1F;
			
			iTween.ScaleTo(kPlayText.gameObject, iTween.Hash("scale", new Vector3(fEnd, fEnd, fEnd), "islocal", true, "time", 0.6F, "easetype", "easeInOutQuad", "looptype", "pingPong"));
		}

protected virtual void StopPlayButtonTween ()
	{
		iTween.Stop(kPlayText.gameObject);
	}
	
public virtual void CloseLevelPopup()
{
	// The active check keeps a repeated close from popping navigation twice.
	if(gameObject.activeSelf)
	{
		Mgr<InputMgr>.inst.PopNavigation(InputDialog.MAPLEVEL);
		HideLevelPopup();
	}
}

public virtual void HideLevelPopup()
{
				StopPlayButtonTween();
				gameObject.SetActive(false);
}

public virtual void OnStamina()
{
	// Target and return scene are set before switching scenes.
	StoreScene.SetTarget(StorePanelType.STAMINA);
	StoreScene.SetReturn(SceneName.MAP);
	
	kMasterUI.GoToScene (SceneName.STORE);
}
}
