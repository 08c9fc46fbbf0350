/*
 * After the base panel switch, labels the panel with region m_iCurrPanelNum + 1's localized name,
 * so panel 0 shows region 1.
 */
using System;

[Serializable]
public class MapSlidingPanels : SlidingPanels
{
    public MapSlidingPanels()
    {
    }

    protected override void SetPanel(int iCurrPanel)
    {
        base.SetPanel(iCurrPanel);
        M3MapRegion mapRegion = M3Model.instance.GetMapRegion(m_iCurrPanelNum + 1);
        categoryName.text = Mgr<LocalizationMgr>.inst.StringLookup(mapRegion.sId);
    }
}
