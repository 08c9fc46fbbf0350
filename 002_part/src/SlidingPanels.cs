/*
 * Pages a horizontal strip of m_iTotalPanels panels, each m_fPanelWidth wide, by tweening this
 * object's local x to minus the panel index times the width. SetPanel stores the index, sets the
 * category title from the localized name of the matching HeroIndex, starts the tween and shows or
 * hides the end arrows. The arrow handlers and the scroll view's drag-finished callback all go
 * through SetPanel.
 */
using System;
using UnityEngine;

[System.Serializable]
public class SlidingPanels : MonoBehaviour
{
	public Transform	leftScrollButton;
	public Transform	rightScrollButton;
	public UIScrollView	draggablePanel;
	public UILabel		categoryName;
	
	public int 			m_iTotalPanels;
	public float 		m_fPanelWidth;
		
	protected int		m_iCurrPanelNum;
	
    public SlidingPanels()
    {
    	m_iTotalPanels = 4;
    	m_fPanelWidth = 825;
    }
	
	virtual public void Start()
	{
		SetPanel(0);	
		draggablePanel.onDragFinished = UpdateAfterDrag; 
	}
	
	virtual public void UpdateAfterDrag (){	
		// Example: width 825 gives a tolerance of 82.5. From panel 1 (x = -825), ending a drag at
		// x below -907.5 moves to panel 2, above -742.5 moves to panel 0, and anything between
		// snaps back. A drag moves at most one panel.
		float fPos = m_iCurrPanelNum * m_fPanelWidth;
		
		int iCurrPanel = m_iCurrPanelNum;
		float fTolerance = m_fPanelWidth * 0.1f;
		
		if(m_iCurrPanelNum < m_iTotalPanels - 1)
		{
			if((-transform.localPosition.x) > (fPos + fTolerance))
				iCurrPanel = m_iCurrPanelNum + 1;
		}
		if(m_iCurrPanelNum > 0)
		{
			if((-transform.localPosition.x) < (fPos - fTolerance))
				iCurrPanel = m_iCurrPanelNum - 1;
		}
				
		SetPanel(iCurrPanel);		
	}

	
	virtual protected void SetPanel(int iCurrPanel)
	{
		m_iCurrPanelNum = iCurrPanel;
		
		// The panel index is cast straight to HeroIndex, so panel order has to follow that enum's
		// order. Its name string is the localization key.
		HeroIndex idx = (HeroIndex)m_iCurrPanelNum;
		if(categoryName)
			categoryName.text = Mgr<LocalizationMgr>.inst.StringLookup(""+idx);
		
		float fPos = m_iCurrPanelNum * m_fPanelWidth;
		iTween.MoveTo(gameObject, iTween.Hash(
															"x", -fPos, 
															"time", 0.3f, 
															"islocal", true, 
															"easeType", "easeOutQuad"));
		
		UpdateArrows();
	}
	
	virtual public void UpdateArrows()
	{		
		if(leftScrollButton) 
			leftScrollButton.gameObject.SetActive((m_iCurrPanelNum > 0 ? true : false));
		if(rightScrollButton) 
			rightScrollButton.gameObject.SetActive((m_iCurrPanelNum < (m_iTotalPanels - 1) ? true : false));
	}
		
	virtual public void OnScrollLeft()
	{
		if(m_iCurrPanelNum > 0)
			SetPanel(m_iCurrPanelNum - 1);		
	}

	virtual public void OnScrollRight()
	{
		if(m_iCurrPanelNum < m_iTotalPanels - 1)
			SetPanel(m_iCurrPanelNum + 1);		
	}
}
