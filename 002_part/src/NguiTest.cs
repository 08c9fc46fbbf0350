/*
 * Sets a label to one of three sample strings chosen at random. It then measures the widget bounds
 * of the text parent and shows their width in a second label.
 */
using UnityEngine; 
using UnityScript.Lang; 
public class NguiTest:MonoBehaviour{
	public UILabel kText;
	public UILabel kWidthText;
	public Transform kTextParent;
	public virtual void Start(){
		OnShowSize();
	}
	public virtual void OnShowSize(){
		var myText = new Array(new object[]{
			"hi there",
			"cool",
			"testing length"});
		// The integer overload excludes the maximum, so the index is 0, 1 or 2.
		var randomIndex = Random.Range(0,3);
		kText.text = myText[randomIndex] as string;
		var bounds = NGUIMath.CalculateRelativeWidgetBounds(kTextParent);
		kWidthText.text = "width is "+bounds.size.x;
	}
}
