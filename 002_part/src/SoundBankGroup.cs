/*
 * Keeps its object alive across scene loads, starting from Awake.
 */
using System;
using UnityEngine;

[System.Serializable]
public class SoundBankGroup : MonoBehaviour
{
	public SoundBankGroup() {}

	protected virtual void Awake() { DontDestroyOnLoad(this); }
}
