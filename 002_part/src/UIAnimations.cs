/*
 * Slides up to five configured transforms into place. Awake records each assigned transform's
 * authored local position as its end point, then moves it to a start point that replaces x (left
 * and right types) or y (top and bottom types) with its StartVal, and stores all of this in
 * parallel lists. BeginSequence, run from Start when m_StartRightAway is set, tweens each
 * transform to its end over 0.25 s after its own delay. ClearScreen tweens all of them back to
 * their start points over 0.2 s with no delay, ignoring time scale.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class UIAnimations : MonoBehaviour
{	
	[System.Serializable]
	public enum UIAnimType{
		ANIM_SLIDE_FROM_LEFT,
		ANIM_SLIDE_FROM_RIGHT,
		ANIM_SLIDE_FROM_TOP,
		ANIM_SLIDE_FROM_BOTTOM,
	}
	
	public bool					m_StartRightAway;
	
    public Transform 			m_Transform0;
    public float 				m_Transform0Delay;
    public UIAnimType 			m_Transform0Type;
	/// <summary>
	/// StartVal is an absolute local coordinate, not an offset. Example: position (100, 50, 0) with
	/// FROM_LEFT and StartVal -600 starts at (-600, 50, 0) and ends at (100, 50, 0).
	/// </summary>
	public float 				m_Transform0StartVal;

    public Transform 			m_Transform1;
    public float 				m_Transform1Delay;
    public UIAnimType 			m_Transform1Type;
	public float 				m_Transform1StartVal;

    public Transform 			m_Transform2;
    public float 				m_Transform2Delay;
    public UIAnimType 			m_Transform2Type;
	public float 				m_Transform2StartVal;

    public Transform 			m_Transform3;
    public float 				m_Transform3Delay;
    public UIAnimType 			m_Transform3Type;
	public float 				m_Transform3StartVal;

    public Transform 			m_Transform4;
    public float 				m_Transform4Delay;
    public UIAnimType 			m_Transform4Type;
	public float 				m_Transform4StartVal;
	
	/// <summary>
	/// CreateLists keeps these four lists parallel, so index i refers to the same transform in
	/// each; unassigned slots add nothing, so the indexes cover only the assigned transforms.
	/// </summary>
	protected List<Transform>	m_Transforms;
    protected List<float> 		m_Delays;
    protected List<Vector3> 	m_EndValues;
	protected List<Vector3> 	m_StartValues;
	
    public UIAnimations()
    {
		m_StartRightAway = true;
	}
		
	public virtual void Awake()
	{
		m_Transforms = new List<Transform>();
		m_StartValues = new List<Vector3>();
		m_EndValues = new List<Vector3>();
		m_Delays = new List<float>();
		
		Vector3 vStartLoc;
		
		if(m_Transform0)
		{
			vStartLoc = SetStartLoc(m_Transform0, m_Transform0StartVal, m_Transform0Type);
	
			// The end point is read from localPosition before the next line overwrites it. With
			// the order swapped, the start and end points would be the same.
			CreateLists(m_Transform0, vStartLoc, m_Transform0.localPosition, m_Transform0Delay);	
			m_Transform0.localPosition = vStartLoc;
		}
		if(m_Transform1)
		{
			vStartLoc = SetStartLoc(m_Transform1, m_Transform1StartVal, m_Transform1Type);
			
			CreateLists(m_Transform1, vStartLoc, m_Transform1.localPosition, m_Transform1Delay);
			m_Transform1.localPosition = vStartLoc;
		}
		if(m_Transform2)
		{
			vStartLoc = SetStartLoc(m_Transform2, m_Transform2StartVal, m_Transform2Type);
			
			CreateLists(m_Transform2, vStartLoc, m_Transform2.localPosition, m_Transform2Delay);
			m_Transform2.localPosition = vStartLoc;
		}
		if(m_Transform3)
		{
			vStartLoc = SetStartLoc(m_Transform3, m_Transform3StartVal, m_Transform3Type);
			
			CreateLists(m_Transform3, vStartLoc, m_Transform3.localPosition, m_Transform3Delay);
			m_Transform3.localPosition = vStartLoc;
		}
		if(m_Transform4)
		{
			vStartLoc = SetStartLoc(m_Transform4, m_Transform4StartVal, m_Transform4Type);
			
			CreateLists(m_Transform4, vStartLoc, m_Transform4.localPosition, m_Transform4Delay);
			m_Transform4.localPosition = vStartLoc;
		}
	}

	protected virtual void CreateLists(Transform kObj, Vector3 fStartVal, Vector3 kEndVal, float fDelay)
	{
		m_Transforms.Add(kObj);
		m_Delays.Add(fDelay);
		m_StartValues.Add(fStartVal);
		m_EndValues.Add(kEndVal);
	}

	virtual public void Start()
	{
		if(m_StartRightAway)	
			BeginSequence();
	}
	
	virtual public void BeginSequence()
	{
		int i = 0;
		// The foreach only counts the entries; i indexes the parallel lists.
		foreach(Transform t in m_Transforms)
		{
			StartAnimation(m_Transforms[i], m_EndValues[i], m_Delays[i]);
			i++;			
		}
	}
	
	virtual public void ClearScreen()
	{
		int i = 0;
		foreach(Transform t in m_Transforms)
		{
			// Every transform returns at once; the per-transform delays apply only to
			// BeginSequence.
			EndAnimation(m_Transforms[i], m_StartValues[i], 0);
			i++;			
		}		
	}
	
	virtual protected void StartAnimation(Transform kObj, Vector3 kEndLoc, float fDelay)
	{
		iTween.MoveTo(kObj.gameObject, 
				iTween.Hash("position", kEndLoc, 
					"islocal", true,
					"delay",fDelay, 
					"time", 0.25f, 
					"easeType", "easeOutQuad"));
	}

	
	virtual protected void EndAnimation(Transform kObj, Vector3 kEndLoc, float fDelay)
	{
		// Because ignoretimescale is set, this tween still plays when the time scale is 0.
		iTween.MoveTo(kObj.gameObject, 
				iTween.Hash("position", kEndLoc, 
					"ignoretimescale", true,
					"islocal", true,
					"delay",fDelay, 
					"time", 0.2f, 
					"easeType", "easeInQuad"));
	}
		
	virtual protected Vector3 SetStartLoc(Transform kTransform, float fStartVal, UIAnimType kType)
	{
		Vector3 vNewLoc = kTransform.localPosition;
		// Left and right are handled the same way, as are top and bottom. The slide direction
		// comes only from StartVal's position relative to the end point.
		switch(kType)
		{
			case UIAnimType.ANIM_SLIDE_FROM_LEFT:
			case UIAnimType.ANIM_SLIDE_FROM_RIGHT:
				vNewLoc.x = fStartVal;
			break;			
			case UIAnimType.ANIM_SLIDE_FROM_TOP:
			case UIAnimType.ANIM_SLIDE_FROM_BOTTOM:
				vNewLoc.y = fStartVal;
			break;
		}
		return vNewLoc;
	}
	
}
