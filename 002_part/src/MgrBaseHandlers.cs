/*
 * Caches one instance per named effect prefab and replays it on demand. EffectsHandler turns off
 * automatic emission on its child particle components in Awake, so they fire only through Pulse.
 * EffectsMgr instantiates each prefab on its first request and keeps the instance under BootMgr's
 * transform. It destroys the whole cache when a level loads non-additively.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Boo.Lang;
using Boo.Lang.Runtime;
using UnityScript.Lang;

[Serializable]
public class EffectsHandler : MonoBehaviour
{
	// members

	public NcParticleSystem[] m_kNcParticleSystemArray;
	public ParticleEmitter[] m_kParticleEmitterArray;
	public ParticleSystem[] m_kParticleSystemArray;

	// messages

	public virtual void Awake()
	{
		m_kNcParticleSystemArray = GetComponentsInChildren<NcParticleSystem>();
		m_kParticleEmitterArray = GetComponentsInChildren<ParticleEmitter>();
		m_kParticleSystemArray = GetComponentsInChildren<ParticleSystem>();

		foreach (NcParticleSystem kNcParticleSystem in m_kNcParticleSystemArray)
		{
			kNcParticleSystem.SetDisableEmit();
		}

		foreach (ParticleEmitter kParticleEmitter in m_kParticleEmitterArray)
		{
			kParticleEmitter.emit = false;
		}

		foreach (ParticleSystem kParticleSystem in m_kParticleSystemArray)
		{
			kParticleSystem.playOnAwake = false;
		}
	}

	public virtual void Start()
	{
	}

	public virtual void OnDestroy()
	{
	}

	// methods

	public virtual void Pulse()
	{
		foreach (ParticleEmitter kParticleEmitter in m_kParticleEmitterArray)
		{
			kParticleEmitter.Emit();
		}

		// Stop then Play restarts each system from the beginning, even while it is still playing.
		foreach (ParticleSystem kParticleSystem in m_kParticleSystemArray)
		{
			kParticleSystem.Stop();
			kParticleSystem.Play();
		}
	}
}

[Serializable]
public class EffectsMgr : Mgr<EffectsMgr>
{
	// members

	protected Dictionary<string, EffectsHandler> effectDict;

	// messages

	public override void OnAwake()
	{
		effectDict = new Dictionary<string, EffectsHandler>();
		base.OnAwake();
	}

	public override void OnPreLoadLevel(bool bAdditive)
	{
		// Additive loads keep the cached instances; any other load destroys them all and empties
		// the dictionary.
		if (!bAdditive)
		{
			foreach (EffectsHandler kHandler in effectDict.Values)
			{
				UnityEngine.Object.Destroy(kHandler.gameObject);
			}
			effectDict.Clear();
		}
		return;
	}

	// methods

	public virtual EffectsHandler AcquireEffect(string strEffect)
	{
		EffectsHandler kHandler = null;
		if (effectDict.ContainsKey(strEffect))
		{
			kHandler = effectDict[strEffect];
		}
		else
		{
			// When no prefab is found, nothing is cached and null is returned, so the next call
			// looks the prefab up again.
			GameObject kPrefab = BootMgr.inst.FindPrefab(strEffect);
			if (kPrefab != null)
			{
				kHandler = ((GameObject)UnityEngine.Object.Instantiate(kPrefab)).GetComponent<EffectsHandler>();
				kHandler.transform.parent = BootMgr.inst.transform;
				effectDict[strEffect] = kHandler;
			}
		}
		return (kHandler);
	}
}
