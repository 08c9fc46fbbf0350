/*
 * Hero upgrade panel slider. It titles each panel with the localized name of the HeroIndex equal
 * to the panel number, and wraps around at both ends.
 */
using UnityEngine;

[System.Serializable]
public class UpgradeSlidingPanels : SlidingPanels 
{

	protected override void SetPanel(int iCurrPanel)
	{
		base.SetPanel(iCurrPanel);
		
		HeroIndex iPanel = (HeroIndex)m_iCurrPanelNum;
		categoryName.text = Mgr<LocalizationMgr>.inst.StringLookup("" + iPanel);
		
		// Both scroll buttons stay visible, since scrolling wraps instead of stopping.
		leftScrollButton.gameObject.SetActive(true);
		rightScrollButton.gameObject.SetActive(true);
	}
	
	public override void OnScrollLeft()
	{
		// With 4 panels, scrolling left from 0 goes to 3, and scrolling right from 3 goes to 0.
		if(m_iCurrPanelNum > 0)
			SetPanel(m_iCurrPanelNum - 1);
		else
			SetPanel(m_iTotalPanels - 1);
	}
	
	public override void OnScrollRight()
	{
		if(m_iCurrPanelNum < (m_iTotalPanels - 1))
			SetPanel(m_iCurrPanelNum + 1);
		else
			SetPanel(0);
	}
	
}
