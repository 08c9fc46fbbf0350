/*
 * Displays daily quest progress in a pop-in dialog reachable through the static inst, which Start
 * sets and OnDestroy clears. ShowDailyQuest animates the dialog in only when it is hidden, then
 * always rebuilds the text, clears bFirst and runs the first-time check for the daily feature.
 * OnClose dispatches the event that hides the first-time hint before hiding the dialog.
 */
using System.Collections;
using UnityEngine;

public class DailyQuestDialog : MonoBehaviour {

	public UILabel m_txtDailyQuests;
	public UILabel m_txtDailyQuestTitle;
	public UISprite m_icon;
	public Match3Sprite	m_questIcon;
	
	public static DailyQuestDialog	inst; //singleton
	
public	virtual void Start () {
	inst = this;
	HideDailyQuest();
}

public virtual void OnDestroy()
{
	inst = null;
}

public static	bool bFirst = true;
public virtual void ShowDailyQuest()
{
	if(!gameObject.activeSelf)
	{
		gameObject.SetActive(true);
		// Subtracting each component moves the dialog to x 0, y 0 while keeping its z.
		transform.localPosition += (Vector3.right * transform.localPosition.x * -1);
		transform.localPosition += (Vector3.up * transform.localPosition.y * -1);
		
		transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
		iTween.ScaleTo (gameObject, iTween.Hash("scale", new Vector3(1,1,1), "time", 0.3f, "islocal", true));
	}
	// Refreshed once showing, since a completed quest's report runs as a coroutine of the dialog.
	UpdateDailyQuests();
	bFirst = false;
	((GameModel)M3Model.instance).GetFirstTimeHandler().CheckFirstTime("FIRST_DAILY");
}

public virtual bool IsVisible ()
{
	return gameObject.activeSelf;
}

public virtual void OnClose ()
{
	M3Model.instance.eventHideFirstTime.Dispatch();
	HideDailyQuest();
}

public virtual void HideDailyQuest ()
{
	gameObject.SetActive(false);
}

public virtual void UpdateDailyQuests()
{
	M3Model model = M3Model.instance;
	string sProgress = string.Empty;
	string sTitle = string.Empty;
	string sQuest = null;
	int i;
	
	string[] aQuests = model.GetDailyQuestList();
	// Titles are concatenated without separators, while the quest icon and star sprite are
	// overwritten per quest, so the last quest with trophy data decides them.
	for (i = 0; i < aQuests.Length; ++i)
	{
		sQuest = aQuests[i];
		M3TrophyData trophy = model.GetDailyQuest(sQuest);
		if(trophy != null)
		{
			m_questIcon.Set(trophy.GetImageName(), trophy.GetAtlasName());
			sTitle += Mgr<LocalizationMgr>.inst.StringLookup(sQuest);
			if(trophy.IsUnlocked())
			{
				sProgress += Mgr<LocalizationMgr>.inst.StringLookup(sQuest) + " COMPLETED.\n";
				m_icon.spriteName = "star_Lit";
				// The completed quest is reported to the server on every refresh that finds it
				// unlocked.
				StartCoroutine_Auto(
					M3Server.inst.DailyChallenge(sQuest, OnSuccess, OnFailure));
			}
			else
			{
				sProgress += Mgr<LocalizationMgr>.inst.StringLookup("dailyQuestCurrent") + " " + trophy.GetRecorded() + " of " + trophy.GetRequired() + "\n";
				m_icon.spriteName = "star_unlit";
			}
		}
	}
	
	m_txtDailyQuestTitle.text = sTitle;
	m_txtDailyQuests.text = sProgress;
}

public virtual void OnSuccess (System.Collections.Hashtable result)
{
}

public virtual void OnFailure (string error)
{
}
}
