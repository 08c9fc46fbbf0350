/*
 * Runs the victory screen after a level as a sequence of sliding panels (reward chests, gem
 * totals, stars), advancing one panel each time the player presses Continue.
 * BeginEndOfLevelSequence starts the sequence, and m_iCurrScreen records which panel is showing:
 * counting starts at 0 for normal levels and at 10 for weekly levels, so OnContinue can tell the
 * two orders apart. After the last panel, OnEndOfSequence fades out and LoadNewScene picks the
 * next scene: voucher, upgrade or map. The Facebook share button's visibility is refreshed when
 * the player signs in, and that subscription is removed at the end of the sequence.
 */
using UnityEngine;
using System.Collections;
using System;

[Serializable]
public class EndOfLevelDialog : MonoBehaviour
{
	public SceneGame m_kGameScene;
	public VoucherDialog m_kVoucherDialog;
	public GemTotalsBox m_kGemDialog;
	public SlotDialog m_kRewardsDialog;
	public StarsDialog m_kStarsDialog;
	
	public UITable playerStuffTable;
	public UILabel txtDiamonds;
	public UILabel txtGold;
	public Transform kGoldObj;
	public UIButton m_kFacebookButton;
	public Transform kDiamondObj;
	
	public Transform m_kContinueButton;
 
	protected int m_iRewardDiamonds = 0;
	/// <summary>
	/// Distance each finished panel is moved left; a panel at x = 0 ends at x = -1900.
	/// </summary>
	protected int m_iScrollWidth = 1900;
	/// <summary>
	/// Panel counter read by OnContinue; EndRewardChests can also advance it to skip the gem totals
	/// panel.
	/// </summary>
	protected int m_iCurrScreen = 0;
	
	protected SoundSource kCheeringSound;
	protected M3LevelData m_kLevel;
	
	/// <summary>
	/// Set by ShowVoucherDialog so LoadNewScene goes to the voucher scene instead of the upgrade or
	/// map scene.
	/// </summary>
	protected bool m_bVoucher = false;
	
	public virtual void Start()
	{
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Coroutine: fills the resource labels, centres the dialog at scale 0.1, waits 2 s, grows it
	/// to full size over 0.3 s, then opens the first panel. The Continue button stays hidden until
	/// ShowContinueButton is called.
	/// </summary>
	public virtual IEnumerator BeginEndOfLevelSequence()
	{	
		////////////////////////////////
		// setup side scrolling dialogs
		txtDiamonds.text = M3Model.instance.GetWood().ToString();
		m_iRewardDiamonds = 0;
		txtGold.text = M3Model.instance.GetGold().ToString();
		playerStuffTable.Reposition();

		Mgr<SoundMgr>.inst.PlayFx("VictoryTransition");
		
		gameObject.SetActive( true );
		Vector3 newColPos = gameObject.transform.localPosition;
		newColPos.x = 0;
		gameObject.transform.localPosition = newColPos;
		
		Vector3 newPos = gameObject.transform.localPosition;
		newPos.y = 0;
		gameObject.transform.localPosition = newPos;
		
		gameObject.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
		
		HideContinueButton();
		// The handle is kept so OnFacebook and OnEndOfSequence can fade this looping sound out.
		kCheeringSound = Mgr<SoundMgr>.inst.PlayFx("CheeringLoop");
		// wait a bit so the menu loads
		yield return new WaitForSeconds(2.0f);
		
		// scale up
		LeanTween.scale(gameObject, new Vector3(1, 1, 1), 0.3f).setEase(LeanTweenType.easeOutQuad);
		yield return new WaitForSeconds(0.3f);
		
		m_kLevel = M3Model.instance.GetCombat().GetLevel();
		// Weekly levels start at screen 10 and show stars first; other levels leave the counter as
		// it is and start with the reward chests.
		if (m_kLevel.bWeekly)
		{
			m_iCurrScreen = 10;
			M3Model.instance.UpdateStarsLevelEnd(m_kLevel);
			ShowStars();
		}
		else
		{
			StartCoroutine(ShowRewardChests());
		}

		// Facebook event for button
		if (Mgr<SocialMgr>.inst.facebook != null)
		{
			// Lets the share button appear once sign-in completes; OnEndOfSequence removes this
			// handler.
			Mgr<SocialMgr>.inst.facebook.eventAuthenticated += OnFacebookEvent;
		}
	}

	/// <summary>
	/// Pushes the LEVELEND input dialog so that Continue input calls OnContinue; OnContinue pops it
	/// again.
	/// </summary>
	public virtual void ShowContinueButton()
	{
		InputDialog iInputID = InputDialog.LEVELEND;
		Mgr<InputMgr>.inst.PushDialog(iInputID, CallableWrapper.From(OnContinue));
		
		m_kContinueButton.gameObject.SetActive(true);
	
		UpdateFacebookButton();
	}

	/// <summary>
	/// Does nothing until a level is known and it has a feed name; otherwise the button's
	/// visibility follows CanShareFeed.
	/// </summary>
	protected virtual void UpdateFacebookButton()
	{
		if (m_kLevel != null && m_kLevel.sFeed != string.Empty)
		{
			string featureName = m_kLevel.sFeed;
			m_kFacebookButton.gameObject.SetActive(M3Model.instance.CanShareFeed(featureName));
		}
	}

	public virtual void OnFacebookEvent(EventData kEvent)
	{
		UpdateFacebookButton();
	}

	/// <summary>
	/// If offline, shows an error and tries to reconnect; if online but not signed in, starts a
	/// Facebook login; otherwise shares the feed. The first two cases fade out the cheering sound.
	/// </summary>
	public virtual void OnFacebook()
	{
		string featureName = m_kLevel.sFeed;
		if (M3Model.instance.CanShareFeed(featureName))
		{
			if (!M3Server.inst.IsConnected())
			{
				kCheeringSound.Stop(0.5f);
				ErrorDialog.inst.ShowErrorDialog(
					ErrorDialogCategory.GENERAL,
					Mgr<LocalizationMgr>.inst.StringLookup("SignedOut_ErrorTitle"),
					Mgr<LocalizationMgr>.inst.StringLookup("ErrorOfflineSharing"));
				
				M3Server.inst.AttemptToConnect();
			}
			else if (!Mgr<SocialMgr>.inst.facebook.authenticated)
			{
				kCheeringSound.Stop(0.5f);
				Mgr<SocialMgr>.inst.facebook.Login(true);
			}
			else
			{
				M3Model.instance.ShareFeed(featureName, new Hashtable());
			}
		}
	}

	protected virtual void HideContinueButton()
	{
		m_kContinueButton.gameObject.SetActive(false);
		m_kFacebookButton.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Example, normal level above level 1: press 1 → chests out, gems in; press 2 → gems out,
	/// stars in; press 3 → scene change. Weekly levels follow the same steps from 11 to 14.
	/// </summary>
	public virtual void OnContinue()
	{
		InputDialog iInputID = InputDialog.LEVELEND;
		Mgr<InputMgr>.inst.PopDialog(iInputID);
		
		HideContinueButton();
		
		m_iCurrScreen = m_iCurrScreen + 1;
		switch(m_iCurrScreen)
		{
			case 1: { EndRewardChests(); break; }
			case 2: { EndShowGemTotals(); UpdatePlayerStuff(); break; }
			case 3: { OnEndOfSequence(); UpdatePlayerStuff(); break; }
			
			case 11: { EndShowStars(); break; }
			case 12: { EndRewardChests(); break; }
			case 13: { EndShowGemTotals(); UpdatePlayerStuff(); break; }
			case 14: { OnEndOfSequence(); UpdatePlayerStuff(); break; }
		}	
	}
	
	/// <summary>
	/// A label is updated and given a punch animation only when the model value differs from the
	/// number shown, so unchanged totals stay still.
	/// </summary>
	public virtual void UpdatePlayerStuff() 
	{
		if (M3Model.instance.GetWood() != int.Parse(txtDiamonds.text) )
		{
			txtDiamonds.text = M3Model.instance.GetWood().ToString();
			iTween.PunchScale(kDiamondObj.gameObject, iTween.Hash("x", 1.8f, "y", 1.8f, "time", 1));
		}

		if (M3Model.instance.GetGold() != int.Parse(txtGold.text))
		{
			txtGold.text = M3Model.instance.GetGold().ToString();
			iTween.PunchScale(kGoldObj.gameObject, iTween.Hash("x", 1.8f, "y", 1.8f, "time", 1));
		}

		playerStuffTable.Reposition();
	}
	
	public virtual void UpdatePlayerGold() 
	{
		if (M3Model.instance.GetGold() != int.Parse(txtGold.text))
		{
			txtGold.text = M3Model.instance.GetGold().ToString();
			iTween.PunchScale(kGoldObj.gameObject, iTween.Hash("x", 1.8f, "y", 1.8f, "time", 1));
		}

		playerStuffTable.Reposition();
	}
	
	/// <summary>
	/// Adds to the diamond count this dialog has collected; GetRewardDiamonds reads the total, and
	/// BeginEndOfLevelSequence resets it to 0.
	/// </summary>
	public virtual void UpdateRewardDiamonds(int kCount) 
	{
		m_iRewardDiamonds += kCount;
	}
	
	public virtual int GetRewardDiamonds()
	{
		return m_iRewardDiamonds;
	}


	//////////////////////////////////////////////////
	// GEM TOTALS
	protected virtual void ShowGems() 
	{
		////////////////////////////
		// position off to the side
		Vector3 newColPos = m_kGemDialog.gameObject.transform.localPosition;
		newColPos.y = 0;
		m_kGemDialog.gameObject.transform.localPosition = newColPos;

		Vector3 newPos = m_kGemDialog.gameObject.transform.localPosition;
		// Starts 900 units to the right, then slides in to x = 0 over 0.5 s.
		newPos.x = 900;
		m_kGemDialog.gameObject.transform.localPosition = newPos;

		iTween.MoveTo(
			m_kGemDialog.gameObject, iTween.Hash (
			"x", 0,
			"time", 0.5f,
			"islocal", true,
			"easeType", "easeOutQuad"
		));
		
		m_kGemDialog.ShowGemTotals();
	}

	protected virtual void EndShowGemTotals()
	{
		// Slides out left by m_iScrollWidth. Weekly levels end here because they show stars first;
		// other levels go on to the stars.
		float nextX = m_kGemDialog.gameObject.transform.localPosition.x - m_iScrollWidth;
		iTween.MoveTo(
			m_kGemDialog.gameObject, iTween.Hash (
			"x", nextX,
			"time", 0.5f,
			"islocal", true,
			"easeType", "easeInQuad"
		));

		if (m_kLevel.bWeekly)
		{
			OnEndOfSequence();
		}
		else
		{
			ShowStars();
		}
	}

	///////////////////////////////////////////////
	// reward chests
	protected virtual IEnumerator ShowRewardChests()
	{
		// Slot setup runs as its own coroutine; this one waits one frame before centring the
		// panel.
		StartCoroutine(m_kRewardsDialog.InitSlots());
		yield return null;
		
		Vector3 newColPos = m_kRewardsDialog.gameObject.transform.localPosition;
		newColPos.y = 0;
		m_kRewardsDialog.gameObject.transform.localPosition = newColPos;

		Vector3 newPos = m_kRewardsDialog.gameObject.transform.localPosition;
		newPos.x = 0;
		m_kRewardsDialog.gameObject.transform.localPosition = newPos;
	}

	/// <summary>
	/// Slides the rewards panel to x = 0 over 0.5 s.
	/// </summary>
	protected virtual void SlotDelay()
	{
		iTween.MoveTo(
			m_kRewardsDialog.gameObject, iTween.Hash (
			"x", 0,
			"time", 0.5f,
			"islocal", true,
			"easeType", "easeOutQuad"
		));
	}

	public virtual void EndRewardChests()
	{
		float nextX = m_kRewardsDialog.gameObject.transform.localPosition.x - m_iScrollWidth;
		iTween.MoveTo(
			m_kRewardsDialog.gameObject, iTween.Hash (
			"x", nextX,
			"time", 0.5f,
			"islocal", true,
			"easeType", "easeInQuad"
		));
		
		// At level 1 or below the gem totals are skipped for normal levels, and the counter is
		// advanced by one extra step so the next Continue press ends the sequence.
		if(m_kLevel.iLevel > 1)
		{
			ShowGems();
		}
		else
		{
			m_iCurrScreen = m_iCurrScreen + 1;
			
			if(m_kLevel.bWeekly)
			{
				ShowGems();
			}
			else
			{
				ShowStars();
			}
		}

		// Runs on every path because opening chests can change the gold total.
		UpdatePlayerGold();
	}
	
	//////////////////////////	
	// stars
	protected virtual void ShowStars()
	{
		Vector3 newColPos = m_kStarsDialog.gameObject.transform.localPosition;
		newColPos.x = 0;
		m_kStarsDialog.gameObject.transform.localPosition = newColPos;

		Vector3 newPos = m_kStarsDialog.gameObject.transform.localPosition;
		newPos.y = 0;
		m_kStarsDialog.gameObject.transform.localPosition = newPos;
		
		m_kStarsDialog.ShowStars();
	}

	/// <summary>
	/// Weekly path: after the stars panel, the chest panel is centred at once and its slots are set
	/// up.
	/// </summary>
	protected virtual void EndShowStars()
	{
		float nextX = 	m_kStarsDialog.gameObject.transform.localPosition.x - m_iScrollWidth;
		iTween.MoveTo(
			m_kStarsDialog.gameObject, iTween.Hash (
			"x", nextX,
			"time", 0.5f,
			"islocal", true,
			"easeType", "easeInQuad"
		));
		
		Vector3 newColPos = m_kRewardsDialog.gameObject.transform.localPosition;
		newColPos.y = 0;
		m_kRewardsDialog.gameObject.transform.localPosition = newColPos;

		Vector3 newPos = m_kRewardsDialog.gameObject.transform.localPosition;
		newPos.x = 0;
		m_kRewardsDialog.gameObject.transform.localPosition = newPos;
		
		StartCoroutine(m_kRewardsDialog.InitSlots());
	}
	
	/// <summary>
	/// Sets the fade target to fully faded and waits for the fade time before loading, so the scene
	/// change happens after the screen has faded out.
	/// </summary>
	public virtual void OnEndOfSequence()
	{
		// Clean up facebook event for button
		if (Mgr<SocialMgr>.inst.facebook != null)
		{
			Mgr<SocialMgr>.inst.facebook.eventAuthenticated -= OnFacebookEvent;
		}

		Mgr<FadeMgr>.inst.fade = 1.0f;
		kCheeringSound.Stop(0.5f);
		// Invoke finds the method by name, so the string must match LoadNewScene exactly.
		Invoke("LoadNewScene", Mgr<FadeMgr>.inst.time);
	}
	
	protected virtual void LoadNewScene()
	{
		InputDialog iInputID = InputDialog.LEVELEND;
		Mgr<InputMgr>.inst.PopDialog(iInputID);
		
		// This stays true only if every one of hero indices 0–3 is at MAX_RANK; any hero below
		// that rank sets it to false.
		bool bShowUpgradeDialog = true;
		
		///////////////////////
		// 'FIRST_SKIP_UPGRADE' check go to upgrade if its done!
		for (int i=0; i < 4; ++i)
		{
			int iRank = M3Model.instance.GetHeroRank((HeroIndex)i);
			if (iRank < M3Model.MAX_RANK )
			{
				bShowUpgradeDialog = false;
				break;	
			}
		}
		
		// A voucher takes priority. The upgrade scene is chosen only after FIRST_SKIP_UPGRADE is
		// completed and some hero is still below max rank; in every other case the map is loaded.
		if (m_bVoucher)
		{
			GoToVoucher();
		}
		else if (Mgr<GameModel>.inst.GetFirstTimeHandler().IsCompleted("FIRST_SKIP_UPGRADE") && (!bShowUpgradeDialog))
		{
			GoToUpgrade();
		}
		else
		{
			GoBackToMap();
		}
	}
	
	protected virtual void GoBackToMap()
	{
		// Marks FIRST_SKIP_UPGRADE as completed, so the first level end always goes to the map and
		// later ones can go to the upgrade scene.
		Mgr<GameModel>.inst.GetFirstTimeHandler().Completed("FIRST_SKIP_UPGRADE");
		
		MasterUIScene.kStartScene = SceneName.MAP;
		MasterUIScene.bShowSubnav = true;
		Mgr<LoadingMgr>.inst.LoadLevel("MasterUIScene");	
	}
	
	protected virtual void GoToUpgrade()
	{	
		MasterUIScene.kStartScene = SceneName.UPGRADE;
		MasterUIScene.bShowSubnav = false;
		Mgr<LoadingMgr>.inst.LoadLevel("MasterUIScene");	
	}
	
	/// <summary>
	/// Clears the flag after the load starts, so the next sequence does not go to the voucher scene
	/// again.
	/// </summary>
	protected virtual void GoToVoucher()
	{	
		MasterUIScene.kStartScene = SceneName.VOUCHER;
		MasterUIScene.bShowSubnav = true;
		Mgr<LoadingMgr>.inst.LoadLevel("MasterUIScene");	
		
		m_bVoucher = false;
	}
	
	public virtual void ShowVoucherDialog()
	{
		m_kVoucherDialog.ShowDialog();
		
		m_bVoucher = true;
	}
	
	/// <summary>
	/// Closing the voucher brings back Continue, which lets the panel sequence go on.
	/// </summary>
	public virtual void CloseVoucherDialog()
	{
		ShowContinueButton();
	}
}
