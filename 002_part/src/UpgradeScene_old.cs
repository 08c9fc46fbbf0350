using UnityEngine;

//NGUI

//NGUI
[System.Serializable]
public class UpgradeScene_old : RBWindow 
{
	//============================================================  MEMBERS

	//====================================== NGUI
	public UILabel				txtGold;
	
	public Transform			UpgradeMessage;
	
	public UILabel				txtWood;
	
	/// <summary>
	/// Kept so medals are not enabled while in the shop.
	/// </summary>
	public UITable				playerStuffTable; //don't want to enable medals while in shop
	
	public Transform			m_kContinuePanel;
}
