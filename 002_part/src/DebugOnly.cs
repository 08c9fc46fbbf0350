/*
 * Deactivates its GameObject at Start unless the feature string names an enabled debug feature or
 * allowed content; "NotVita" and "ExceptVitaSCEE" keep it active.
 */
using System;
using UnityEngine;
using Boo.Lang.Runtime;

[Serializable]
public class DebugOnly : MonoBehaviour
{
	public string feature;
	
	public DebugOnly()
	{
		feature = "Debug";
	}

	// engine //////////////////////////////////////////////////
	public virtual void Start() {
		if (feature == "NotVita") {
			gameObject.SetActive(true);
		}
		else if (feature == "ExceptVitaSCEE") {
			gameObject.SetActive(true);
		}
		else if (!(M3Model.instance.IsDebugFeature(feature) || M3Model.instance.IsContentAllowed(feature))) {
			gameObject.SetActive(false);
		}
	}
}
