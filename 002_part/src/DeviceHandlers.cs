/*
 * Holds several independent scene behaviours. MaterialHandler swaps every child renderer's shaders
 * to ones chosen by MaterialMgr, one frame after UpdateProperties is called. SpringScale plays a
 * grow, hold and shrink pulse with LeanTween, and the hold lasts longer while Pulse keeps being
 * called. Walker snaps one axis of its position onto the surface found by a sphere cast along a
 * chosen down direction. Waypoint draws its icon, name and outgoing links in the editor and
 * measures distances.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Boo.Lang.Runtime;

[Serializable]
public class MaterialHandler : PerformanceHandler
{
	public MaterialHandler()
	{
	}

	public override void UpdateProperties()
	{
		StartCoroutine(JobUpdateProperties());
	}

	/// <summary>
	/// Waits one frame, then walks every renderer in the children, inactive ones included. Reading
	/// renderer.materials gives per-renderer material instances, so the edits leave the shared
	/// assets alone. The sharedMaterials entry at the same index is passed with the new shader to
	/// pick the render queue, and the edited array is assigned back to the renderer.
	/// </summary>
	protected virtual IEnumerator JobUpdateProperties()
	{
		yield return null;
		Renderer[] kRendererArray = GetComponentsInChildren<Renderer>(true);
		int i = 0;
		int kRendererArrayLen = kRendererArray.Length;
		while (i < kRendererArrayLen)
		{
			Material[] kSharedMaterialArray = kRendererArray[i].sharedMaterials;
			Material[] kMaterialArray = kRendererArray[i].materials;
			for (int ii = 0; ii < kMaterialArray.Length; ii++)
			{
				Material kMaterial = kMaterialArray[ii];
				kMaterial.shader = Mgr<MaterialMgr>.inst.GetPerformanceShader(kMaterial.shader);
				kMaterial.renderQueue = Mgr<MaterialMgr>.inst.GetUniqueRendererQueue(kSharedMaterialArray[ii], kMaterial.shader);
			}
			kRendererArray[i].materials = kMaterialArray;
			i++;
		}
	}
}

[Serializable]
public class SpringScale : MonoBehaviour
{
	public float waitTime = 1f;
	public float springTime = 0.5f;
	public float springScale = 1f;
	public iTween.EaseType springEase = iTween.EaseType.easeOutElastic;
	public float slideLeft = 0f;

	/// <summary>
	/// Scale the pulse returns to; captured in Awake and captured again by ResetBaseScale.
	/// </summary>
	protected Vector3 m_vBaseScale = Vector3.one;
	protected Vector3 m_vStartPos;
	protected Vector3 m_vSlidePos;
	/// <summary>
	/// Time after which the current pulse may start shrinking; each Pulse call moves it forward.
	/// </summary>
	protected float m_nTimeEnd;
	protected bool m_bActive;
	protected float m_fSlideTime;

	protected virtual void Awake()
	{
		ResetBaseScale();
	}

	protected virtual void Start()
	{
		m_vStartPos = gameObject.transform.localPosition;
		m_vSlidePos = gameObject.transform.localPosition;
		m_vSlidePos.x -= slideLeft;
		// Slide moves take half the spring time, so the slide finishes before the scale tween
		// does.
		m_fSlideTime = springTime * 0.5f;
	}

	protected virtual void OnDestroy()
	{
	}

	public virtual void ResetBaseScale()
	{
		m_vBaseScale = transform.localScale;
	}

	/// <summary>
	/// Repeated calls only extend the end time; a new coroutine starts only when none is running.
	/// </summary>
	public virtual void Pulse()
	{
		m_nTimeEnd = Time.time + waitTime;
		if (!m_bActive)
		{
			m_bActive = true;
			StartCoroutine(JobPulse());
		}
	}

	/// <summary>
	/// Example with waitTime 1 and springTime 0.5, Pulse at t=0: the end time becomes 1, then 1.5.
	/// The object grows until 0.5, holds until 1.5 and shrinks until 2.0. A Pulse that arrives
	/// during the shrink leaves the end time ahead of now, so the final check starts the cycle
	/// again.
	/// </summary>
	protected virtual IEnumerator JobPulse()
	{
		m_nTimeEnd += springTime;
		LeanTween.scale(gameObject, m_vBaseScale * springScale, springTime).setEase(LeanTweenType.easeSpring);
		if (slideLeft != 0)
			LeanTween.moveLocalX(gameObject, m_vSlidePos.x, m_fSlideTime);
		yield return new WaitForSeconds(springTime);

		// Sleeps until the end time, looping because Pulse may move the end time later during the
		// wait.
		while (m_nTimeEnd > Time.time)
			yield return new WaitForSeconds(m_nTimeEnd - Time.time);

		LeanTween.scale(gameObject, m_vBaseScale, springTime).setEase(LeanTweenType.easeSpring);
		if (slideLeft != 0)
			LeanTween.moveLocalX(gameObject, m_vStartPos.x, m_fSlideTime);
		yield return new WaitForSeconds(springTime);
		m_bActive = false;

		if (m_nTimeEnd > Time.time)
			Pulse();
	}
}

[Serializable]
public class Walker : MonoBehaviour
{
	[Serializable]
	public enum Direction
	{
		PositiveX,
		NegativeX,
		PositiveY,
		NegativeY,
		PositiveZ,
		NegativeZ
	}

	public float height = 10f;
	public float radius = 0.5f;
	public float offset = 0.02f;
	public Direction down = Direction.NegativeY;
	public LayerMask mask = -1;
	public bool walking = true;

	protected bool init = true;

	protected virtual void Awake()
	{
		init = true;
	}

	protected virtual void Start()
	{
	}

	protected virtual void LateUpdate()
	{
		// init forces one snap on the first LateUpdate after Awake, even when walking is false.
		if (walking || init)
		{
			init = false;
			Direction direction = down;
			// Only the coordinate on the down axis is replaced; the other two stay as they were.
			if (direction == Direction.PositiveX || direction == Direction.NegativeX)
			{
				float part = GetStepPosition().x;
				Vector3 position = transform.position;
				position.x = part;
				transform.position = position;
			}
			else if (direction == Direction.PositiveY || direction == Direction.NegativeY)
			{
				float part = GetStepPosition().y;
				Vector3 position = transform.position;
				position.y = part;
				transform.position = position;
			}
			else if (direction == Direction.PositiveZ || direction == Direction.NegativeZ)
			{
				float part = GetStepPosition().z;
				Vector3 position = transform.position;
				position.z = part;
				transform.position = position;
			}
		}
	}

	protected virtual Vector3 GetDownVector()
	{
		Vector3 zero = Vector3.zero;
		switch (down)
		{
		case Direction.PositiveX:
			zero.x = 1f;
			break;
		case Direction.NegativeX:
			zero.x = -1f;
			break;
		case Direction.PositiveY:
			zero.y = 1f;
			break;
		case Direction.NegativeY:
			zero.y = -1f;
			break;
		case Direction.PositiveZ:
			zero.z = 1f;
			break;
		case Direction.NegativeZ:
			zero.z = -1f;
			break;
		}
		return zero;
	}

	/// <summary>
	/// Starts the cast height units opposite to down and sweeps toward down, finding the first hit
	/// on the mask. With NegativeY, height 10 and a hit at y 0, the result has y 0.02, lifted back
	/// by offset. With no hit it returns the current position, so nothing moves.
	/// </summary>
	protected virtual Vector3 GetStepPosition()
	{
		RaycastHit hitInfo = default(RaycastHit);
		Vector3 vector = GetDownVector();
		return (!Physics.SphereCast(transform.position + vector * (0f - height), radius, vector, out hitInfo, float.PositiveInfinity, mask.value)) ? transform.position : (hitInfo.point + vector * (0f - offset));
	}
}

[Serializable]
public class Waypoint : MonoBehaviour
{
	public string icon;
	public Waypoint[] connectToWaypoints;

	protected virtual void OnDrawGizmos()
	{
		GizmoUtils2.DrawIcon(icon, transform.position, new Vector3(0f, 12f, 0f));
		GizmoUtils2.DrawText(name, transform.position, new Vector3(0f, 28f, -1f));
	}

	/// <summary>
	/// Draws a green arrow from this waypoint to each connected waypoint, only while selected.
	/// </summary>
	protected virtual void OnDrawGizmosSelected()
	{
		for (int i = 0; i < connectToWaypoints.Length; i++)
		{
			Waypoint waypoint = connectToWaypoints[i];
			Gizmos.color = Color.green;
			GizmoUtils2.DrawArrowGizmo(transform.position, waypoint.transform.position);
		}
	}

	public virtual float GetDistance(Waypoint kWaypoint)
	{
		return Vector3.Distance(transform.position, kWaypoint.transform.position);
	}

	public virtual float GetDistance(Vector3 vPos)
	{
		return Vector3.Distance(transform.position, vPos);
	}
}
