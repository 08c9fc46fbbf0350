/*
 * Static helpers for Unity hierarchies: find transforms by name downward or components upward,
 * instantiate a prefab and snap it under a parent, copy layers down a tree, toggle ragdoll physics
 * and measure combined bounds. Every AttachProp overload funnels into the three-argument Transform
 * version, and the rig-name ones first resolve the parent with FindChild.
 */
using UnityEngine;

public class RigUtils
{
	public RigUtils() {}
	
	////////////////////////////////////////////////////////
	// COMPONENT
	public static T AddUniqueComponent<T>(GameObject kGameObject)  where T : Component
	{
		T kComponent = kGameObject.GetComponent<T>();								
		return (kComponent != null) ? kComponent : kGameObject.AddComponent<T>();
	}	
	
	/// <summary>
	/// bRigidbody true makes each Rigidbody non-kinematic so physics drives it; for example (false,
	/// true, true) stops the Animation and hands the bones to physics with collisions on.
	/// </summary>
	public static void EnableRagdoll(GameObject kGameObject, bool bAnimation, bool bRigidbody, bool bCollision)
	{
		if (kGameObject.animation != null) 
		{
			kGameObject.animation.enabled = bAnimation;			
		}
		
		Rigidbody[] arKinematicRig = kGameObject.GetComponentsInChildren<Rigidbody>();	
		foreach (Rigidbody kRig in arKinematicRig) 
		{
			kRig.isKinematic = !bRigidbody;
			kRig.detectCollisions = bCollision;

		}				
	}
	
	/// <summary>
	/// Depth-first, parent before children: the first node named strChild wins, kParent itself
	/// included, and null comes back when none matches.
	/// </summary>
	public static Transform FindChild (Transform kParent, string strChild) 
	{
	    Transform kChild = null;
	    if (kParent.name == strChild) 
		{
	        kChild = kParent;
	    }
	    else
		{			
			foreach (Transform kTransform in kParent)
			{
				kChild = FindChild(kTransform as Transform, strChild);
				if (kChild != null)
					break;
			}
		}
	    return kChild;
	}	
	
	public static T FindChild<T>(Transform kParent, string strChild) where T : Component
	{
		Transform kChild = FindChild(kParent, strChild);
		return (kChild != null) ? kChild.GetComponent<T>() : null;	
	}

	/// <summary>
	/// Checks kTransform itself, then each parent up to the root, and returns null when none has a
	/// T.
	/// </summary>
	public static T FindParent<T>(Transform kTransform) where T : Component
	{
		T kComponent = null;
		if (kTransform != null)
		{
			kComponent = kTransform.GetComponent<T>();
			if (kComponent == null)			
				kComponent = FindParent<T>(kTransform.parent);			
		}
		return kComponent;
	}
	
	
	////////////////////////////////////////////////////////
	// ATTACH
	public static void AttachToParent(Transform kChild, Transform kParent)
	{		
		// Parent is set first so the local values below are relative to kParent, snapping the
		// child onto its origin with no rotation and unit scale.
		kChild.parent = kParent;		
		kChild.localPosition = Vector3.zero;
		kChild.localRotation = Quaternion.identity;
		kChild.localScale    = Vector3.one;
	}
	
	public static void ReassignLayer(GameObject kGameObject, int nLayer)
	{
		kGameObject.layer = nLayer;		
		foreach (Transform kChild in kGameObject.transform)
			ReassignLayer(kChild.gameObject, nLayer);
	}
	
	/// <summary>
	/// Only objects on nPrevLayer change, but children are still visited under a parent that did
	/// not match.
	/// </summary>
	public static void ReassignOnlyLayer(GameObject kGameObject, int nPrevLayer, int nNextLayer)
	{
		if (kGameObject.layer == nPrevLayer)
			kGameObject.layer = nNextLayer;
		
		foreach (Transform kChild in kGameObject.transform)
			ReassignOnlyLayer(kChild.gameObject, nPrevLayer, nNextLayer);
	}
	
	/// <summary>
	/// Instantiate returns a Component or a GameObject depending on kPrefab; any other type, or a
	/// null prefab, yields null. With bReassignLayer true, kParent must be non-null since its layer
	/// is read.
	/// </summary>
	public static Transform AttachProp(Object kPrefab, Transform kParent, bool bReassignLayer)
	{
		Transform kTransform = null;		
		if (kPrefab != null)		
		{										
			Object kObject = Object.Instantiate(kPrefab);
			Component kComponent = kObject as Component;
			
			if (kComponent != null)
			{
				kTransform = kComponent.transform;
			}
			else
			{
				GameObject kGameObject = kObject as GameObject;
				if (kGameObject != null)
					kTransform = kGameObject.transform;
			}
				
			if (kTransform != null)
			{
				AttachToParent(kTransform, kParent);				
				if (bReassignLayer)					
				{
					ReassignLayer(kTransform.gameObject, kParent.gameObject.layer);			
					kTransform.gameObject.layer = kParent.gameObject.layer;
				}
			}
		}
		return kTransform;
	}	
	
	public static Transform AttachProp(Object kPrefab, Transform kParent)
	{			
		return AttachProp(kPrefab, kParent, true);	
	}
	
	/// <summary>
	/// T is looked up only on the new instance's root object.
	/// </summary>
	public static T AttachProp<T>(Object kPrefab, Transform kParent, bool bReassignLayer) where T : Component
	{
		Component kComponent = AttachProp(kPrefab, kParent, bReassignLayer);
		return (kComponent != null) ? kComponent.GetComponent<T>() : null;
	}
	
	public static T AttachProp<T>(Object kPrefab, Transform kParent) where T : Component
	{
		Component kComponent = AttachProp(kPrefab, kParent, true);
		return (kComponent != null) ? kComponent.GetComponent<T>() : null;
	}
	
	/// <summary>
	/// When strAttachRig is not found, FindChild's null becomes the parent passed on.
	/// </summary>
	public static Transform AttachProp(Object kPrefab, Transform kRoot, string strAttachRig, bool bReassignLayer)
	{
		return AttachProp(kPrefab, FindChild(kRoot, strAttachRig), bReassignLayer);
	}
	
	public static Transform AttachProp(Object kPrefab, Transform kRoot, string strAttachRig)
	{
		return AttachProp(kPrefab, FindChild(kRoot, strAttachRig), true);
	}
	
	public static T AttachProp<T>(Object kPrefab, Transform kRoot, string strAttachRig, bool bReassignLayer) where T : Component
	{
		Component kComponent = AttachProp(kPrefab, FindChild(kRoot, strAttachRig), bReassignLayer);
		return (kComponent != null) ? kComponent.GetComponent<T>() : null;
	}
	
	public static T AttachProp<T>(Object kPrefab, Transform kRoot, string strAttachRig) where T : Component
	{
		Component kComponent = AttachProp(kPrefab, FindChild(kRoot, strAttachRig), true);
		return (kComponent != null) ? kComponent.GetComponent<T>() : null;		
	}
	
	////////////////////////////////////////////////////////
	// BOUNDS	
	public static Bounds GetBounds(Transform kParent)
	{
		// Starts from NGUIMath's widget bounds for kParent, then encloses each active Renderer on
		// it and its descendants.
		Bounds kBounds = NGUIMath.CalculateAbsoluteWidgetBounds(kParent);
		
		Renderer[] arRenderers = kParent.GetComponentsInChildren<Renderer>();
		foreach (Renderer kRenderer in arRenderers)		
			kBounds.Encapsulate(kRenderer.bounds);
		
		return kBounds;
	}
}
