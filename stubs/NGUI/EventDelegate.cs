// Stand-in for NGUI (EventDelegate): the callbacks in a button's onClick or a control's onChange list.
// Global namespace; the project's own DordaZo.EventDelegate is a different type and is always named in full.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[Serializable]
public class EventDelegate
{
    public delegate void Callback();

    // Target and method name are what a copied object keeps (they are remapped to the copy's components);
    // the delegate itself is rebuilt from them when needed.
    [SerializeField] MonoBehaviour mTarget;
    [SerializeField] string mMethodName;
    [NonSerialized] Callback mCachedCallback;
    public bool oneShot;

    public EventDelegate() { }
    public EventDelegate(Callback call) { Set(call); }
    public EventDelegate(MonoBehaviour target, string methodName) { Set(target, methodName); }

    public MonoBehaviour target { get { return mTarget; } set { mTarget = value; mCachedCallback = null; } }
    public string methodName { get { return mMethodName; } set { mMethodName = value; mCachedCallback = null; } }

    public bool isValid { get { return mCachedCallback != null || (mTarget != null && !string.IsNullOrEmpty(mMethodName)); } }

    void Set(Callback call)
    {
        mCachedCallback = call;
        mTarget = call != null ? call.Target as MonoBehaviour : null;
        mMethodName = mTarget != null ? call.Method.Name : null;
    }

    void Set(MonoBehaviour target, string methodName)
    {
        mTarget = target;
        mMethodName = methodName;
        mCachedCallback = null;
    }

    /// <summary>Calls the method; false when the target is gone or has no such parameterless method.</summary>
    public bool Execute()
    {
        if (mCachedCallback == null && mTarget != null && !string.IsNullOrEmpty(mMethodName))
        {
            MethodInfo m = null;
            for (Type t = mTarget.GetType(); t != null && m == null; t = t.BaseType)
                m = t.GetMethod(mMethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            if (m != null) mCachedCallback = (Callback)Delegate.CreateDelegate(typeof(Callback), mTarget, m);
        }
        if (mCachedCallback == null) return false;
        // A callback on a destroyed behaviour is not called.
        if (mCachedCallback.Target is UnityEngine.Object && !(UnityEngine.Object)mCachedCallback.Target) return false;
        mCachedCallback();
        return true;
    }

    /// <summary>Runs every delegate of the list in order; one-shot delegates are removed after running.</summary>
    public static void Execute(List<EventDelegate> list)
    {
        if (list == null) return;
        foreach (EventDelegate del in list.ToArray())
        {
            if (del == null) continue;
            del.Execute();
            if (del.oneShot) list.Remove(del);
        }
    }

    public static bool IsValid(List<EventDelegate> list)
    {
        if (list != null) foreach (EventDelegate del in list) if (del != null && del.isValid) return true;
        return false;
    }

    /// <summary>Replaces the list's contents with the one callback.</summary>
    public static void Set(List<EventDelegate> list, Callback callback)
    {
        if (list == null) return;
        list.Clear();
        if (callback != null) list.Add(new EventDelegate(callback));
    }

    public static EventDelegate Add(List<EventDelegate> list, Callback callback) { return Add(list, callback, false); }
    public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot)
    {
        if (list == null || callback == null) return null;
        foreach (EventDelegate del in list) if (del != null && del.Equals(callback)) return del;
        var added = new EventDelegate(callback) { oneShot = oneShot };
        list.Add(added);
        return added;
    }

    public static bool Remove(List<EventDelegate> list, Callback callback)
    {
        if (list == null) return false;
        for (int ii = 0; ii < list.Count; ++ii)
            if (list[ii] != null && list[ii].Equals(callback)) { list.RemoveAt(ii); return true; }
        return false;
    }

    public override bool Equals(object obj)
    {
        var call = obj as Callback;
        if (call != null) return mCachedCallback != null ? mCachedCallback.Equals(call) : (mTarget == call.Target as MonoBehaviour && mMethodName == call.Method.Name);
        var del = obj as EventDelegate;
        if (del != null) return ReferenceEquals(this, del) || (mTarget == del.mTarget && mMethodName == del.mMethodName && (mCachedCallback == null || del.mCachedCallback == null || mCachedCallback.Equals(del.mCachedCallback)));
        return false;
    }

    public override int GetHashCode() { return mMethodName != null ? mMethodName.GetHashCode() : 0; }
    public override string ToString() { return mTarget != null ? mTarget.GetType().Name + "." + mMethodName : (mMethodName ?? "[delegate]"); }
}
