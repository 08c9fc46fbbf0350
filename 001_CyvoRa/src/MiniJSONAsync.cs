using System;
using System.Collections;

/// <summary>
/// JSON decode run as a coroutine, so a large text is parsed in a frame of its own; result holds what
/// MiniJSON.JsonDecode gives, or null for malformed text.
/// </summary>
public class MiniJSONAsync
{
	public object result;

	public MiniJSONAsync() {}

	public IEnumerator JsonDecode(string json)
	{
		result = null;
		yield return null;
		try
		{
			result = MiniJSON.JsonDecode(json);
		}
		catch (Exception)
		{
			result = null;
		}
	}
}
