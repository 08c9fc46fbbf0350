/*
 * Swaps its background sprite between deselected and selected, and reports its region code to
 * SelectRegionScene when pressed.
 */
using UnityEngine;

[System.Serializable]
public class RegionButton : MonoBehaviour 
{
	public UISprite			kBgSprite;
    public SelectRegionScene kRegionScene;
	public string			sMyRegion = "SCEA";
	
	// Initialization
	public virtual void Start()
	{
        ResetButton();
    }
    
	virtual public void ResetButton()
	{
        kBgSprite.spriteName = "magicbutton_deselect";
	}
	
    virtual public void HighlightButton()
	{
        kBgSprite.spriteName = "magicbutton_selected";		
	}
	
	virtual public void ButtonSelected()
	{
        // The scene then resets every button and highlights this one.
        kRegionScene.OnRegionSelected( sMyRegion, this );
	}
}
