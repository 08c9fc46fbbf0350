using System;
using UnityEngine;

/// <summary>
/// The map's drag area. It moves its content (the strip of regions, "DragRegions/Trolly" in the
/// map) sideways when dragged, and CenterAround slides the content so a point of it (a level node)
/// comes to the centre of the view. The centre of the view is this object's position, or the
/// view camera's when one is given. The content's local x stays between minX and maxX when
/// clampX is set.
/// </summary>
[System.Serializable]
public class RegionDrag : MonoBehaviour
{
	[NonSerialized]
	public static RegionDrag inst;

	/// <summary>
	/// The content moved; when not set, the first child.
	/// </summary>
	public Transform content;

	/// <summary>
	/// Camera whose position marks the centre of the view; when not set, this object's position.
	/// </summary>
	public Camera viewCamera;

	public bool horizontal = true;
	public bool vertical = false;

	public bool clampX = false;
	public float minX = 0f;
	public float maxX = 0f;

	public bool clampY = false;
	public float minY = 0f;
	public float maxY = 0f;

	/// <summary>
	/// Content units moved per unit of drag.
	/// </summary>
	public float dragScale = 1f;

	/// <summary>
	/// Time of the slide of CenterAround; 0 moves at once.
	/// </summary>
	public float centerTime = 0.5f;

	public RegionDrag()
	{
	}

	protected virtual void Awake()
	{
		inst = this;
		if (content == null && transform.childCount > 0) content = transform.GetChild(0);
	}

	protected virtual void OnDestroy()
	{
		if (inst == this) inst = null;
	}

	/// <summary>
	/// Slides the content so the world position comes to the centre of the view.
	/// </summary>
	public virtual void CenterAround(Vector3 worldPosition)
	{
		if (content == null) return;
		Vector3 vCentre = (viewCamera != null) ? viewCamera.transform.position : transform.position;
		Vector3 vWorldOffset = vCentre - worldPosition;

		// The offset in the space the content's local position is given in.
		Transform kSpace = content.parent;
		Vector3 vOffset = (kSpace != null) ? kSpace.InverseTransformDirection(vWorldOffset) : vWorldOffset;
		if (kSpace != null)
		{
			Vector3 vScale = kSpace.lossyScale;
			if (vScale.x != 0f) vOffset.x /= vScale.x;
			if (vScale.y != 0f) vOffset.y /= vScale.y;
		}

		Vector3 vTarget = content.localPosition;
		if (horizontal) vTarget.x += vOffset.x;
		if (vertical) vTarget.y += vOffset.y;
		vTarget = Clamp(vTarget);

		iTween.Stop(content.gameObject);
		if (centerTime > 0f)
			iTween.MoveTo(content.gameObject, iTween.Hash("position", vTarget, "islocal", true, "time", centerTime, "easetype", "easeOutQuad"));
		else
			content.localPosition = vTarget;
	}

	/// <summary>
	/// NGUI drag of the area: moves the content with the finger.
	/// </summary>
	public virtual void OnDrag(Vector2 delta)
	{
		if (content == null) return;
		iTween.Stop(content.gameObject);
		Vector3 vTarget = content.localPosition;
		if (horizontal) vTarget.x += delta.x * dragScale;
		if (vertical) vTarget.y += delta.y * dragScale;
		content.localPosition = Clamp(vTarget);
	}

	protected virtual Vector3 Clamp(Vector3 vPosition)
	{
		if (clampX) vPosition.x = Mathf.Clamp(vPosition.x, minX, maxX);
		if (clampY) vPosition.y = Mathf.Clamp(vPosition.y, minY, maxY);
		return vPosition;
	}
}
