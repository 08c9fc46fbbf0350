/*
 * A click handler that does nothing. Awake fills an unassigned SceneGame reference from the object
 * named "_BootMgr".
 */
using UnityEngine;
[System.SerializableAttribute]
public class ButtonPause : MonoBehaviour 
{
	public SceneGame m_kGameScene;

	public ButtonPause ()
	{
	}

	protected virtual void Awake ()
	{
		if( m_kGameScene == null ) m_kGameScene = GameObject.Find("_BootMgr").GetComponent<SceneGame>();		
	}

	public virtual void OnClick ()
	{
		return;
	}
}
