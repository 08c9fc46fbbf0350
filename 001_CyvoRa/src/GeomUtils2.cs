using System;
using UnityEngine;

[System.Serializable]
public class GeomUtils2
{
	/// <summary>
	/// Time is converted into steps at this rate, so changing it changes the results of both
	/// trajectory methods.
	/// </summary>
	protected static float TRAJECTORY_STEPSPERSEC = 30.0f;
	
	// Get the overlapping area of the two specified rectangles.
	public static Rect RectOverlap(Rect rc1, Rect rc2)
	{
		// Create a new rectangle
		Rect rc = new Rect();
		
		// Disjoint rectangles give a max below the min here, that is a negative width or height.
		rc.xMin = Mathf.Max(rc1.xMin, rc2.xMin);
		rc.xMax = Mathf.Min(rc1.xMax, rc2.xMax);
		rc.yMin = Mathf.Max(rc1.yMin, rc2.yMin);
		rc.yMax = Mathf.Min(rc1.yMax, rc2.yMax);
		
		return (rc);
	}
	
	// Check whether the specified rectangle is empty or not.
	public static bool RectEmpty(Rect rc)
	{
		// A zero or negative size counts as empty; a disjoint overlap has a negative size.
		return rc.width <= 0.0f || rc.height <= 0.0f;
	}
	
	// Get the physical trajectory for the given point moving under a gravity force.
	public static Vector3 GetTrajectory(Vector3 vPosition, Vector3 vVelocity, Vector3 vGravity, float nDeltaTime)
	{
		// Seconds become steps here, e.g. 0.5 s gives 15 steps.
		nDeltaTime *= TRAJECTORY_STEPSPERSEC;
		
		// Get the initial velocity.
		Vector3 v0 = vVelocity;
		Vector3 P1 = v0 * nDeltaTime;
		Vector3 g = vGravity / TRAJECTORY_STEPSPERSEC;
		// The n*n+n term adds gravity once per step (1+2+...+n): at 15 steps g is scaled by
		// 0.5*(225+15) = 120.
		Vector3 P2 = g * (0.5f * (nDeltaTime * nDeltaTime + nDeltaTime));
		
		return vPosition + P1 + P2;
	}
	
	// Get the initial velocity required to reach a given posistion under a gravity force in the given
	// amount of time.
	public static Vector3 GetInitialVelocity(Vector3 vPosition, Vector3 vFinalPosition, Vector3 vGravity, float nDeltaTime)
	{
		nDeltaTime *= TRAJECTORY_STEPSPERSEC;
		
		Vector3 vDisplacement = vFinalPosition - vPosition;
		Vector3 g = vGravity / TRAJECTORY_STEPSPERSEC;	
		Vector3 P2 = g * (0.5f * (nDeltaTime * nDeltaTime + nDeltaTime));
		// This inverts GetTrajectory; a zero time gives infinite or NaN components.
		return (vDisplacement - P2) / nDeltaTime;
	}
}
