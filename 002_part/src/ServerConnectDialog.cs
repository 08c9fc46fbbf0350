/*
 * A single message popup reached through the static inst. ShowConnectDialog shows it with the
 * given text and hides it two seconds later; a new call cancels the pending close and restarts the
 * two-second wait.
 */
using System;
using UnityEngine;

[System.Serializable]
public class ServerConnectDialog : MonoBehaviour
{
	public UILabel			sText;
	protected Vector3		vStartScale;
	
	[NonSerialized]
	static public ServerConnectDialog	inst;
	
	virtual public void Start ()
	{
		Hide();
		// inst is assigned only once Start runs and is cleared on destroy, so callers see null
		// outside that span.
		inst = this;
		vStartScale = gameObject.transform.localScale;
	}
	
	virtual public void OnDestroy()
	{
		inst = null;	
	}
	
	virtual public void ShowConnectDialog(string sMain)
	{
		CancelInvoke("Close");
		gameObject.SetActive(true);
		sText.text = sMain;
		
		Invoke("Close", 2);
	}
	
	virtual protected void Close()
	{
		Hide();
	}
	
	virtual protected void Hide()
	{
		gameObject.SetActive(false);
	}
}
