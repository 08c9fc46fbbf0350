/*
 * Lays out up to three HUD items in a row by their measured widths. Half a second after Start,
 * UpdateWidth reads each item's NGUI widget bounds and places items 2 and 3 to the right of item
 * 1, with iSpace between them.
 */
using UnityEngine;

[System.Serializable]
public class UIHudSpacer : MonoBehaviour 
{
	public Transform kItem1;
	public Transform kItem2;
	public Transform kItem3;
	public UILabel kTest;
	
	public int iSpace = 10;
	
	public virtual void Start()
	{
		Invoke("UpdateWidth",0.5f);
	}
  
	protected virtual void UpdateWidth()
	{
	  	// A missing item counts as 0 wide. If item 1 is missing, the row starts at x 0.
	  	int i1 = 0;
		int i2 = 0;
		int i3 = 0;
		int xOri = 0;
	
		if (kItem1)
		{
			// Widths are truncated to whole units before positions are summed.
			i1 = (int)NGUIMath.CalculateRelativeWidgetBounds(kItem1).size.x;
			xOri = (int)kItem1.transform.localPosition.x;
		}
		
		if (kItem2)
			i2 = (int)NGUIMath.CalculateRelativeWidgetBounds(kItem2).size.x;
		
		if (kItem3)		
			i3 = (int)NGUIMath.CalculateRelativeWidgetBounds(kItem3).size.x;		                 
		
		if (kItem2) 
		{
            Vector3 kVec = kItem2.transform.localPosition;
			// Example: item 1 at x 20 and 80 wide, with iSpace 10, puts item 2 at x 110.
			kVec.x = (xOri + i1 + iSpace);
            kItem2.transform.localPosition = kVec;
		}
		
		if (kItem3)
		{
			Vector3 kVec = kItem3.transform.localPosition;
			// Continuing the example, an item 2 that is 60 wide puts item 3 at 20 + 80 + 60 + 20 =
			// 180. Only x changes, so y and z are kept.
			kVec.x = (xOri + i1 + i2 + (iSpace*2));	
			kItem3.transform.localPosition = kVec;
		}
	}
  
  protected virtual void Tester()
  {
    kTest.text = "3485345345345234";
    UpdateWidth();
  }
}
