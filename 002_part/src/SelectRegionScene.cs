using UnityEngine;
using System;
using Boo.Lang;

[System.Serializable]
public class SelectRegionScene : RBWindow 
{    
	public MasterUIScene		kMasterUIScene;
	
	public RegionButton			kButton_Americas;    
	public RegionButton			kButton_Europe;    
	public RegionButton			kButton_China;    
	public RegionButton			kButton_Korea;    
	public RegionButton			kButton_Aus;
    
	protected string			m_region;
	
	public SelectRegionScene()
	{
		m_sPageName = SceneName.REGION_SELECT;
	}
	
	// Initialization
	public override void Start()
	{
		base.Start();
        m_region = string.Empty;
        
        // Initialize register with Analytics.
		M3Model.instance.GetAnalytics().SubmitAnalytics( M3Analytics.GA_DESIGN, "SceneSelectRegion" );

        // Don't highlight anything. 
        ResetRegionButtons();
	}
    
    public virtual void ResetRegionButtons()
	{
        kButton_Americas.ResetButton();
        kButton_Europe.ResetButton();
        kButton_China.ResetButton();
        kButton_Korea.ResetButton();
        kButton_Aus.ResetButton();
    }	
	
	public virtual void OnRegionSelected(string sName, RegionButton sButton)
	{
        ResetRegionButtons();
        sButton.HighlightButton();
        m_region = sName;
#if UNITY_EDITOR
		Debug.LogWarning("OnRegionSelected " + m_region);
#endif // UNITY_EDITOR
    }
    
    public virtual void OnSubmitRegion()
    {
		if(m_region != string.Empty)
		{
        	SetRegion(m_region);
		}
		else
		{
			// Supposedly can not happen since the Submit button is supposed to be disabled when no region is selected
			MasterUIScene.inst.GoToScene( SceneName.VOUCHER );
		}
    }
	
	protected virtual void SetRegion(string region)
    {
		StartCoroutine( M3Server.inst.SetSonyRegion( region, OnServerDone, OnServerError) );
    }
	
	public override void OnNavigation(InputNavigation navigation)
    {
        switch(navigation)
        {
            case InputNavigation.ENTER:
                break;
            case InputNavigation.CANCEL:
                OnBack();
                break;
        }
    }
	
	protected virtual void OnServerDone() 
    {
        OnBack();
    }
    
	public override void OnBack()
	{
        SceneName backPage = PopPage();
        kMasterUIScene.GoToScene(backPage);
	}
	
	protected virtual void OnServerError(string error) 
    {
        ErrorDialog.inst.ShowErrorDialog( ErrorDialogCategory.SERVER,
                                          Mgr<LocalizationMgr>.inst.StringLookup("ServerErrorTitle"), 
                                          Mgr<LocalizationMgr>.inst.StringLookup(error), CallableWrapper.From(OnErrorClose) );
    }
    
    public override void OnErrorClose()
    {
        OnBack();
    }
}
