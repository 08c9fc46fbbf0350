/*
 * Hides and shows an options panel. HideMenu saves through the archive platform, moves the panel
 * to world x 3300 and deactivates it; Start calls it, so a save also happens at startup. ShowMenu
 * resets local x and y to 0.
 */
using UnityEngine;

[System.Serializable]
public class OptionsMenu : MonoBehaviour
{
	protected virtual void Awake ()
	{

	}
	
	protected virtual void Start()
	{
		HideMenu();
	}

	protected virtual void DisableMenu ()
	{
	}

	public virtual void HideMenu ()
	{
		Mgr<ArchiveMgr>.inst.platform.Save();
		
		int x = 3300;
		Vector3 kPos = gameObject.transform.position;
		kPos.x = x;
		gameObject.transform.position = kPos;
		gameObject.SetActive(false);
	}


	public virtual void ShowMenu ()
	{
		int x = 0;
		Vector3 kPos = gameObject.transform.localPosition;
		kPos.x = x;
		gameObject.transform.localPosition = kPos;
		int y = 0;
		kPos = gameObject.transform.localPosition;
		kPos.y = y;
		gameObject.transform.localPosition = kPos;
		gameObject.SetActive(true);
	}
}
