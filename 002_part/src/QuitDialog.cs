/*
 * Confirms quitting a level by showing localized text and the level's wood. On quit it fails the
 * level on the server while keeping a penalty-scaled share of the wood, then fades out and loads
 * the map scene. Input stays blocked while the request runs. Success and error both end in
 * OnFailLevelDone, on error through the error dialog's callback when that dialog is open. Cancel
 * pops the QUIT dialog, resumes the game and returns to the pause menu.
 */
using System;

using Boo.Lang.Runtime;
using UnityEngine;

[Serializable()]
public class QuitDialog : MonoBehaviour
{
	public UILabel txtTitle;
	public UILabel txtHeader1;
	public UILabel txtHeader2;
	public UILabel txtQuit;
	public UILabel txtResourceCost;
	public SceneGame m_kGameScene;
	protected int m_iKeepWood;
	
	virtual public void Start()
	{
		HideMenu();
	}
	
	virtual public void ShowMenu()
	{
		Mgr<InputMgr>.inst.PushDialog(InputDialog.QUIT,new CallableAction(OnCancel));
		gameObject.SetActive(true);
		var coord = 0;
		var pos = gameObject.transform.localPosition;
		pos.x = coord;
		gameObject.transform.localPosition = pos;
		coord = 0;
		pos = gameObject.transform.localPosition;
		pos.y = coord;
		gameObject.transform.localPosition = pos;
		txtTitle.text = Mgr<LocalizationMgr>.inst.StringLookup("quitTitle");
		txtHeader1.text = Mgr<LocalizationMgr>.inst.StringLookup("quitHeader1");
		txtHeader2.text = Mgr<LocalizationMgr>.inst.StringLookup("quitHeader2");
		txtQuit.text = Mgr<LocalizationMgr>.inst.StringLookup("quitQuit");
		txtResourceCost.text = M3Model.instance.GetLevelWood(true).ToString();
		var level = M3Model.instance.GetCurrentLevel();
	}
	
	virtual public void OnQuit()
	{
		Mgr<InputMgr>.inst.BlockInput(gameObject,true);
		Mgr<PerformanceMgr>.inst.ResetTimeScale();
		var woodAmount = M3Model.instance.GetLevelWood(true);
		// The kept wood is the level wood times the penalty, truncated toward zero. For example,
		// 50 wood at a 0.5 penalty keeps 25.
		m_iKeepWood = (int)(woodAmount*M3Model.instance.GetLevelWoodPenalty(true));
		StartCoroutine(M3Server.inst.FailLevel(m_iKeepWood,new CallableAction(OnFailLevelDone),new CallableAction(OnFailLevelError)));
		Mgr<InputMgr>.inst.ClearDialogStack();
	}
	
	protected virtual void OnFailLevelDone()
	{
		Mgr<InputMgr>.inst.BlockInput(gameObject,true);
		M3Model.instance.AddFailureWood(m_iKeepWood);
		Mgr<FadeMgr>.inst.fade = 1f;
		// Waits the fade duration before loading so the fade can finish. LoadMenu is reached only
		// by name.
		Invoke("LoadMenu",Mgr<FadeMgr>.inst.time);
	}
	
	protected virtual void OnFailLevelError()
	{
		if (ErrorDialog.inst.IsOpen())
		{
			// Input is unblocked so the player can dismiss the error dialog, and dismissing it
			// then continues into OnFailLevelDone.
			Mgr<InputMgr>.inst.BlockInput(gameObject,false);
			ErrorDialog.inst.SetCallback(new CallableAction(OnFailLevelDone));
		}
		else
		{
			OnFailLevelDone();
		}
	}
	
	protected virtual void LoadMenu()
	{
		MasterUIScene.kStartScene = SceneName.MAP;
		MasterUIScene.bShowSubnav = true;
		Mgr<LoadingMgr>.inst.LoadLevel("MasterUIScene");
	}
	
	virtual public void OnCancel()
	{
		Mgr<InputMgr>.inst.PopDialog(InputDialog.QUIT);
		m_kGameScene.ResumeGame();
		HideMenu();
		// After resuming, the scene's pause button path brings the pause menu back.
		m_kGameScene.PauseButton();
	}
	
	virtual public void HideMenu()
	{
		gameObject.SetActive(false);
	}
}
