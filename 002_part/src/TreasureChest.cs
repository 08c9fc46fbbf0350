/*
 * Plays the chest's "Opening" animation clip when it is clicked.
 */
using UnityEngine;

[System.Serializable]
public class TreasureChest : MonoBehaviour 
{
	public Transform kParticles;	
	
	// Initialization
	protected virtual void Start()
	{        
	}
	
	public virtual void OnTreasureClick()
	{
        animation.Play("Opening");		
	}
}
