/*
 * Hosts the sliding high-score panels, registers for input navigation each time the scene restarts
 * and goes back to the previous scene on cancel. FILTERS lists the time filters, indexed by the
 * panel number in SocialSlidingPanel.
 */
using UnityEngine;
using System;
using Boo.Lang;
using DordaZo;

[System.Serializable]
public class SocialScene : RBWindow 
{
	// alow players to chose the filter/timefunction for HighScores
	[NonSerialized] public static string[] FILTERS = { "hsThisWeek", "hsLastWeek", "hsThisMonth", "hsLastMonth", "hsTotal"  };

    public SocialSlidingPanel kPanels;           // takes care of the swipping the high score panel
    public UIScrollView kDragPanel;
    public UIGrid kGrid;
    
	// Initialization
	public override void Start()
	{
        // Start only sets the page name.
        m_sPageName = SceneName.SOCIAL;
	}
    
    
    protected override void RestartScene()
    {
        base.RestartScene();
        // Navigation is pushed on every restart, and the grid is repositioned so the rows are laid
        // out.
        Mgr<InputMgr>.inst.PushNavigation( InputDialog.SOCIAL, CallableWrapper.From(OnNavigation) );
		kGrid.Reposition();
    }
	
    public override void OnDestroy()
    {
        base.OnDestroy();
    }
    
	public override void OnNavigation(InputNavigation navigation)
    {
        switch(navigation)
        {
            case InputNavigation.ENTER:
                break;
            case InputNavigation.CANCEL:
                MasterUIScene.inst.GoBack();
                break;
        }
    }
}
