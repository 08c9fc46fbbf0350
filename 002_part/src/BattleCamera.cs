using System;
using UnityEngine;

/// <summary>
/// The battle camera and its death camera. An exploded enemy in the first slot flies at the
/// viewer ("fourth wall" death): MortalActor counts it in deaths while it flies and moves it under
/// deathcam. The death camera is on while deaths is above zero. When not given in the inspector,
/// deathcam is a camera below this one, or a child camera made for it.
/// </summary>
[System.Serializable]
public class BattleCamera : MonoBehaviour
{
	[NonSerialized]
	public static BattleCamera inst;

	public Camera deathcam;

	protected int m_deaths;

	public BattleCamera()
	{
	}

	/// <summary>
	/// Bodies flying at the viewer now. Never below zero.
	/// </summary>
	public int deaths
	{
		get { return m_deaths; }
		set
		{
			m_deaths = Mathf.Max(0, value);
			UpdateDeathCamera();
		}
	}

	protected virtual void Awake()
	{
		inst = this;
		if (deathcam == null)
		{
			foreach (Camera kCamera in GetComponentsInChildren<Camera>(true))
			{
				if (kCamera.gameObject != gameObject) { deathcam = kCamera; break; }
			}
		}
		if (deathcam == null)
		{
			GameObject kObject = new GameObject("DeathCamera");
			kObject.transform.parent = transform;
			kObject.transform.localPosition = Vector3.zero;
			kObject.transform.localRotation = Quaternion.identity;
			deathcam = kObject.AddComponent<Camera>();
		}
		m_deaths = 0;
		UpdateDeathCamera();
	}

	protected virtual void OnDestroy()
	{
		if (inst == this) inst = null;
	}

	protected virtual void UpdateDeathCamera()
	{
		if (deathcam != null) deathcam.enabled = m_deaths > 0;
	}
}
