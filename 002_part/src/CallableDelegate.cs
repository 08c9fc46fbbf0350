/*
 * Adapts any .NET delegate to Boo's ICallable, and Call forwards its argument array through
 * DynamicInvoke.
 */
using System;

public class CallableDelegate : Boo.Lang.ICallable
{
	private readonly Delegate m_target;

	public CallableDelegate( Delegate target )
	{
		m_target = target;
	}

	public object Call( object[] args )
	{
		return m_target.DynamicInvoke( args );
	}
}
