/*
 * Adapts a one-argument Action to Boo's ICallable, passing only the first argument, or null when
 * none.
 */
using System;
using Boo.Lang;

public class BooCallable : ICallable
{
	protected Action<object> m_action;

	public BooCallable(Action<object> action)
	{
		m_action = action;
	}

	public object Call(object[] args)
	{
		m_action((args != null && args.Length > 0) ? args[0] : null);
		return null;
	}
}
