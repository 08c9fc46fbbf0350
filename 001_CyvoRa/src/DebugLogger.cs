/*
 * Singleton logger behind DebugInternal. Each method builds a message prefixed with the calling
 * method, dispatches it through an EventAgent so listeners can see or stop it, and writes it out
 * only when no listener stopped it. One DebugLoggerEvent object is reused for every dispatch.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using DordaZo;

public class DebugLoggerEvent : EventData
{
    public object message;
    public UnityEngine.Object context;

    public DebugLoggerEvent(){}
    /// <summary>
    /// Returns the same object after filling it, so it can be passed straight to Dispatch.
    /// </summary>
    public EventData Init(object kMessage, UnityEngine.Object kContext = null)
    {
        message = kMessage;
        context = kContext;
        return this;
    }
}

public class DebugLogger
{
    #region Members
    /// <summary>
    /// Log and LogEditor both dispatch through eventLog; warnings and errors each have their own
    /// agent.
    /// </summary>
    public EventAgent   eventLog;
    public EventAgent   eventWarning;
    public EventAgent   eventError;
    /// <summary>
    /// Refilled by every log call, so a listener must copy message or context if it needs them
    /// after its handler returns.
    /// </summary>
    protected DebugLoggerEvent eventdata;
    protected List<string>	listDeviceLogger;
#endregion
	
	#region Constructor
	public DebugLogger()
	{
		eventLog = new EventAgent(this);
		eventWarning = new EventAgent(this);
		eventError = new EventAgent(this);
        eventdata = new DebugLoggerEvent();

		listDeviceLogger = new List<string>();
	}

	/// <summary>
	/// Created when the type is first used; DebugInternal always logs through this instance.
	/// </summary>
	public static DebugLogger inst = new DebugLogger();

	~DebugLogger()
	{

    }
    #endregion
    
    #region Methods
	public void Log(object message, UnityEngine.Object context = null)
	{
        // A null message is logged as the text "Null".
        string strLog = DebugInternal.GetLoggingParentMethod() + (message == null ? "Null" : message.ToString());
        // Dispatch returns false when a listener set stop, which suppresses the console output.
        if(eventLog.Dispatch(eventdata.Init(strLog, context)))
        {
	        string str = "[Log] " + strLog;
	        // Plain logs go only to Console.WriteLine, not to Unity's console.
	        Console.WriteLine(str);
        	AddDeviceLog(str);
        }
	}

	protected void AddDeviceLog(string strLog)
	{
	}

	protected IEnumerator JobLog()
	{
		yield return null;
	}

	public void LogEditor(object message, UnityEngine.Object context = null)
	{
        string strLog = DebugInternal.GetLoggingParentMethod() + (message == null ? "Null" : message.ToString());
        if(eventLog.Dispatch(eventdata.Init(strLog, context)))
        {
        	string str = "[Editor] " + strLog;
	        Console.WriteLine(str);
        	AddDeviceLog(str);
        }
    }

    public void LogWarning(object message, UnityEngine.Object context = null)
	{
        string strLog = DebugInternal.GetLoggingParentMethod() + (message == null ? "Null" : message.ToString());
        if(eventWarning.Dispatch(eventdata.Init(strLog, context)))
        {
	        string str = "[Warning] " + strLog;
    	    Console.WriteLine("\n[Warning] =======================");
        	// Warnings and errors also go to Unity's console with the context object, between two
        	// marker lines on standard output.
        	UnityEngine.Debug.LogWarning(str, context);
	        Console.WriteLine("[Warning] =======================\n");
        	AddDeviceLog(str);
        }
	}

    public void LogError(object message, UnityEngine.Object context = null)
	{
        string strLog = DebugInternal.GetLoggingParentMethod() + (message == null ? "Null" : message.ToString());
        if(eventError.Dispatch(eventdata.Init(strLog, context)))
        {
	        string str = "[ERROR] " + strLog;
    	    Console.WriteLine("\n[ERROR] ***********************");
        	UnityEngine.Debug.LogError(str, context);
		    Console.WriteLine("[ERROR] ***********************\n");
        	AddDeviceLog(str);
        }
	}
	#endregion
}
