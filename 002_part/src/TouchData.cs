/*
 * Serializable holder for one touch's ray, anchor and position, with down and drag flags.
 */
using UnityEngine;

// @SERIALIZED
[System.Serializable]
public class TouchData
{
	//===============================
	// @MEMBER
	//===============================
	
	public Ray ray;
	public Vector2 anchor;
	public Vector2 position;
	
	public bool down;
	public bool drag;
}
