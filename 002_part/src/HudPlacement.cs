/*
 * Keeps the HUD's row of diamond, cake and damage groups placed as their widths change. It appears
 * after two seconds with a scale-in, and it shifts left by however much the combined width has
 * grown since Start.
 */
using System;
using UnityEngine;
using Boo.Lang.Runtime;

[Serializable]
public class HudPlacement : MonoBehaviour
{
    public Transform kDiamondGroup;
    public Transform kCakeGroup;
    public Transform kDamageGroup;
    public UITable kTable;
    
    public UILabel kDiamondText;
    
    protected float fStartWidth;
    protected float fStartX;
    protected int iTestCount;
	
	public HudPlacement()
	{
	}
	
	public virtual void Start()
	{
        // Measured before the object is deactivated, as the baseline that later widths are
        // compared against.
        fStartWidth = GetTotalWidth();
        fStartX = 0;
        iTestCount = 0;
		
		gameObject.SetActive( false );
		Invoke("ScaleIn", 2 );
	}
	
    protected virtual float GetTotalWidth()
    {                
        Bounds b1 = NGUIMath.CalculateRelativeWidgetBounds( kDiamondGroup ); //diamond group
        Bounds b2 = NGUIMath.CalculateRelativeWidgetBounds( kCakeGroup );
        Bounds b3 = NGUIMath.CalculateRelativeWidgetBounds( kDamageGroup );
        
        return ( b1.size.x + b2.size.x + b3.size.x );
    }

    public virtual void UpdateHudLocation()
    {
        kTable.Reposition();
        
        float fNewWidth = GetTotalWidth();

        float fDistance = fNewWidth - fStartWidth;
        // For example, a start width of 300 and a new width of 340 give x = 0 - 40 = -40.
        float fNewX = fStartX - fDistance;
        
        Vector3 position = gameObject.transform.localPosition;
        position.x = fNewX;
        gameObject.transform.localPosition = position;
    }
    
    protected virtual void ScaleIn()
    {
        gameObject.SetActive(true);
        UpdateHudLocation();
        
		gameObject.transform.localScale = new Vector3(0.1f,0.1f,0.1f);
		iTween.ScaleTo(gameObject,iTween.Hash("scale", new Vector3(1,1,1), "time", 0.3f));        
    }
    
    public virtual void Tester()
    {
        iTestCount++;
        
        // The label must parse as an integer, or this throws. Starting from "5", the first call
        // gives 6 and the second gives 13. The call then repeats every 2 seconds.
        int iNewVal = int.Parse(kDiamondText.text) * iTestCount + 1;
        kDiamondText.text = iNewVal.ToString();
        
        UpdateHudLocation();
        
        Invoke("Tester", 2);
    }
}
