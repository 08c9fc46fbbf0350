/*
 * Measures wall-clock time since construction or the last Start call, returned as a TimeSpan
 * string.
 */
using System;

[System.Serializable]
public class DebugDuration2 {

	public DateTime start;
	
	public DebugDuration2() {
		start = DateTime.UtcNow;
	}
	
	public void Start() {
		start = DateTime.UtcNow;
	}
	
	public string GetDuration() {
		DateTime end = DateTime.UtcNow;
		return (end - start).ToString();
	}
	
}
