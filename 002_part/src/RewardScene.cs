/*
 * A window type that adds nothing to RBWindow.
 */
using UnityEngine;

[System.Serializable]
public class RewardScene : RBWindow 
{    
}
