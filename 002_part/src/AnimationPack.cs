/*
 * Holds clips set in the inspector, which AnimationHandler.AddAnimationPack copies into its
 * Animation component under each clip's name.
 */
using UnityEngine;

[System.Serializable]
public class AnimationPack : MonoBehaviour {

	//===================================================
	// Variables
	//===================================================
	public AnimationClip[] pack;


	//===================================================
	// Functions : Engine
	//===================================================
	protected virtual void Awake()		{}
	protected virtual void Start()		{}
	protected virtual void Update()		{}
}
