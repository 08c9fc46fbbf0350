/*
 * Event payload for a single touch. The constructor sets the index, down state, position and ray;
 * hit and gameobject keep their default values until assigned elsewhere.
 */
using UnityEngine;

// @SERIALIZED
[System.Serializable]
public class TouchEvent : EventData
{
	//===============================
	// @MEMBER
	//===============================

	public int index;
	public bool down;

	public Vector2 position;
	public Ray ray;
	public RaycastHit hit;
	public GameObject gameobject;

	//===============================
	// @USE
	//===============================

	public TouchEvent(int nTouchIndex, bool bDown, Vector2 vPosition, Ray kRay)
	{
		index = nTouchIndex;
		down = bDown;
		position = vPosition;
		ray = kRay;
	}
}
