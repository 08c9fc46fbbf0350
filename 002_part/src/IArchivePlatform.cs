/*
 * Base archive platform whose members are do-nothing defaults: it reports not ready and not dirty,
 * stores nothing and returns zero or empty values. Subclasses override the members they support.
 */
using System;
using UnityEngine;

[Serializable]
public class IArchivePlatform
{
	public IArchivePlatform()
	{
	}
	
	public virtual void OnRegister() 
	{
	}
	
	public virtual void OnUpdate() 
	{
	}
	
	public virtual bool IsReady()
	{
		return false;
	}
	
	public virtual bool IsDirty()
	{
		return false;
	}
	
	public virtual void DeleteKey( int slot, string key ) 
	{
	}
	
	public virtual bool HasKey( int slot, string key ) 
	{
		return false;
	}
	
	/// <summary>
	/// The two-argument getters forward to the three-argument overloads with a default of 0, 0.0f
	/// or empty, so a subclass need only override the three-argument ones.
	/// </summary>
	public virtual float GetFloat( int slot, string key ) 
	{
		return GetFloat( slot, key, 0.0f );
	}
	
	public virtual float GetFloat( int slot, string key, float defaultValue ) 
	{ 
		return 0.0f;
	}
	
	public virtual void SetFloat( int slot, string key, float value ) 
	{ 
	}
	
	public virtual int GetInt( int slot, string key )
	{
		return GetInt( slot, key, 0 );
	}
	
	public virtual int GetInt( int slot, string key, int defaultValue ) 
	{ 
		return 0;
	}
	
	public virtual void SetInt( int slot, string key, int value ) 
	{ 
	}
	
	public virtual string GetString( int slot, string key )
	{
		return GetString( slot, key, string.Empty );
	}
	
	public virtual string GetString( int slot, string key, string defaultValue ) 
	{ 
		return string.Empty;
	}
	
	public virtual void SetString( int slot, string key, string value ) 
	{ 
	}
	
	public virtual void Save() 
	{
	}
	
	/// <summary>
	/// Returns this fixed limit unless a subclass overrides it. GetDataSize reports 0 here.
	/// </summary>
	public virtual int GetMaxDataSize() 
	{ 
		return 1000;
	}
	
	public virtual int GetDataSize() 
	{ 
		return 0;
	}
}
