/*
 * At start, deactivates this object when the model reports its map region OPEN; any other status
 * leaves it active.
 */
using UnityEngine;

[System.Serializable]
public class MapRegion : MonoBehaviour 
{
	public int iRegion;
	protected M3MapRegion m_kRegion;
	
    public virtual void Start()
	{
		// The region is looked up by iRegion before its status can be checked.
		m_kRegion = M3Model.instance.GetMapRegion(iRegion);
		M3LevelStatus kStatus = M3Model.instance.IsMapRegionUnlocked(m_kRegion);
		
		switch( kStatus )
		{
			case M3LevelStatus.OPEN:
				this.gameObject.SetActive(false);
				return;
		}
	}
}
