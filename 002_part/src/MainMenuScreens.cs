/*
 * Pages a strip of panels by tweening this object's local x to minus the panel index times
 * m_fPanelWidth, over 0.3 seconds. The arrows step one panel and hide at either end. After a drag,
 * it snaps to a neighbour only beyond 10% of a width.
 */
using System;
using UnityEngine;

[Serializable]
public class MainMenuScreens : MonoBehaviour
{
    public Transform leftScrollButton;

    public Transform rightScrollButton;

    public UIScrollView draggablePanel;

    public int m_iTotalPanels = 5;

    public float m_fPanelWidth = 550;

    protected int m_iCurrPanelNum;

    public virtual void Start()
    {
        SetPanel(0);
        draggablePanel.onDragFinished = UpdateAfterDrag;
    }

    public virtual void UpdateAfterDrag()
    {
        float fCurrX = m_iCurrPanelNum * m_fPanelWidth;
        int iTargetPanel = m_iCurrPanelNum;
        // With width 550 on panel 1, fCurrX is 550 and fDiff is 55. An offset past 605 moves to
        // panel 2, one below 495 moves to panel 0, and anything between snaps back to panel 1.
        float fDiff = m_fPanelWidth * 0.1f;
        if (m_iCurrPanelNum < m_iTotalPanels - 1)
            if (!(-transform.localPosition.x <= fCurrX + fDiff)) iTargetPanel = m_iCurrPanelNum + 1;
        if (m_iCurrPanelNum > 0)
            if (!(-transform.localPosition.x >= fCurrX - fDiff)) iTargetPanel = m_iCurrPanelNum - 1;
        SetPanel(iTargetPanel);
    }

    protected virtual void SetPanel(int iCurrPanel)
    {
        m_iCurrPanelNum = iCurrPanel;
        float x = m_iCurrPanelNum * m_fPanelWidth;
        iTween.MoveTo(gameObject,
            iTween.Hash("x", -x, "time", 0.3f, "islocal", true, "easeType", "easeOutQuad"));
        leftScrollButton.gameObject.SetActive(m_iCurrPanelNum > 0);
        rightScrollButton.gameObject.SetActive(m_iCurrPanelNum < m_iTotalPanels - 1);
    }

    public virtual void OnScrollLeft()
    {
        if (m_iCurrPanelNum > 0) SetPanel(m_iCurrPanelNum - 1);
    }

    public virtual void OnScrollRight()
    {
        if (m_iCurrPanelNum < m_iTotalPanels - 1) SetPanel(m_iCurrPanelNum + 1);
    }
}
