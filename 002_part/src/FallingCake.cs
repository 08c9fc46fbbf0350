/*
 * Animates a looping shower built from six cake transforms. Two seconds after Start, and then
 * every 0.7 to 1.5 seconds while falling is on, the next cake in turn returns to the start height
 * at a random local x between -300 and 300. Over 3 to 4.5 seconds it is tweened linearly down to
 * endLocY while rotating to 180 on z. EndCake stops further releases, and cakes already moving
 * finish their tweens.
 */
using Boo.Lang.Runtime;
using System;
using System.Collections;
using UnityEngine;
using UnityScript.Lang;

[Serializable]
public class FallingCake : MonoBehaviour
{
	public Transform cake0;
	public Transform cake1;
	public Transform cake2;
	public Transform cake3;
	public Transform cake4;
	public Transform cake5;
	public float endLocY;
	protected UnityScript.Lang.Array cakes;
	protected Vector3 vStartLoc;
	protected int iCounter;
	protected bool m_bFalling;
	
	public FallingCake()
	{
	}
	
	public virtual void Start()
	{
		vStartLoc = transform.position;
		iCounter = 0;
		cakes = new UnityScript.Lang.Array(new object[]{cake0, cake1, cake2, cake3, cake4, cake5});
		m_bFalling = true;
		Invoke("ReleaseCake", (float)2);
	}

	public virtual void EndCake()
	{
		m_bFalling = false;
	}
	
	protected virtual void ReleaseCake()
	{
		if (m_bFalling) {
			Transform cake = (cakes[iCounter] as Transform);
			
			// Y is set in world space from the spawner's start position, while x is set in local
			// space.
			float y = vStartLoc.y;
			Vector3 position = cake.transform.position;
			float newY = y;
			position.y = newY;
			cake.transform.position = position;
			
			float x = UnityEngine.Random.Range(-300f, 300f);
			Vector3 localPosition = cake.transform.localPosition;
			float newX = x;
			localPosition.x = newX;
			cake.transform.localPosition = localPosition;
			
			float fallTime = UnityEngine.Random.Range(3f, 4.5f);
			int resetZ = 0;
			Quaternion rotation = cake.transform.rotation;
			float z = (float)resetZ;
			rotation.z = z;
			cake.transform.rotation = rotation;
			
			Hashtable args = iTween.Hash(new object[]{"y", endLocY, "time", fallTime, "islocal", true, "easeType", "linear"});
			iTween.MoveTo(cake.gameObject, args);
			Hashtable args2 = iTween.Hash(new object[]{"z", 180, "time", fallTime, "easeType", "linear"});
			iTween.RotateTo(cake.gameObject, args2);
			++iCounter;
			
			// The index wraps to 0 after the sixth cake, so cakes are reused in the same order.
			if (iCounter >= cakes.length) iCounter = 0;
			Invoke("ReleaseCake", UnityEngine.Random.Range(0.7f, 1.5f));
		}
	}
}
