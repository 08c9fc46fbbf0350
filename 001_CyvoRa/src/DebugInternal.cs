/*
 * Static logging front end that every log call goes through to DebugLogger.inst. The empty Debug
 * subclass takes Unity's class name, so calls to Debug.Log in the global namespace reach these
 * methods. Methods marked Conditional have their call sites, arguments included, removed unless
 * DEBUG_LOGGING or DEBUG_WARNING is defined. LogError and LogEditor are always compiled. The stack
 * helpers let DebugLogger prefix each message with the method that called into logging.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

/// <summary>
/// Debug.cs - shadows UnityEngine.Debug.cs to route 
/// all build debug messages through one central file. 
/// </summary>
public class Debug : DebugInternal {}

/// <summary>
/// Debug internal.
/// </summary>
public class DebugInternal 
{
    #region Methods
	[Conditional("DEBUG_LOGGING")]
	static public void Log()
	{
        DebugLogger.inst.Log(string.Empty);
    }

	[Conditional("DEBUG_LOGGING")]
	static public void Log(object message)
	{
        DebugLogger.inst.Log(message);
	}

	[Conditional("DEBUG_LOGGING")]
	static public void Log(object message, Object context)
	{
        DebugLogger.inst.Log(message, context);
	}

    /// <summary>
    /// Not conditional, so these calls stay in every build.
    /// </summary>
    static public void LogEditor(object message)
	{
        DebugLogger.inst.Log(message);
    }

    static public void LogEditor(object message, Object context)
    {
        DebugLogger.inst.Log(message, context);
    }

    static public void LogError(object message)
    {
        DebugLogger.inst.LogError(message);
    }

    static public void LogError(object message, Object context)
    {
        DebugLogger.inst.LogError(message, context);
    }

	[Conditional("DEBUG_WARNING")]
    static public void LogWarning(object message)
    {
        DebugLogger.inst.LogWarning(message);
	}

	[Conditional("DEBUG_WARNING")]
    static public void LogWarning(object message, Object context)
    {
        DebugLogger.inst.LogWarning(message, context);
	}

	[Conditional("DEBUG_LOGGING")]
	static public void DrawLine(Vector3 start, Vector3 end, Color color = new Color(), float duration = 0.0f, bool depthTest = true)
	{
		UnityEngine.Debug.DrawLine(start, end, color, duration, depthTest);
	}

	[Conditional("DEBUG_LOGGING")]
	static public void DrawRay(Vector3 start, Vector3 dir, Color color = new Color(), float duration = 0.0f, bool depthTest = true)
	{
		UnityEngine.Debug.DrawRay(start, dir, color, duration, depthTest);
	}

	/// <summary>
	/// Always compiled, but it reports through LogWarning, so its message shows only when
	/// DEBUG_WARNING is defined.
	/// </summary>
	static public void Audit(bool condition, string msg)
	{
		if(!condition)
		{
			LogWarning("Audit failure! " + msg);
		}
	}

	[Conditional("DEBUG_LOGGING")]
	static public void Assert(bool condition)
	{
        if (!condition)
        {
	        // The exception carries no message; calls are removed unless DEBUG_LOGGING is defined.
	        throw new System.Exception();
        }
	}

	[Conditional("DEBUG_LOGGING")]
	static public void Break()
	{
        UnityEngine.Debug.Break();
	}

	[Conditional("DEBUG_LOGGING")]
    static public void Error(string message = "")
	{
        // The ApplicationException carries the given message, empty by default.
        throw new System.ApplicationException(message);
	}

	#region Logging Stack
    static public List<StackFrame> GetStackFrameList()
	{
        // Passing true asks for file and line information in each frame.
        var stackTrace = new StackTrace(true);
        var frameList = stackTrace.GetFrames().ToList();

        // Skip any frames from Debug handling.
        int debugHandlingIndex = -1;
        // The loop keeps the last matching index, i.e. the DebugInternal frame nearest the caller.
        for(int i=0, iCount = frameList.Count; i<iCount; i++)
		{
            if(frameList[i].GetMethod().ReflectedType == typeof(DebugInternal))
            {
                debugHandlingIndex = i;
            }
        }
        if(debugHandlingIndex >= 0)
        {
            // For example, frames [GetStackFrameList, GetLoggingParentMethod, DebugLogger.Log,
            // DebugInternal.Log, Caller.Run] match last at index 3; removing 0..3 leaves
            // Caller.Run first.
            frameList.RemoveRange(0, debugHandlingIndex + 1);
        }

        return frameList;
    }

    static public string GetLoggingStack()
	{
        string strLog = string.Empty;
        List<StackFrame> frameList = GetStackFrameList();
        for(int i=0, iCount = frameList.Count; i<iCount;++i)
        {
            StackFrame frame = frameList[i];
            // One "Type.Method" per line, starting with the caller.
            strLog += frame.GetMethod().ReflectedType.ToString() + "." + frame.GetMethod().Name + "\n";
        }
        return strLog;
    }

    static public string GetLoggingParentMethod()
    {
        string strLog;
        List<StackFrame> frameList = GetStackFrameList();
        if(frameList.Count > 0)
        {
            StackFrame frame = frameList[0];
            // Gives a prefix such as "Caller.Run : ", or an empty string when no frames remain.
            strLog = frame.GetMethod().ReflectedType.ToString() + "." + frame.GetMethod().Name + " : ";
        }
        else
        {
            strLog = string.Empty;
        }
        return strLog;
    }
    #endregion
    #endregion
}
