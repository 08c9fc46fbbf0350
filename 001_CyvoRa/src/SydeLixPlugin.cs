/*
 * Static facade for Facebook login and API calls, store logo and store checks, plus timing and
 * language queries. The Facebook and store members return false, null or nothing without side
 * effects; only the time and language calls return live values from Unity.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

public class SydeLixPlugin
{
	public enum MsgType { None, Login, LoginFailed, Total }
	
	protected struct MsgData
 	{
    	public MsgType type;
		public IntPtr data;
		
		/// <summary>
		/// Reads data as a null-terminated ANSI string; a zero pointer gives null.
		/// </summary>
		public string error
		{
		  get
		  {
		    return Marshal.PtrToStringAnsi(data);
		  }
		}
	}
	
	protected static string accessToken;
	protected static MsgData msgData = new MsgData();

	public delegate void EventHandler();
	
	public SydeLixPlugin() { }
	
	////////////////////////////////////////////////////////
	// INTERFACE
	public static bool FacebookInit(long idApp)
	{
		return false;
	}

	public static bool FacebookDeinit()
	{
		return false;
	}

	/// <summary>
	/// Defaults to requesting the publish_actions permission.
	/// </summary>
	public static bool FacebookLogin(bool showDialog)
	{
		return FacebookLogin(showDialog, "publish_actions");
	}
	
	public static bool FacebookLogin (bool showDialog, string permissions)
	{
		return false;
	}
	
	public static bool FacebookLogout ()
	{
		return false;
	}
	
	public static bool FacebookUpdate()
	{
		return false;
	}
	
	public static float GetAccumulativeTime()
	{			
		return Time.realtimeSinceStartup;
	}
	
	/// <summary>
	/// Gives the enum name, such as English.
	/// </summary>
	public static string GetPreferredLanguage()
	{
		return Application.systemLanguage.ToString();
	}
	
	public static WWW FacebookApi(string query)
	{		
		return FacebookApi(query, null);		
	}
	
	public static WWW FacebookApi (string query, WWWForm form)
	{
		return null;
	}
	
	public enum StoreLogo
	{
		Left,
		Center,
		Right,
		Hide,
	}
	
	public static void ShowStoreLogo (StoreLogo eStoreLogo)
	{
	}
	
	public static bool IsStoreEmpty(string category)
	{
		return false;
	}

	////////////////////////////////////////////////////////
	// PROPERTIES
	public static string facebookUserId
	{ 
		get { 
			return accessToken;
		}
	}
	
	public static string facebookAccessToken
	{ 
		get { 
			return accessToken;
		}
	}	
}
