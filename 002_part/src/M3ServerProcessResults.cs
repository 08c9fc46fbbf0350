/*
 * Waits for a WWW request frame by frame, up to a time limit, then sorts the outcome into a
 * timeout, a transport error, a server-reported error or a success. On success, the "result" table
 * from the decoded JSON stays in the result field, where the caller reads it after the coroutine
 * ends. Failures are reported through M3Server.inst.Timeout or eventError, plus the optional
 * onFailure callback with an error string. Every path ends with StopBusy.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Reflection;
using Boo.Lang;
using Boo.Lang.Runtime;
using UnityEngine;

[Serializable]
public class M3ServerProcessResults
{
    [NonSerialized]
    public static float MAX_DELAY = 10f;
    [NonSerialized]
    public static float MAX_LOGIN_DELAY = 20f;
    
    public Hashtable result;
    
    public virtual  string CalleeName()
    {
        // Takes the outermost frame of the current stack (FrameCount - 1), not the immediate
        // caller, and returns the name of its method's reflected type; that name labels logs and
        // error events.
        StackTrace stackTrace = new StackTrace();
        return ((MemberInfo) stackTrace.GetFrame(stackTrace.FrameCount - 1).GetMethod()).ReflectedType.ToString();
    }
    
    public virtual  IEnumerator ProcessResults(WWW loader, ICallable onFailure)
    {
        return ProcessResultsJob(loader, onFailure, MAX_DELAY);
    }
    
    public virtual  IEnumerator ProcessResultsLogin(WWW loader, ICallable onFailure)
    {
        return ProcessResultsJob(loader, onFailure, MAX_LOGIN_DELAY);
    }
    
    public virtual  IEnumerator ProcessResultsJob(WWW loader, ICallable onFailure, float maxDelay)
    {
        string callee = CalleeName();
        // Cleared first so that every failure path leaves result null.
        result = null;
        float waittime = 0;
        // Adds Time.deltaTime once per yielded frame; at 60 fps with MAX_DELAY of 10 that is about
        // 600 frames.
        while (!(waittime >= maxDelay) && !loader.isDone)
        {
            waittime += Time.deltaTime;
            yield return null;
        }
        // Once waittime reaches maxDelay, the request counts as timed out even if it finished on
        // that same frame.
        if (!(waittime < maxDelay))
            loader = null;
        float timeout = M3Server.RETRY_DURATION;
        string error = null;
        if (loader == null)
        {
            error = "ErrorNetworkTimeout";
            M3Server.inst.Timeout(callee, error, timeout);
            if (onFailure != null)
                onFailure.Call(new object[]{error});
        }
        else if (!string.IsNullOrEmpty(loader.error))
        {
            error = loader.error;
            // Any message containing "401" gets a 1-second timeout instead of RETRY_DURATION; all
            // other messages except the exact version error become ErrorNetworkTimeout.
            if (error.Contains("401"))
            {
                timeout = 1f;
                error = "Error401";
            }
            else
                if (error == "Session.Create.InvalidVersion")
                error = "Session.Create.InvalidVersion";
            else
                error = "ErrorNetworkTimeout";
            M3Server.inst.Timeout(callee, error, timeout);
            if (onFailure != null)
                onFailure.Call(new object[]{error});
        }
        else
        {
            MiniJSONAsync json = new MiniJSONAsync();
            // Decoding runs as its own coroutine on BootMgr; this coroutine resumes only after it
            // finishes.
            yield return ((MonoBehaviour) BootMgr.inst).StartCoroutine(json.JsonDecode(loader.text));
            try
            {
                Hashtable temp = json.result as Hashtable;
                if (temp != null && temp.Contains("serverTime"))
                {
                    int serverTime = RuntimeServices.UnboxInt32(temp["serverTime"]);
                    DateTime localTime = DateTime.UtcNow;
                    int localUnixTime = TimeUtils.UTCDateTimeToUnixTimestamp(localTime);
                    // Server minus local Unix seconds, so server 1000 and local 990 give +10.
                    M3Server.deltaSeconds = serverTime - localUnixTime;
                }
                if (temp != null && temp.Contains("result"))
                    result = temp["result"] as Hashtable;
                if (result != null && result.ContainsKey("error"))
                {
                    error = result["error"] as string;
                    DebugInternal.LogError("M3Server. " + callee + "." + error);
                    // Overlong errors, or errors with no localization key, are replaced by fixed
                    // strings before dispatch.
                    if (error.Length > 500)
                        error = "InvalidErrorInJson";
                    else
                        if (!Mgr<LocalizationMgr>.inst.HasKey(error))
                        error = "ErrorNetworkTimeout";
                    Hash errorData = new Hash();
                    errorData.Add("error", error);
                    errorData.Add("function", callee);
                    M3Server.inst.eventError.Dispatch(new EventData(errorData));
                    if (onFailure != null)
                        onFailure.Call(new object[]{error});
                    result = null;
                }
            }
            catch (Exception)
            {
                // Also reached if unboxing serverTime throws.
                result = null;
                M3Server.inst.eventError.Dispatch();
                if (onFailure != null)
                    onFailure.Call(new object[]{"JsonDecodeError"});
            }
        }
        M3Server.inst.StopBusy();
    }
}
