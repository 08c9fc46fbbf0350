/*
 * After each panel change, shows the localized name of the FILTERS entry whose index equals the
 * current panel number.
 */
using UnityEngine;

[System.Serializable]
public class SocialSlidingPanel : SlidingPanels 
{
	public virtual void ResetToFirst ()
	{		
	}

	protected override void SetPanel (int iCurrPanel)
	{
		base.SetPanel(iCurrPanel);
		categoryName.text = Mgr<LocalizationMgr>.inst.StringLookup(SocialScene.FILTERS[m_iCurrPanelNum]);
	}
}
