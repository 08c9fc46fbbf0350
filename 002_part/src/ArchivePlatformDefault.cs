/*
 * Stores save data for numbered slots in Unity PlayerPrefs by putting the slot number in front of
 * each key. The setters write straight to PlayerPrefs and raise a dirty flag. Save flushes
 * PlayerPrefs to disk only when that flag is set, then clears it. IsReady always reports true.
 */
using System;
using UnityEngine;

/*
 * The most basic Archive implementation (just PlayerPrefs)
 */
[Serializable]
public class ArchivePlatformDefault : IArchivePlatform
{
	protected bool m_dirty;
	public ArchivePlatformDefault() 
	{
		m_dirty = false;
	}
	
	public override bool IsReady() {
		return true;
	}
	
	public override bool IsDirty() {
		return m_dirty;
	}
	
	/// <summary>
	/// Slot 2 with key "score" gives "2.score", so the same key in two slots maps to two separate
	/// entries. Subclasses may override this to change the layout.
	/// </summary>
	protected virtual string GetFullKey( int slot, string key )
	{
		return "" + slot + "." + key;
	}
	
	public override void DeleteKey( int slot, string key ) 
	{
		PlayerPrefs.DeleteKey( GetFullKey( slot, key ) );
	}
	
	public override bool HasKey( int slot, string key ) 
	{
		return PlayerPrefs.HasKey( GetFullKey( slot, key ) );
	}
	
	public override float GetFloat( int slot, string key, float defaultValue ) 
	{ 
		return PlayerPrefs.GetFloat( GetFullKey( slot, key ), defaultValue);
	}
	
	public override void SetFloat( int slot, string key, float value ) 
	{ 
		m_dirty = true;
		PlayerPrefs.SetFloat( GetFullKey( slot, key ), value);
	}
	
	public override int GetInt( int slot, string key, int defaultValue ) 
	{ 
		return PlayerPrefs.GetInt( GetFullKey( slot, key ), defaultValue);
	}
	
	public override void SetInt( int slot, string key, int value ) 
	{ 
		m_dirty = true;
		PlayerPrefs.SetInt( GetFullKey( slot, key ), value);
	}
	
	public override string GetString( int slot, string key, string defaultValue ) 
	{ 
		return PlayerPrefs.GetString( GetFullKey( slot, key ), defaultValue);
	}
	
	public override void SetString( int slot, string key, string value ) 
	{ 
		m_dirty = true;
		PlayerPrefs.SetString( GetFullKey( slot, key ), value);
	}
	
	public override void Save() 
	{
		// The disk write is skipped unless a setter has run since the last Save, so a second Save
		// in a row does nothing.
		if( m_dirty )
		{
			PlayerPrefs.Save();
			m_dirty = false;
		}
	}
}
