/*
 * Window type whose empty Start override skips the base class's Start.
 */
using UnityEngine; 
public class PhotoWarningScene:RBWindow{
	public override void Start(){
	}
}
