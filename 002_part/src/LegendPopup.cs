/*
 * Builds the legend once in Start by creating one prefab item per tile or icon name under kTable,
 * then hides itself. ShowLegend moves the popup to local x and y 0, activates it, and pushes a
 * LEGEND dialog with CloseButton as its callback. CloseButton pops that dialog and hides the popup
 * only while it is active, so a repeated close does nothing.
 */
using UnityEngine;
using System.Collections.Generic;
[System.Serializable]
public class LegendPopup : MonoBehaviour
{

    public Transform kItemPrefab = null;
    public UITable kTable = null;
    public UIAtlas IconAtlas;
    public UIAtlas TileAtlas;
    public virtual void Start ()
    {
        // List order sets the row order in the table.
        List<string> names = new List<string>();
        names.Add("gt_Cake");
        names.Add("gt_Gun");
        names.Add("gt_GreenDiamond");
        names.Add("gt_Bomb");
        names.Add("gt_Sword");
        names.Add("gt_Heart");
        names.Add("gt_Rainbow");
        names.Add("armorTile");
        names.Add("destructTile1");
        names.Add("destructTile2");
        names.Add("gt_Castle");
        names.Add("gt_DeathTile");
        names.Add("gt_Princess");
        names.Add("gt_BlueBomb");
        names.Add("iceBlock");
        names.Add("targetTile");
        names.Add("bIcon_Boom");
        names.Add("bIcon_Column");
        names.Add("bIcon_Revive");
        names.Add("bIcon_Smash");
        names.Add("fpNomNom0007");
        for(int i = 0; i < names.Count; i++)
        {
            Transform itemObj = (Transform)Instantiate( kItemPrefab , new Vector3( 0 , 0 , 0 ) , Quaternion.identity );
            itemObj.parent = kTable.gameObject.transform;
            // Places each item at the table's own local position before layout.
            itemObj.localPosition = kTable.gameObject.transform.localPosition;
            itemObj.localScale = new Vector3(1,1,1);
            LegendItem item = (LegendItem)itemObj.gameObject.GetComponent(typeof(LegendItem));
            UIAtlas atlas = TileAtlas;
            string name = names[i];
            // These five names use IconAtlas and every other name uses TileAtlas, so a new icon
            // name must be added here.
            if(name == "bIcon_Boom" || name == "bIcon_Column" ||  name == "bIcon_Revive" ||  name == "bIcon_Smash" ||  name == "fpNomNom0007")
                atlas = IconAtlas;
            item.SetInfo(names[i], atlas);
        }
        HideMenu();
    }
    
    public virtual void ShowLegend()
    {
        // Asks the table to lay its rows out again.
        kTable.repositionNow = true;
		
		gameObject.transform.localPosition = new Vector3( 0 , gameObject.transform.localPosition.y , gameObject.transform.localPosition.z );
		
		gameObject.transform.localPosition = new Vector3( gameObject.transform.localPosition.x , 0, gameObject.transform.localPosition.z );
		
		gameObject.SetActive (true);
		
		Mgr<InputMgr>.inst.PushDialog(InputDialog.LEGEND, CallableWrapper.From(CloseButton));

    }
	
	public virtual void HideMenu()
    {
		gameObject.SetActive (false);	
	}

	public virtual void CloseButton()
    {         
		if( gameObject.activeSelf)
        {
			Mgr<InputMgr>.inst.PopDialog(InputDialog.LEGEND);	
            HideMenu();
		}
	}
} 
