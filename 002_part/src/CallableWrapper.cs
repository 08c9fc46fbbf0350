/*
 * Adapts typed C# delegates to Boo's ICallable, so model, server and input code can call back
 * through a single object-array signature. Each From overload wraps its delegate in a lambda that
 * casts arguments by position and always returns null.
 */
using System;
using Boo.Lang;

public sealed class CallableWrapper : ICallable
{
    private readonly Func<object[], object> m_call;

    private CallableWrapper(Func<object[], object> call)
    {
        m_call = call;
    }

    /// <summary>
    /// Forwards the array unchanged; the wrapped lambda decides how many elements it reads.
    /// </summary>
    public object Call(object[] args)
    {
        return m_call(args);
    }

    public static ICallable From(Action callback)
    {
        return new CallableWrapper(args => { callback(); return null; });
    }

    public static ICallable From(Action<string> callback)
    {
        // Casts args[0] directly, so a short array or a non-string value throws instead of passing
        // null.
        return new CallableWrapper(args => { callback((string)args[0]); return null; });
    }

    public static ICallable From(Action<InputNavigation> callback)
    {
        return new CallableWrapper(args => { callback((InputNavigation)args[0]); return null; });
    }

    public static ICallable From(Action<string[], string[]> callback)
    {
        // Reads exactly two positional arrays, in the order the caller packed them.
        return new CallableWrapper(args => { callback((string[])args[0], (string[])args[1]); return null; });
    }
}
