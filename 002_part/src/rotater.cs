/*
 * Spins the object in place around world axes through its own position, in degrees per second
 * scaled by frame time. In manual mode the rotation follows the Horizontal and Vertical input axes
 * instead of running on its own.
 */
using UnityEngine;

[System.SerializableAttribute]
public class rotater : MonoBehaviour 
{
	public float xSpeed = 1;
	public float ySpeed = 1;
	public float zSpeed = 1;
	public bool manual = false;

	public virtual void Update ()
	{
		if(!manual){
			// ySpeed drives the world right axis and xSpeed the up axis, the same pairing the
			// manual input branch uses.
			transform.RotateAround(transform.position , Vector3.right, (ySpeed * Time.deltaTime));
			transform.RotateAround(transform.position , Vector3.up, (xSpeed * Time.deltaTime));
			transform.RotateAround(transform.position , Vector3.forward, (zSpeed * Time.deltaTime));
	 
		}
		else{
			//Rotate around the vertical or horizontal axis via the input axes
			if (Input.GetAxis("Horizontal") != 0)
				transform.RotateAround(transform.position , Vector3.up, ((Input.GetAxis("Horizontal")) * xSpeed * Time.deltaTime));
			 
			if (Input.GetAxis("Vertical") != 0)
				transform.RotateAround(transform.position , Vector3.right, ((Input.GetAxis("Vertical")) * ySpeed * Time.deltaTime));
	
		}
	}
}
