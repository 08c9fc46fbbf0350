/*
 * Switches this camera's clear flags during an enemy introduction: it clears only depth while the
 * introduction runs and clears nothing afterwards. The handlers are added in Start and removed in
 * OnDestroy.
 */
using System;
using UnityEngine;

[Serializable]
public class UICameraOverlays : MonoBehaviour {
	
	public UICameraOverlays() {
	}
	
	protected virtual void Start() {
		M3Model.instance.eventEnemyIntroductionBegin += OnEnemyIntroductionBegin;
		M3Model.instance.eventEnemyIntroductionEnd += OnEnemyIntroductionEnd;
	}
	
	public virtual void OnDestroy() {
		M3Model.instance.eventEnemyIntroductionBegin -= OnEnemyIntroductionBegin;
		M3Model.instance.eventEnemyIntroductionEnd -= OnEnemyIntroductionEnd;
	}
	
	protected virtual void OnEnemyIntroductionBegin(EventData kEvent) {
		camera.clearFlags = CameraClearFlags.Depth;
	}
	
	protected virtual void OnEnemyIntroductionEnd(EventData kEvent) {
		camera.clearFlags = CameraClearFlags.Nothing;
	}
}
