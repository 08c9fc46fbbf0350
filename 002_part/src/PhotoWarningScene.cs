using UnityEngine; 
public class PhotoWarningScene:RBWindow{
	/// <summary>
	/// Empty override so the base window's Start logic does not run for this scene.
	/// </summary>
	protected override void Start(){
	}
}
