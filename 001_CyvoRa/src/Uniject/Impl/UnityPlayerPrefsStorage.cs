/*
 * IStorage backed by Unity PlayerPrefs; each method forwards directly, and the getters return
 * defaultValue when the key has no stored value.
 */
using UnityEngine;

namespace Uniject.Impl
{
	public class UnityPlayerPrefsStorage : IStorage
	{
		public UnityPlayerPrefsStorage()
		{
		}

		public int GetInt(string key, int defaultValue)
		{
			return PlayerPrefs.GetInt(key, defaultValue);
		}

		public void SetInt(string key, int value)
		{
			PlayerPrefs.SetInt(key, value);
		}
		
		public string GetString(string key, string defaultValue)
		{
			return PlayerPrefs.GetString (key, defaultValue);
		}
		
		public void SetString (string key, string val)
		{
			PlayerPrefs.SetString(key, val);
		}
	}
}
