/*
 * Logs an error-level message on every panel switch, then defers to SlidingPanels.
 */
using UnityEngine;

[System.Serializable]
public class StoreSlidingPanels : SlidingPanels {
	
	override protected void SetPanel(int iCurrPanel)
	{
		Debug.LogError("StoreSlidingPanel");
	
		base.SetPanel(iCurrPanel);
	}

}
