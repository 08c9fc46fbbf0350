/*
 * Adapts an Action to ICallable: Call ignores its arguments, runs any non-null action and returns
 * null.
 */
using System;

using Boo.Lang;

[Serializable()]
public class CallableAction : ICallable
{
	protected Action m_action;
	
	public CallableAction( Action action )
	{
		m_action = action;
	}
	
	public object Call( object[] args )
	{
		if (m_action != null)
		{
			m_action();
		}
		return null;
	}
}
