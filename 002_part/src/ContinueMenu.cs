/*
 * Dialog offered after losing a level, letting the player continue or give up. ShowMenu pushes
 * CONTINUE navigation, subscribes to gold changes, computes the gold cost and the wood kept, and
 * scales the panel in. HideMenu undoes the navigation and subscription. It is reached through
 * OnContinue, OnContinueError or OnFailLevelDone. Yes continues for free, opens the gold store
 * when gold is short, or asks the server to continue, with both outcomes resuming play. No reports
 * the failure, adds the kept wood, fades and loads the map.
 */
using System;
using System.Collections;
using UnityEngine;


[System.Serializable]
public class ContinueMenu : MonoBehaviour
{
	public UILabel 		txtPlayerGold;	
	public UILabel		txtGoldCost;
	public UILabel		txtResourceCost;
	
	public UIPanel		menuPanel;
	
	public SceneGame 	gameScene;
	
	public UILabel			txtHeader;
	public UILabel			butYesText;
	
	/// <summary>
	/// Set by ShowMenu and read by OnYes and OnContinue; a free continue skips the gold cost.
	/// </summary>
	protected bool m_bFree;
	protected int m_cost;
	/// <summary>
	/// Wood the player keeps after giving up; sent with FailLevel and added locally in
	/// OnFailLevelDone.
	/// </summary>
	protected int m_iKeepWood;
	
	public ContinueMenu()
	{
	}
	
	public virtual void Start()
	{
		// Parked off to the side at x=2800 and inactive until ShowMenu.
		gameObject.transform.position = new Vector3(2800, transform.position.y, transform.position.z);
		gameObject.SetActive( false );
	}
	
	public virtual void OnNavigation( InputNavigation navigation )
	{
		switch( navigation )
		{
		// ENTER is ignored; only CANCEL acts, and it counts as choosing No.
		case InputNavigation.ENTER:
			return;
		case InputNavigation.CANCEL:
			OnNo();
			break;
		}
	}
	
	public virtual void ShowMenu( bool bFree, string sTitle )
	{	
		Mgr<InputMgr>.inst.PushNavigation( InputDialog.CONTINUE, CallableWrapper.From(OnNavigation) );
			
		M3Model.instance.eventGold += OnGold;
		
		gameObject.SetActive( true );
		
		m_bFree = bFree;
		
		txtHeader.text = sTitle;
		
		m_cost = M3Model.instance.GetContinueGold();
		
		// cost 0 for tutorial
		if ( bFree )
		{
			m_cost = 0;
		}
		else if ( M3Model.instance.GetCombat().m_iRoundsLimit > 0 )
		{
			// no discounts on timed battles
		}
			
		txtGoldCost.text = m_cost.ToString();
		
		int cost = M3Model.instance.GetLevelWood( true );
		
		// Example: 40 level wood with a penalty factor of 0.33 gives 13.2, which the cast
		// truncates to 13 kept.
		m_iKeepWood = (int)(cost * M3Model.instance.GetLevelWoodPenalty(bFree));
		
		if ( bFree )
		{
			// Free continues show a localized line with both kept and total wood; paid ones show
			// only the total.
			txtResourceCost.text = Mgr<LocalizationMgr>.inst.StringLookup("woodPenalty",new Hashtable(){{"wood",m_iKeepWood},{"total",cost}});
		}
		else
		{
			txtResourceCost.text = cost.ToString();
		}
		
		UpdateGold();
	
		// Centres the panel, then scales it from 0.1 to 0.84 over 0.3s.
		gameObject.transform.localPosition = new Vector3(0, 0, gameObject.transform.localPosition.z);
		
		gameObject.transform.localScale = new Vector3(.1f,.1f,.1f);
		iTween.ScaleTo(gameObject, iTween.Hash("scale", new Vector3(.84f,.84f,.84f) , "time", .3f, "easeType", "easeOutQuad"));
	}
	
	protected void UpdateGold()
	{
		txtPlayerGold.text = M3Model.instance.GetGold().ToString();
		
		// The same comparison routes OnYes to the store, and the gold event re-runs it so buying
		// gold changes the button text.
		if ( M3Model.instance.GetGold() < m_cost )
		{
			butYesText.text = Mgr<LocalizationMgr>.inst.StringLookup("continueBuyGold");
		}
		else
		{
			butYesText.text = Mgr<LocalizationMgr>.inst.StringLookup("continueYes");
		}
	}
	
	public virtual void HideMenu()
	{
		Mgr<InputMgr>.inst.PopNavigation( InputDialog.CONTINUE );
		
		M3Model.instance.eventGold -= OnGold;
				
		// Deactivation is left to the callers: OnContinue does it, while the fail path moves on to
		// a scene load.
		gameObject.transform.position = new Vector3(0, transform.position.y, transform.position.z);
	}
	
	protected void OnGold( EventData kEvent )
	{
		UpdateGold();
	}
		
	public virtual void OnStore()
	{
		LoadStore();
	}
	
	protected void LoadStore()
	{
		gameScene.ShowGoldStore( "Continue" );
	}
		
	public virtual void OnNo()
	{	
		// Blocks input on this dialog so No cannot be pressed again while the request runs.
		Mgr<InputMgr>.inst.BlockInput( gameObject, true );
		
		StartCoroutine( M3Server.inst.FailLevel( m_iKeepWood, OnFailLevelDone, OnFailLevelError ) );
	}
	
	protected void OnFailLevelDone()
	{
		M3Model.instance.AddFailureWood( m_iKeepWood );
		
		Mgr<FadeMgr>.inst.fade = 1.0f;
		
		// The scene load is delayed by the fade manager's time, so it follows the fade set just
		// above.
		Invoke("LoadMaster", Mgr<FadeMgr>.inst.time );
		
		HideMenu();
	}
	
	protected void OnFailLevelError()
	{
		// don't really handle this, just fake it on the client
		OnFailLevelDone();
	}
	
	protected void LoadMaster()
	{
		// These statics are set before loading so the master scene opens on the map with the
		// subnav shown.
		MasterUIScene.kStartScene = SceneName.MAP;
		MasterUIScene.bShowSubnav = true;
		
		Mgr<LoadingMgr>.inst.LoadLevel("MasterUIScene");
	}
	
	public virtual void OnYes()
	{	
		// continue for free
		if ( m_bFree )
		{
			OnContinue();
		}
		else
		{
			// player has insufficient funds, trigger buy for continue
			if ( M3Model.instance.GetGold() < m_cost )
			{
				LoadStore();
			}
			else
			{
				// continue and buy in the same action
				StartCoroutine( M3Server.inst.ContinueLevel( OnContinue, OnContinueError ) );
			}
		}
		
		
	}
		
	public virtual void OnContinue()
	{
		// Resume, hide, deactivate, then tell the model to continue, passing the free flag.
		gameScene.ResumeGameAfterContinue();
				
		HideMenu();
				
		gameObject.SetActive( false );
				
		M3Model.instance.Continue( m_bFree );
	}
	
	public virtual void OnContinueError( string error )
	{
		// A server error takes the same steps as success, so the player still continues.
		gameScene.ResumeGameAfterContinue();
				
		HideMenu();
				
		gameObject.SetActive( false );
				
		M3Model.instance.Continue( m_bFree );
	}
	
	
}
