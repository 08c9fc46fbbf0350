/*
 * Unity-console implementation of ILogger; Log and LogError run string.Format first, then prepend
 * the prefix when it is set.
 */
using UnityEngine;

namespace Uniject.Impl
{
	public class UnityLogger : ILogger
	{
		public UnityLogger()
		{
		}
		
		public void LogWarning(string message, params object[] formatArgs) 
		{
			UnityEngine.Debug.LogWarning(string.Format(message, formatArgs));
		}

		public string prefix { get; set; }
		
		public void Log(string message) 
		{
			UnityEngine.Debug.Log(formatMessage(message));
		}
		
		public void Log(string message, object[] args)
		{
			Log(string.Format(message, args));
		}
		
		public void LogError(string message, params object[] formatArgs) 
		{
			UnityEngine.Debug.LogError(formatMessage(string.Format(message, formatArgs)));
		}
		
		/// <summary>
		/// With prefix "Shop" and message "ok" this returns "Shop: ok"; a null prefix leaves the
		/// message unchanged.
		/// </summary>
		private string formatMessage(string message)
		{
			if(prefix == null)
			{
				return message;
			}
			else
			{
				return string.Format("{0}: {1}", prefix, message);
			}
		}
	}
}
