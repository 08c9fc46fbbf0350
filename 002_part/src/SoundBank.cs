/*
 * Scene component that turns a list of sound prefabs into live SoundDef instances and passes
 * volume, pause and query calls on to them. Awake builds the lookup table. Start then waits frame
 * by frame for the SoundMgr instance and registers with it, and OnDestroy unregisters. Activate
 * instantiates each prefab under the bank, keyed by prefab name, and Deactivate destroys those
 * instances and empties the table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SoundBank : MonoBehaviour
{
	public bool persistent;
	public GameObject[] soundDefArray;
	protected Dictionary<String, SoundDef> soundDefDict;	// SoundDef gameobj hierarchy isn't persistent, so need to cache them

	public SoundBank() {}
	protected virtual void OnDrawGizmos()
	{
		GizmoUtils2.DrawIcon("SoundBank", transform.position);
		GizmoUtils2.DrawText(name, transform.position, new Vector3(0, -24, -1));
	}

	protected virtual void Awake()
	{
		soundDefDict = new Dictionary<String, SoundDef>();
		if (persistent)
			DontDestroyOnLoad(this);
	}

	protected virtual void Start() { StartCoroutine(JobStart()); }
	protected virtual IEnumerator JobStart()
	{
		// Polls each frame because the manager may not exist yet when this bank starts.
		while (Mgr<SoundMgr>.inst == null)
			yield return null;

		Mgr<SoundMgr>.inst.BankStart(this);
	}

	protected virtual void OnDestroy() { Mgr<SoundMgr>.inst.BankStop(this); }

	public virtual void Activate()
	{
		foreach (GameObject audioObject in soundDefArray)
		{
			DebugInternal.Audit(audioObject != null, "Invalid audio prefab");
			if (audioObject != null)
			{
				GameObject go = Instantiate(audioObject) as GameObject;
				DebugInternal.Audit(go != null, "Unable to instantiate audio prefab: " + audioObject.name);

				if (go != null)
				{
					SoundDef soundDef = go.GetComponent<SoundDef>();
					// Add throws on a duplicate key, so prefab names must be unique and Activate
					// must not run again before Deactivate.
					soundDefDict.Add(audioObject.name, soundDef);
					soundDef.transform.parent = transform;
				}
			}
		}
	}

	public virtual void Deactivate()
	{
		foreach (SoundDef soundDef in soundDefDict.Values)
		{
			// Destroying gameobject no longer destroys SoundDef, so need to do it here
			soundDef.transform.parent = null;
			Destroy(soundDef.gameObject);
		}

		soundDefDict.Clear();
	}

	public virtual SoundDef FindSoundDef(String strSound)
	{
		return soundDefDict.ContainsKey(strSound) ? soundDefDict[strSound] : null;
	}

	public virtual void UpdateAllVolume(SoundMgr.Category eCategory)
	{
		foreach (SoundDef soundDef in soundDefDict.Values)
		{
			soundDef.UpdateAllVolume(eCategory);
		}
	}

	public virtual void GetActiveSounds(List<SoundSource> kSoundList)
	{
		// Appends to the caller's list without clearing it, so results from every SoundDef
		// accumulate.
		foreach (SoundDef soundDef in soundDefDict.Values)
		{
			soundDef.GetActiveSounds(kSoundList);
		}
	}

	public virtual bool pause
	{
		set
		{
			foreach (SoundDef soundDef in soundDefDict.Values)
			{
				soundDef.pause = value;
			}
		}
	}
}
